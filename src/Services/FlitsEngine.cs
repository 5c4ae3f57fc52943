using System;
using System.Collections.Generic;
using System.Windows.Threading;
using SolteLor.Models;

namespace SolteLor.Services;

/// <summary>
/// Het hart van SolteLor: een timer die telkens een willekeurige affirmatie
/// extreem kort op het scherm toont (subliminale flits) en dan weer verbergt.
/// </summary>
public class FlitsEngine
{
    /// <summary>
    /// Start replaces this with the caller's object, so later changes to the settings apply on the
    /// next tick without a restart.
    /// </summary>
    public Instellingen Instellingen { get; set; } = new();

    private DispatcherTimer? _timer;
    private OverlayVenster? _overlay;
    private readonly Random _toeval = new();
    private List<string> _affirmaties = new();
    private bool _flitsZichtbaar;
    public bool Draait { get; private set; }

    public event Action? StatusVeranderd;

    /// <summary>
    /// Start het flitsen. Geeft false terug als er geen affirmaties beschikbaar zijn.
    /// </summary>
    public bool Start(Instellingen instellingen)
    {
        Instellingen = instellingen;
        _affirmaties = SessieBibliotheek.AffirmatiesVan(instellingen.GekozenSessies);
        // Returns before the timer is created or Draait is set, so an empty selection leaves the
        // engine stopped.
        if (_affirmaties.Count == 0) return false;

        // Timer and overlay are made once and reused across Start/Stop; only SluitAf discards
        // them.
        if (_timer == null)
        {
            _overlay = new OverlayVenster();
            _timer = new DispatcherTimer();
            _timer.Tick += Tick;
        }

        // The 1 ms first tick shows a flash almost at once instead of waiting a full interval.
        _timer.Interval = TimeSpan.FromMilliseconds(1); // meteen beginnen
        _flitsZichtbaar = false;
        Draait = true;
        _timer.Start();
        StatusVeranderd?.Invoke();
        return true;
    }

    public void Stop()
    {
        _timer?.Stop();
        _overlay?.Verberg();
        _flitsZichtbaar = false;
        Draait = false;
        StatusVeranderd?.Invoke();
    }

    /// <summary>
    /// Volledig afsluiten: alles stoppen en het overlay-venster echt sluiten,
    /// zodat het programma proper kan stoppen.
    /// </summary>
    public void SluitAf()
    {
        Stop();
        if (_overlay != null)
        {
            // Errors from closing the overlay are ignored so shutdown continues.
            try { _overlay.Close(); } catch { }
            _overlay = null;
        }
        _timer = null;
    }

    /// <summary>
    /// Alternates between two states: show and wait the flash length, then hide and wait the
    /// interval.
    /// </summary>
    private void Tick(object? afzender, EventArgs e)
    {
        if (Instellingen == null || _timer == null || _overlay == null) return;

        if (!_flitsZichtbaar)
        {
            // Toon een willekeurige affirmatie heel even
            string tekst = _affirmaties[_toeval.Next(_affirmaties.Count)];
            _overlay.ToonTekst(
                tekst,
                Instellingen.TekstKleur,
                Instellingen.TekstGrootte,
                Instellingen.Dekking,
                Instellingen.Positie);
            // Flash time has a floor of 10 ms, the slider's minimum.
            _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(10, Instellingen.FlitsduurMs));
            _flitsZichtbaar = true;
        }
        else
        {
            // Verberg en wacht het interval
            _overlay.Verberg();
            // The gap has a floor of 250 ms, so a zero or tiny stored interval cannot flash
            // without pause.
            _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(250, Instellingen.IntervalMs));
            _flitsZichtbaar = false;
        }
    }
}
