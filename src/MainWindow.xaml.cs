/*
 * Drives the main window. The constructor loads settings, may start a trial, fills the session
 * list and controls, adds a tray icon and may start flashing. Each control change writes into the
 * shared Instellingen object and saves it at once; _uiKlaar keeps the initial filling of the
 * controls from triggering saves. Starting goes through StartMotor, which checks the licence,
 * stores the chosen sessions and hands the settings to FlitsEngine, whose StatusVeranderd event
 * refreshes the buttons. Every exit path ends in VolledigAfsluiten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolteLor.Models;
using SolteLor.Services;

namespace SolteLor;

public partial class MainWindow : Window
{
    private readonly FlitsEngine _motor = new();
    /// <summary>
    /// After Start the engine holds this same object, so colour, size, position and timing changes
    /// made while flashing reach its next tick. Session choices only apply on the next Start,
    /// because the engine reads its affirmations once.
    /// </summary>
    private Instellingen _instellingen;
    private System.Windows.Forms.NotifyIcon? _trayIcoon;
    /// <summary>
    /// Set when shutdown begins so that VolledigAfsluiten and OnClosing do not run it twice.
    /// </summary>
    private bool _sluitDefinitief;
    private bool _uiKlaar; // voorkomt events tijdens het vullen van de UI

    public MainWindow()
    {
        InitializeComponent();
        _instellingen = InstellingenService.Laad();
        // Settings must be loaded first because the trial call works on that object.
        LicentieService.StartProefIndienNodig(_instellingen);
        // Subscribing before any auto-start lets the buttons follow the engine from its first
        // start.
        _motor.StatusVeranderd += WerkStatusBij;

        LaadSessies();
        ZetInstellingenInUI();
        // Called directly because no event has fired yet when the window is first built.
        WerkStatusBij();

        ZetTrayIcoon();

        // When the licence is no longer valid, auto-start is skipped silently rather than showing
        // the warning from StartMotor.
        if (_instellingen.AutomatischStarten && LicentieService.ToegangGeldig(_instellingen))
            StartMotor();

        _uiKlaar = true; // nu mag een wijziging instellingen opslaan
    }

    // ------------------------------------------------------------------ sessies

    private void LaadSessies()
    {
        // Sorting by category, then by name, keeps the sessions of one category together.
        var alle = SessieBibliotheek.LaadAlles()
            .OrderBy(s => s.Categorie)
            .ThenBy(s => s.Naam)
            .ToList();

        SessieLijst.Items.Clear();
        foreach (var s in alle)
        {
            string prefix = s.Eigen ? "★ " : "";
            // Tag keeps the bare name that GekozenSessiesUitUI reads back, because the displayed
            // text has a star and a count added. The tooltip always ends in an ellipsis, even when
            // a session has three affirmations or fewer.
            var item = new ListBoxItem
            {
                Content = $"{prefix}{s.Naam}  ({s.Affirmaties.Count} affirmaties)",
                Tag = s.Naam,
                ToolTip = s.Categorie + "\n" + string.Join("\n", s.Affirmaties.Take(3)) + "…",
            };
            // The earlier selection is restored by name, and a saved name that is no longer in the
            // library simply matches nothing.
            if (_instellingen.GekozenSessies.Contains(s.Naam))
                item.IsSelected = true;
            SessieLijst.Items.Add(item);
        }
    }

    private List<string> GekozenSessiesUitUI()
    {
        var lijst = new List<string>();
        foreach (ListBoxItem item in SessieLijst.Items)
        {
            if (item.IsSelected && item.Tag is string naam)
                lijst.Add(naam);
        }
        return lijst;
    }

    private void Vernieuwen_Click(object afzender, RoutedEventArgs e) => LaadSessies();

    private void EigenSessie_Click(object afzender, RoutedEventArgs e)
    {
        var venster = new EigenSessieVenster { Owner = this };
        venster.ShowDialog();
        // The list is rebuilt whether the dialog was saved or cancelled.
        LaadSessies();
    }

    // ------------------------------------------------------------------ instellingen <-> UI

    private void ZetInstellingenInUI()
    {
        FlitsduurSlider.Value = _instellingen.FlitsduurMs;
        // Settings keep milliseconds and the slider shows seconds with a minimum of 1, so 500 ms
        // shows as 1 and 4000 ms shows as 4.
        IntervalSlider.Value = Math.Max(1, _instellingen.IntervalMs / 1000.0);
        GrootteSlider.Value = _instellingen.TekstGrootte;

        // Colour is matched on Tag and position on the visible Content text. A stored value that
        // matches no item leaves the list without a selection.
        foreach (ComboBoxItem item in KleurKeuze.Items)
        {
            if (item.Tag is string tag && tag == _instellingen.TekstKleur)
            {
                item.IsSelected = true;
                break;
            }
        }

        foreach (ComboBoxItem item in PositieKeuze.Items)
        {
            if (item.Content is string tekst && tekst == _instellingen.Positie)
            {
                item.IsSelected = true;
                break;
            }
        }

        WindowsStartCb.IsChecked = _instellingen.StartMetWindows;
        AutoStartCb.IsChecked = _instellingen.AutomatischStarten;

        WerkLabelsBij();
        WerkLicentieStatusBij();
    }

    private void WerkLabelsBij()
    {
        FlitsduurLabel.Text = (int)FlitsduurSlider.Value + " ms";
        IntervalLabel.Text = $"{IntervalSlider.Value:0} sec";
        GrootteLabel.Text = $"{GrootteSlider.Value:0} pt";
    }

    private void BewaarInstellingen()
    {
        // Each save reads the current list selection, so any setting change also stores the
        // session choice.
        _instellingen.GekozenSessies = GekozenSessiesUitUI();
        InstellingenService.Bewaar(_instellingen);
    }

    private void FlitsduurSlider_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!_uiKlaar) return; // tijdens het opbouwen van de UI
        // The label check keeps WerkLabelsBij from touching a label that does not exist yet.
        if (FlitsduurLabel == null) return;
        _instellingen.FlitsduurMs = (int)e.NewValue;
        WerkLabelsBij();
        BewaarInstellingen();
    }

    private void IntervalSlider_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!_uiKlaar) return;
        if (IntervalLabel == null) return;
        // The cast applies before the multiplication, so a slider value of 2.7 is stored as 2000
        // ms.
        _instellingen.IntervalMs = (int)e.NewValue * 1000;
        WerkLabelsBij();
        BewaarInstellingen();
    }

    private void GrootteSlider_ValueChanged(object s, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!_uiKlaar) return;
        if (GrootteLabel == null) return;
        _instellingen.TekstGrootte = e.NewValue;
        WerkLabelsBij();
        BewaarInstellingen();
    }

    private void KleurKeuze_Changed(object s, SelectionChangedEventArgs e)
    {
        if (!_uiKlaar) return;
        if (KleurKeuze?.SelectedItem is ComboBoxItem item && item.Tag is string tag)
        {
            _instellingen.TekstKleur = tag;
            BewaarInstellingen();
        }
    }

    private void PositieKeuze_Changed(object s, SelectionChangedEventArgs e)
    {
        if (!_uiKlaar) return;
        if (PositieKeuze?.SelectedItem is ComboBoxItem item && item.Content is string tekst)
        {
            _instellingen.Positie = tekst;
            BewaarInstellingen();
        }
    }

    private void WindowsStartCb_Changed(object s, RoutedEventArgs e)
    {
        if (!_uiKlaar) return;
        if (WindowsStartCb == null) return;
        _instellingen.StartMetWindows = WindowsStartCb.IsChecked == true;
        // The registry entry is changed immediately, and only then is the setting saved.
        AutoStartService.Toepassen(_instellingen.StartMetWindows);
        BewaarInstellingen();
    }

    private void AutoStartCb_Changed(object s, RoutedEventArgs e)
    {
        if (!_uiKlaar) return;
        if (AutoStartCb == null) return;
        _instellingen.AutomatischStarten = AutoStartCb.IsChecked == true;
        BewaarInstellingen();
    }

    private void Voorbeeld_Click(object s, RoutedEventArgs e)
    {
        var overlay = new OverlayVenster();
        overlay.ToonTekst("Ik ben vol vertrouwen. ✨",
            _instellingen.TekstKleur, _instellingen.TekstGrootte,
            _instellingen.Dekking, _instellingen.Positie);
        // The preview lasts eight times the flash duration but at least 300 ms. For example, 20 ms
        // gives 300 ms and 50 ms gives 400 ms.
        var t = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(
            Math.Max(300, _instellingen.FlitsduurMs * 8)) };
        t.Tick += (_, _) => { t.Stop(); overlay.Verberg(); };
        t.Start();
    }

    // ------------------------------------------------------------------ starten/stoppen

    private void StartStop_Click(object afzender, RoutedEventArgs e)
    {
        if (_motor.Draait) _motor.Stop();
        else StartMotor();
    }

    private void StartMotor()
    {
        if (!LicentieService.ToegangGeldig(_instellingen))
        {
            MessageBox.Show(this,
                "Je proefperiode is verlopen. Activeer een licentie om verder te gaan.",
                "Licentie vereist", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The chosen sessions are saved before Start because the engine builds its affirmations
        // from GekozenSessies. Start returns false when those sessions yield no affirmations.
        _instellingen.GekozenSessies = GekozenSessiesUitUI();
        InstellingenService.Bewaar(_instellingen);

        bool gestart = _motor.Start(_instellingen);
        if (!gestart)
        {
            MessageBox.Show(this, "Kies eerst minstens één sessie met affirmaties.",
                "Geen sessie gekozen", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Minimaliseer naar het systeemvak zodat de app op de achtergrond draait,
        // maar alleen als een systeemvakicoon beschikbaar is (anders blijft het
        // venster zichtbaar zodat de gebruiker niet "weg" is).
        if (_trayIcoon != null)
            Hide();
    }

    /// <summary>
    /// Runs both at startup and on every StatusVeranderd event raised by the engine's Start and
    /// Stop.
    /// </summary>
    private void WerkStatusBij()
    {
        bool draait = _motor.Draait;
        StartKnop.IsEnabled = !draait;
        StopKnop.IsEnabled = draait;
        StatusTekst.Text = draait ? "— flitst actief ✨" : "— gestopt";
        StatusTekst.Foreground = draait ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Gray;
    }

    // ------------------------------------------------------------------ licentie

    private void WerkLicentieStatusBij()
    {
        if (_instellingen.LicentieGeverifieerd)
        {
            LicentieStatus.Text = "✔ Volledige licentie actief. Bedankt voor je steun!";
        }
        else
        {
            // Days already used are truncated. A trial that began 3.5 days ago gives 14 - 3 = 11.
            // With no ProefStart the elapsed time is 0, so 14 is shown.
            int resterend = 14
                - (int)(DateTime.UtcNow - (_instellingen.ProefStart ?? DateTime.UtcNow)).TotalDays;
            LicentieStatus.Text = resterend > 0
                ? $"Je gebruikt de gratis proefperiode: nog {resterend} dag(en) over."
                : "Je proefperiode is verlopen. Activeer een licentie om de app te blijven gebruiken.";
        }
    }

    private async void Activeren_Click(object afzender, RoutedEventArgs e)
    {
        string resultaat = await LicentieService.ActiveerAsync(_instellingen, SleutelInvoer.Text);
        // Both a plain "OK" and any text starting with "OK (" count as success. Any other text is
        // shown to the user as the error.
        if (resultaat == "OK" || resultaat.StartsWith("OK ("))
        {
            BewaarInstellingen(); // de activering blijft ook na een herstart gelden
            MessageBox.Show(this, "Licentie succesvol geactiveerd. Veel plezier!",
                "Gelukt", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else
        {
            MessageBox.Show(this, resultaat, "Activeren mislukt",
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        WerkLicentieStatusBij();
    }

    private void Kopen_Click(object afzender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute is needed so the link opens in the default browser. If that fails,
            // the link is shown in a message instead.
            Process.Start(new ProcessStartInfo(LicentieService.StripeBetaalLink) { UseShellExecute = true });
        }
        catch
        {
            MessageBox.Show(this, "Open deze link in je browser:\n" + LicentieService.StripeBetaalLink,
                "Betalen", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    // ------------------------------------------------------------------ systeemvak

    private void ZetTrayIcoon()
    {
        // The icon must be created before StartMotor runs, because StartMotor only hides the
        // window when a tray icon exists.
        _trayIcoon = new System.Windows.Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "SolteLor",
            Visible = true
        };

        var menu = new System.Windows.Forms.ContextMenuStrip();
        // "Openen" and a double-click both show the window again and restore it from the minimised
        // state.
        menu.Items.Add("Openen", null, (_, _) => { Show(); WindowState = WindowState.Normal; });
        menu.Items.Add("Start/Stop flitsen", null, (_, _) =>
        {
            if (_motor.Draait) _motor.Stop(); else StartMotor();
        });
        menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
        menu.Items.Add("Afsluiten", null, (_, _) => VolledigAfsluiten());

        _trayIcoon.ContextMenuStrip = menu;
        _trayIcoon.DoubleClick += (_, _) => { Show(); WindowState = WindowState.Normal; };
    }

    private void VolledigAfsluiten()
    {
        if (_sluitDefinitief) return;
        _sluitDefinitief = true;
        // The engine is closed first so that its overlay window is gone before the application
        // shuts down.
        _motor.SluitAf();
        if (_trayIcoon != null)
        {
            _trayIcoon.Visible = false;
            _trayIcoon.Dispose();
            _trayIcoon = null;
        }
        // Shutdown closes this window again. Because _sluitDefinitief is already true, that second
        // OnClosing does not repeat the shutdown.
        System.Windows.Application.Current.Shutdown();
    }

    private void Afsluiten_Click(object afzender, RoutedEventArgs e) => VolledigAfsluiten();

    /// <summary>
    /// Closing with the window's close button is never cancelled, and it always leads to a full
    /// shutdown rather than hiding to the tray.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (!_sluitDefinitief)
        {
            // Behandel het sluitkruis ook als "volledig afsluiten".
            VolledigAfsluiten();
        }
        e.Cancel = false;
        base.OnClosing(e);
    }
}
