/*
 * Checks the trial and activation rules of LicentieService. A freshly started trial grants access.
 * An expired trial stays closed even when the verified flag is set without a key. Activation
 * leaves no licence behind when the server cannot be reached or the key is blank.
 */
using System;
using System.Threading.Tasks;
using SolteLor.Models;
using SolteLor.Services;
using Xunit;

namespace SolteLor.Tests;

public class LicentieServiceTests
{
    [Fact]
    public void NieuweProef_GeeftToegang()
    {
        var instellingen = new Instellingen();
        // StartProefIndienNodig must fill ProefStart on this fresh Instellingen, and access then
        // comes from the running trial.
        LicentieService.StartProefIndienNodig(instellingen);

        Assert.NotNull(instellingen.ProefStart);
        Assert.True(LicentieService.ToegangGeldig(instellingen));
    }

    [Fact]
    public void VerlopenProef_GeeftGeenToegang_OokNietMetGeverifieerdZonderSleutel()
    {
        // The trial is dated one day further back than Proefdagen allows, so it has already
        // expired.
        var instellingen = new Instellingen
        {
            ProefStart = DateTime.UtcNow.AddDays(-(LicentieService.Proefdagen + 1)),
        };
        Assert.False(LicentieService.ToegangGeldig(instellingen));

        // Setting only the verified flag, with LicentieSleutel still empty, must not reopen
        // access.
        instellingen.LicentieGeverifieerd = true;
        Assert.False(LicentieService.ToegangGeldig(instellingen));
    }

    [Fact]
    public async Task Activeren_ZonderServer_OfZonderSleutel_GeeftGeenLicentie()
    {
        var instellingen = new Instellingen();

        // LICENTIESERVER_URL points at a local port with no listener, so the connection fails and
        // no verified flag or stored key may remain.
        string resultaat = await LicentieService.ActiveerAsync(instellingen, "ABCD-1234");
        Assert.StartsWith("Kan de licentieserver niet bereiken.", resultaat);
        Assert.False(instellingen.LicentieGeverifieerd);
        Assert.Empty(instellingen.LicentieSleutel);

        // A key of only spaces is turned away with its own message instead of the connection
        // error.
        Assert.Equal("Voer eerst een licentiesleutel in.",
            await LicentieService.ActiveerAsync(instellingen, "   "));
    }
}
