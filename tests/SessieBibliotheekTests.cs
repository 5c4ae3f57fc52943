/*
 * Checks that SessieBibliotheek returns built-in sessions together with the user's own saved ones.
 * It also checks that affirmations are gathered by chosen session name, matched without regard to
 * case.
 */
using System.Collections.Generic;
using System.Linq;
using SolteLor.Models;
using SolteLor.Services;
using Xunit;

namespace SolteLor.Tests;

public class SessieBibliotheekTests
{
    [Fact]
    public void LaadAlles_GeeftStandaardEnEigenSessies()
    {
        // BewaarEigen stores the own sessions that LaadAlles reads back alongside the built-in
        // ones.
        SessieBibliotheek.BewaarEigen(new List<Sessie>
        {
            new() { Naam = "Mijn sessie", Categorie = "Eigen", Affirmaties = { "Ik kan het." } },
        });

        var alle = SessieBibliotheek.LaadAlles();

        // Sessions with Eigen false are the built-in ones, and each must hold at least one
        // affirmation.
        var standaard = alle.Where(s => !s.Eigen).ToList();
        Assert.NotEmpty(standaard);
        Assert.All(standaard, s => Assert.NotEmpty(s.Affirmaties));
        Assert.Contains(alle, s => s.Eigen && s.Naam == "Mijn sessie");
    }

    [Fact]
    public void AffirmatiesVan_GekozenNamenZonderHoofdletterverschilEnZonderLege()
    {
        SessieBibliotheek.BewaarEigen(new List<Sessie>
        {
            new() { Naam = "Mijn sessie", Affirmaties = { "Een", "  ", "Twee" } },
            new() { Naam = "Niet gekozen", Affirmaties = { "Drie" } },
        });

        // The name is given in capitals yet still matches. The whitespace-only affirmation is
        // dropped, and the others keep their order.
        var affirmaties = SessieBibliotheek.AffirmatiesVan(new List<string> { "MIJN SESSIE" });

        Assert.Equal(new[] { "Een", "Twee" }, affirmaties);
        // An unknown session name yields an empty result rather than an error.
        Assert.Empty(SessieBibliotheek.AffirmatiesVan(new List<string> { "Bestaat niet" }));
    }
}
