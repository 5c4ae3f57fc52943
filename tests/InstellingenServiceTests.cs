/*
 * Saves settings through InstellingenService and reads them back to check that the values survive
 * the trip. It also checks that a settings file that cannot be parsed makes Laad return the
 * defaults of a new Instellingen.
 */
using System.Collections.Generic;
using System.IO;
using SolteLor.Models;
using SolteLor.Services;
using Xunit;

namespace SolteLor.Tests;

public class InstellingenServiceTests
{
    [Fact]
    public void BewaarDanLaad_GeeftGewijzigdeWaardenTerug()
    {
        var instellingen = new Instellingen
        {
            FlitsduurMs = 250,
            Positie = "Onderaan",
            GekozenSessies = new List<string> { "Focus" },
        };

        // Laad runs after Bewaar, so the asserted values must come back from what Bewaar stored.
        InstellingenService.Bewaar(instellingen);
        var geladen = InstellingenService.Laad();

        Assert.Equal(250, geladen.FlitsduurMs);
        Assert.Equal("Onderaan", geladen.Positie);
        Assert.Equal(new[] { "Focus" }, geladen.GekozenSessies);
    }

    [Fact]
    public void OnleesbaarBestand_GeeftStandaardwaarden()
    {
        Directory.CreateDirectory(InstellingenService.MapPad);
        // The test relies on the service reading this exact file name under MapPad, so the broken
        // text is what Laad sees.
        File.WriteAllText(Path.Combine(InstellingenService.MapPad, "instellingen.json"), "{ geen json");

        var geladen = InstellingenService.Laad();

        // The duration is compared with a fresh Instellingen rather than a fixed number, so the
        // test follows the model's default; Positie and the session list are checked against
        // literal defaults.
        Assert.Equal(new Instellingen().FlitsduurMs, geladen.FlitsduurMs);
        Assert.Equal("Midden", geladen.Positie);
        Assert.Empty(geladen.GekozenSessies);
    }
}
