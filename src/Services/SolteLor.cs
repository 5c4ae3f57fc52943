/*
 * Stores the app's state in one per-user folder under the roaming application data directory: the
 * settings and the user's own sessions are JSON files there, and the license key is a plain text
 * file beside them. Access is granted when the server has confirmed a key or the trial period is
 * still running. If the server cannot be reached, activation compares the key with the one saved
 * at an earlier activation. Affirmation texts come from the built-in session list in the program
 * folder plus the user's own list, filtered by the chosen names. A click-through, full-screen
 * window then shows one text at a chosen position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SolteLor.Services
{
    /// <summary>Opslaan en laden van de instellingen (JSON in AppData).</summary>
    public static class InstellingenService
    {
        /// <summary>
        /// Shared folder for every file the services write; the other classes reach it through
        /// MapPad, so settings, license key and own sessions always sit together.
        /// </summary>
        private static readonly string Map =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolteLor");

        private static readonly string Bestand = Path.Combine(Map, "instellingen.json");

        /// <summary>
        /// Only affects writing; reading uses the serializer's default case-sensitive property
        /// matching.
        /// </summary>
        private static readonly JsonSerializerOptions Opties = new() { WriteIndented = true };

        /// <summary>
        /// A missing file, an unreadable or malformed file, or a file holding the JSON literal null
        /// all give fresh defaults, so a bad file never blocks start-up and is replaced at the next
        /// Bewaar.
        /// </summary>
        public static Models.Instellingen Laad()
        {
            try
            {
                if (File.Exists(Bestand))
                {
                    var inhoud = File.ReadAllText(Bestand);
                    return JsonSerializer.Deserialize<Models.Instellingen>(inhoud, Opties) ?? new Models.Instellingen();
                }
            }
            catch { }

            return new Models.Instellingen();
        }

        public static void Bewaar(Models.Instellingen instellingen)
        {
            // Creates the folder on first save and does nothing when it exists; unlike Laad, write
            // errors are not caught and reach the caller.
            Directory.CreateDirectory(Map);
            var inhoud = JsonSerializer.Serialize(instellingen, Opties);
            File.WriteAllText(Bestand, inhoud);
        }

        public static string MapPad => Map;
    }

    /// <summary>Licentiecontrole tegen de licentieserver.</summary>
    public static class LicentieService
    {
        /// <summary>Het adres van de licentieserver; LICENTIESERVER_URL kan het op deze machine laten wijzen.</summary>
        public static readonly string ServerUrl =
            Environment.GetEnvironmentVariable("LICENTIESERVER_URL") ?? "https://licentie.example/controleer.php";

        public const string StripeBetaalLink = "https://buy.stripe.com/test_PLACEHOLDER";

        public const int Proefdagen = 14;

        private static readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(10) };

        private static readonly string SleutelBestand =
            Path.Combine(InstellingenService.MapPad, "licentie.json");

        /// <summary>Controleert of de proefperiode nog loopt.</summary>
        public static bool ProefGeldig(Models.Instellingen i)
        {
            // No recorded start counts as valid, so access is open until StartProefIndienNodig
            // sets the date. The bound is inclusive on fractional days: started 14.0 days ago
            // gives true, 14.5 days ago gives false.
            if (!i.ProefStart.HasValue)
                return true;
            return (DateTime.UtcNow - i.ProefStart.Value).TotalDays <= Proefdagen;
        }

        public static void StartProefIndienNodig(Models.Instellingen i)
        {
            // Only the first call sets the start, so repeated calls never restart the trial; the
            // caller must still save the settings to keep it.
            if (!i.ProefStart.HasValue)
                i.ProefStart = DateTime.UtcNow;
        }

        public static bool ToegangGeldig(Models.Instellingen i)
        {
            // Because ProefGeldig is true when no start is recorded, this also returns true before
            // the trial has begun.
            return (i.LicentieGeverifieerd && !string.IsNullOrWhiteSpace(i.LicentieSleutel)) || ProefGeldig(i);
        }

        public static async Task<string> ActiveerAsync(Models.Instellingen i, string sleutel)
        {
            // Trim runs before the try, so sleutel must not be null. The trimmed form is what gets
            // sent, stored and compared.
            sleutel = sleutel.Trim();
            if (sleutel.Length == 0)
                return "Voer eerst een licentiesleutel in.";

            try
            {
                // The anonymous object serializes to a body like {"sleutel":"ABC-123"}.
                var body = JsonSerializer.Serialize(new { sleutel = sleutel });
                var inhoud = new StringContent(body, Encoding.UTF8, "application/json");
                var antwoord = await _http.PostAsync(ServerUrl, inhoud);
                var tekst = await antwoord.Content.ReadAsStringAsync();

                // Any failure from here on goes to the offline path in the catch. This includes
                // the 10-second timeout, a network error, a reply that is not JSON, or a "geldig"
                // value that is not a boolean, because GetBoolean throws. A non-success status
                // with a JSON body only gives the "invalid" message.
                using var doc = JsonDocument.Parse(tekst);
                // All three must hold: a success status, a "geldig" property, and that property
                // being true.
                if (antwoord.IsSuccessStatusCode && doc.RootElement.TryGetProperty("geldig", out var g) && g.GetBoolean())
                {
                    i.LicentieSleutel = sleutel;
                    i.LicentieGeverifieerd = true;
                    // Saves the key file that a later offline activation compares against. The two
                    // settings fields are changed only in memory and need Bewaar to persist.
                    BewaarLokaal(sleutel);
                    return "OK";
                }
                return "Deze licentiesleutel is niet geldig of is verlopen.";
            }
            catch
            {
                // Offline, the key is accepted only if it equals the stored one, and the message
                // differs from the online "OK" text.
                if (HeeftLokaalGeldigeSleutel(sleutel))
                {
                    i.LicentieSleutel = sleutel;
                    i.LicentieGeverifieerd = true;
                    return "OK (offline geverifieerd)";
                }
                return "Kan de licentieserver niet bereiken. Controleer je internetverbinding.";
            }
        }

        public static void BewaarLokaal(string sleutel)
        {
            Directory.CreateDirectory(InstellingenService.MapPad);
            File.WriteAllText(SleutelBestand, sleutel);
        }

        public static bool HeeftLokaalGeldigeSleutel(string sleutel)
        {
            try
            {
                // The stored text is trimmed and compared ordinally and case-sensitively; any read
                // error gives false.
                return File.Exists(SleutelBestand) && File.ReadAllText(SleutelBestand).Trim() == sleutel;
            }
            catch { return false; }
        }
    }

    /// <summary>
    /// Transparant venster over het hele scherm.
    /// Het venster accepteert GEEN muisklikken (doorklikbaar) en zit NOOIT in de focus.
    /// </summary>
    public class OverlayVenster : Window
    {
        /// <summary>
        /// Win32 extended window style index and flags. Layered plus transparent lets mouse input
        /// pass through, tool window keeps it out of Alt+Tab, and no-activate stops it taking
        /// focus.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private readonly TextBlock _tekst;

        public OverlayVenster()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // WPF only allows transparency together with WindowStyle.None, and both must be set
            // before the window is shown.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            // Keeps Show from activating the window, so focus stays in the application the user is
            // working in.
            ShowActivated = false;

            // The starting margin matches the default centred case in ToonTekst.
            _tekst = new TextBlock
            {
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(60, 0, 60, 0),
                MaxWidth = 900
            };

            var grid = new Grid();
            grid.Children.Add(_tekst);
            Content = grid;

            // Dek het hele scherm af
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = 0;
            Top = 0;
            // Covers only the primary screen, starting at its top-left corner, in
            // device-independent units.
            Width = SystemParameters.PrimaryScreenWidth;
            Height = SystemParameters.PrimaryScreenHeight;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle first exists here. The new flags are ORed into the current style,
            // so the styles WPF already set are kept.
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            SetWindowLong(hwnd, GWL_EXSTYLE, exStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT | WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE);
        }

        public void ToonTekst(string bericht, string kleurHex, double grootte, double dekking, string positie)
        {
            _tekst.Text = bericht;
            _tekst.FontSize = grootte;
            // Accepts forms such as "#RRGGBB", "#AARRGGBB" or a colour name. An unrecognised
            // string throws before Show is reached. The opacity applies to the text brush only,
            // not to the shadow.
            var kleur = (Color)ColorConverter.ConvertFromString(kleurHex);
            _tekst.Foreground = new SolidColorBrush(kleur) { Opacity = dekking };

            // Schaduw voor zichtbaarheid op elke achtergrond
            _tekst.Effect = new DropShadowEffect
            {
                ShadowDepth = 2,
                Opacity = 0.9,
                BlurRadius = 4
            };

            // Matching is exact and case-sensitive; any other value, null included, falls to the
            // centred layout.
            switch (positie)
            {
                case "Bovenaan":
                    _tekst.VerticalAlignment = VerticalAlignment.Top;
                    _tekst.Margin = new Thickness(60, 80, 60, 0);
                    break;
                case "Onderaan":
                    _tekst.VerticalAlignment = VerticalAlignment.Bottom;
                    _tekst.Margin = new Thickness(60, 0, 60, 80);
                    break;
                case "Willekeurig":
                    // Kleine willekeurige offset
                    var rnd = new Random();
                    _tekst.VerticalAlignment = VerticalAlignment.Top;
                    // The top margin is drawn from 60 inclusive up to max(80, Height − 200)
                    // exclusive. With Height 1080 that is 60–879; with Height 250 the floor of 80
                    // gives 60–79. A new Random is made on each call.
                    _tekst.Margin = new Thickness(60, rnd.Next(60, Math.Max(80, (int)(Height - 200))), 60, 0);
                    break;
                default: // Midden
                    _tekst.VerticalAlignment = VerticalAlignment.Center;
                    _tekst.Margin = new Thickness(60, 0, 60, 0);
                    break;
            }
            // The same window is reused on every call; Verberg only hides it, so ToonTekst can
            // show it again.
            Show();
        }

        public void Verberg() => Hide();
    }

    /// <summary>
    /// Beheert de sessiebibliotheek: vaste sessies (read-only in Data\Sessies.json) plus
    /// jouw eigen sessies (lezen en schrijven in AppData\SolteLor\eigen_sessies.json).
    /// Zo blijven eigen sessies bewaard bij updates.
    /// </summary>
    public static class SessieBibliotheek
    {
        private static readonly string EigenBestand =
            Path.Combine(InstellingenService.MapPad, "eigen_sessies.json");

        private static readonly JsonSerializerOptions Opties = new() { WriteIndented = true };

        /// <summary>De vaste sessies uit het programma (Data\Sessies.json).</summary>
        public static List<Models.Sessie> LaadStandaard()
        {
            // Ligt in de map van de app zelf (werkt als exe en via dotnet)
            var pad = Path.Combine(AppContext.BaseDirectory, "Data", "Sessies.json");
            // A missing file gives an empty list, but read or parse errors are not caught here,
            // unlike LaadEigen.
            if (!File.Exists(pad))
                return new List<Models.Sessie>();

            var inhoud = File.ReadAllText(pad);
            var lijst = JsonSerializer.Deserialize<List<Models.Sessie>>(inhoud, Opties)
                        ?? new List<Models.Sessie>();
            // Eigen is set from the file the session came from, overriding whatever the JSON
            // contains.
            foreach (var s in lijst) s.Eigen = false;
            return lijst;
        }

        /// <summary>Jouw eigen sessies uit AppData (leeg als er nog geen zijn).</summary>
        public static List<Models.Sessie> LaadEigen()
        {
            if (!File.Exists(EigenBestand))
                return new List<Models.Sessie>();
            try
            {
                var inhoud = File.ReadAllText(EigenBestand);
                var lijst = JsonSerializer.Deserialize<List<Models.Sessie>>(inhoud, Opties)
                            ?? new List<Models.Sessie>();
                foreach (var s in lijst) s.Eigen = true;
                return lijst;
            }
            catch { return new List<Models.Sessie>(); }
        }

        /// <summary>Alles samen: eerst de vaste sessies, dan jouw eigen sessies.</summary>
        public static List<Models.Sessie> LaadAlles()
        {
            // Built-in sessions come first; sessions sharing a name are both kept.
            var alles = LaadStandaard();
            alles.AddRange(LaadEigen());
            return alles;
        }

        /// <summary>
        /// Replaces the whole file, so the caller must pass every own session, without the built-in
        /// ones.
        /// </summary>
        public static void BewaarEigen(List<Models.Sessie> eigenSessies)
        {
            Directory.CreateDirectory(InstellingenService.MapPad);
            var inhoud = JsonSerializer.Serialize(eigenSessies, Opties);
            File.WriteAllText(EigenBestand, inhoud);
        }

        /// <summary>Verzamelt de affirmaties van de gekozen sessies (namen uit instellingen).</summary>
        public static List<string> AffirmatiesVan(List<string> gekozenNamen)
        {
            var alle = LaadAlles();
            // Names match case-insensitively, and every session with a chosen name contributes.
            // For example, choosing "rust" takes the affirmations of both a built-in "Rust" and an
            // own "RUST". Both files are read again on each call. Order follows LaadAlles, and
            // blank texts are dropped.
            var voorkeur = new HashSet<string>(gekozenNamen, StringComparer.OrdinalIgnoreCase);
            return alle
                .Where(s => voorkeur.Contains(s.Naam))
                .SelectMany(s => s.Affirmaties)
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .ToList();
        }
    }
}
