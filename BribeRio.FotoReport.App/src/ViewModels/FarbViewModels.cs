/*
 * A view model for editing the company profile that is shared through the main view model. The
 * constructor copies the stored profile values into observable fields and decodes the stored logo
 * bytes into a preview image. After that, each field change, colour pick or logo change writes all
 * the fields back into the same profile object and saves it unless the app is working only in
 * memory. Zurueck returns the main view to whatever was shown before this page opened.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Bericht;

namespace BribeRio.FotoReport.App.ViewModels
{
    /// <summary>Eine vorgeschlagene Farbe für den Berichtsfuß als Hex-Wert.</summary>
    public sealed record Farbvorschlag(string Name, string Hex)
    {
        /// <summary>
        /// The brush is built once, when the record is created. A hex string that ColorConverter
        /// cannot parse makes construction throw a FormatException.
        /// </summary>
        public Brush Pinsel { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Hex));
    }

    /// <summary>
    /// Das Firmenprofil: Name, Anschrift, Kontakt, Fußzeile, Farbe und Logo. Jede Änderung wird
    /// sofort ins Profil übernommen und gespeichert.
    /// </summary>
    public partial class FirmaVM : ObservableObject
    {
        public IReadOnlyList<Farbvorschlag> Vorschlaege { get; } = new[]
        {
            new Farbvorschlag("Navy", "#10233F"),      new Farbvorschlag("Blau", "#2269D5"),
            new Farbvorschlag("Petrol", "#0E7490"),    new Farbvorschlag("Grün", "#15803D"),
            new Farbvorschlag("Rot", "#B91C1C"),       new Farbvorschlag("Bernstein", "#B45309"),
            new Farbvorschlag("Violett", "#6D28D9"),   new Farbvorschlag("Schiefer", "#334155"),
        };

        private readonly HauptVM _haupt;
        private readonly object _vorher;

        public FirmaVM(HauptVM haupt, object vorher)
        {
            _haupt = haupt;
            // Opening the profile page from the profile page again keeps the first return target.
            // This means Zurueck never lands on an older FirmaVM.
            _vorher = vorher is FirmaVM doppelt ? doppelt._vorher : vorher;  // nicht auf ein anderes Firmenprofil zurückführen

            var profil = haupt.Firma;
            // The backing fields are set directly, so the On…Changed handlers do not fire and
            // construction does not trigger a save.
            name = profil.Name;
            anschrift = profil.Anschrift;
            kontakt = profil.Kontakt;
            fusszeile = profil.Fusszeile;
            farbe = profil.Farbe;
            LogoAnzeigen();
        }

        [ObservableProperty] private string name;
        [ObservableProperty] private string anschrift;
        [ObservableProperty] private string kontakt;
        [ObservableProperty] private string fusszeile;
        /// <summary>
        /// FarbPinsel is a computed property, so it is notified here to redraw the colour swatch
        /// whenever Farbe changes.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(FarbPinsel))] private string farbe;

        /// <summary>Das geladene Firmenlogo für die Vorschau; <c>null</c>, wenn keines hinterlegt ist.</summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(HatLogo))] private BitmapSource? logo;

        /// <summary>
        /// A change to any one field writes all five text fields back to the profile and saves
        /// once.
        /// </summary>
        partial void OnNameChanged(string value) => Uebernehmen();
        partial void OnAnschriftChanged(string value) => Uebernehmen();
        partial void OnKontaktChanged(string value) => Uebernehmen();
        partial void OnFusszeileChanged(string value) => Uebernehmen();
        partial void OnFarbeChanged(string value) => Uebernehmen();

        public bool HatLogo => Logo is not null;

        public string StatusLinks => "Jede Änderung wird sofort gespeichert und gilt für Kopf und Fuß aller Berichte.";
        public string StatusMitte => "";
        public string StatusRechts => "Firmenprofil";

        public Brush FarbPinsel
        {
            // A partial or invalid entry such as "#12" while typing gives gray instead of an
            // exception.
            get { try { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(Farbe)); } catch (System.FormatException) { return Brushes.Gray; } }
        }

        /// <summary>Spiegelt die Eingabe ins Profil und speichert es, sofern nicht nur im Speicher gearbeitet wird.</summary>
        private void Uebernehmen()
        {
            var profil = _haupt.Firma;
            // Only the profile receives trimmed values. The bound fields keep exactly what was
            // typed.
            profil.Name = Name.Trim();
            profil.Anschrift = Anschrift.Trim();
            profil.Kontakt = Kontakt.Trim();
            profil.Fusszeile = Fusszeile.Trim();
            profil.Farbe = Farbe.Trim();
            // In memory-only mode the profile object is still updated, but nothing is written to
            // the folder.
            if (!Einstellungen.NurImSpeicher)
            {
                // Only I/O and access errors are reported to the user; any other exception
                // propagates.
                try { profil.Speichern(Einstellungen.Ordner); }
                catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
                { _haupt.Melde($"Das Firmenprofil ließ sich nicht speichern: {ex.Message}", fehler: true); }
            }
        }

        private void LogoAnzeigen()
        {
            var daten = _haupt.Firma.Logo;
            // Both a null logo and an empty byte array clear the preview.
            if (daten is not { Length: > 0 }) { Logo = null; return; }
            try
            {
                var bild = new BitmapImage();
                bild.BeginInit();
                bild.CacheOption = BitmapCacheOption.OnLoad;   // liest das Bild sofort vollständig ein
                bild.StreamSource = new System.IO.MemoryStream(daten);
                bild.EndInit();
                bild.Freeze();                                 // damit es threadübergreifend nutzbar ist
                Logo = bild;
            }
            catch (System.Exception ex) when (ex is System.NotSupportedException || ex is System.IO.FileFormatException || ex is System.IO.IOException)
            { Logo = null; }                                   // beschädigtes Bild: keine Vorschau, kein Absturz
        }

        /// <summary>
        /// Assigning Farbe goes through OnFarbeChanged, so a picked suggestion is saved
        /// immediately.
        /// </summary>
        [RelayCommand] private void FarbeWaehlen(Farbvorschlag f) => Farbe = f.Hex;

        [RelayCommand]
        private void LogoWaehlen()
        {
            // In memory-only mode no logo can be chosen at all.
            if (Einstellungen.NurImSpeicher) return;
            var dlg = new Microsoft.Win32.OpenFileDialog { Title = "Logo wählen", Filter = "Bilder (PNG, JPG)|*.png;*.jpg;*.jpeg" };
            if (dlg.ShowDialog(HauptVM.Fenster) != true) return;
            try
            {
                byte[] daten = System.IO.File.ReadAllBytes(dlg.FileName);
                // The limit is 5 × 1024 × 1024 bytes. A file of exactly that size is accepted;
                // larger files are rejected before the profile changes.
                if (daten.Length > 5242880)
                { _haupt.Melde("Das Logo ist größer als 5 MB. Bitte eine kleinere Datei wählen.", fehler: true); return; }
                _haupt.Firma.Logo = daten;
                // Saving comes before decoding. If the bytes turn out not to be an image, they are
                // still stored, but the preview stays empty.
                Uebernehmen(); LogoAnzeigen();
            }
            catch (System.Exception ex) when (ex is System.IO.IOException || ex is System.UnauthorizedAccessException)
            { _haupt.Melde($"Das Logo ließ sich nicht lesen: {ex.Message}", fehler: true); }
        }

        [RelayCommand]
        private void LogoEntfernen()
        {
            // Unlike LogoWaehlen, this runs in memory-only mode too; Uebernehmen then just skips
            // the save.
            _haupt.Firma.Logo = null;
            Uebernehmen();
            LogoAnzeigen();
        }

        /// <summary>
        /// Setting Aktuell swaps the main view back to the page stored at construction.
        /// </summary>
        [RelayCommand] private void Zurueck() => _haupt.Aktuell = _vorher;
    }
}
