using System;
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
        LicentieService.StartProefIndienNodig(instellingen);

        Assert.NotNull(instellingen.ProefStart);
        Assert.True(LicentieService.ToegangGeldig(instellingen));
    }

    [Fact]
    public void VerlopenProef_GeeftGeenToegang_OokNietMetGeverifieerdZonderSleutel()
    {
        var instellingen = new Instellingen
        {
            ProefStart = DateTime.UtcNow.AddDays(-(LicentieService.Proefdagen + 1)),
        };
        Assert.False(LicentieService.ToegangGeldig(instellingen));

        instellingen.LicentieGeverifieerd = true;
        Assert.False(LicentieService.ToegangGeldig(instellingen));
    }
}
