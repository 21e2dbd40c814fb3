/*
 * Builds a fictitious sample project: a company profile with a drawn logo, twelve sample photos
 * written as JPEG files with EXIF data, and a complete project assembled from those photos.
 * KanalAnlegen runs the whole chain in order. It writes the photos through SchreibeKanalFotos,
 * creates the project from a catalog template and opens its storage with ProjektAblage. It then
 * imports the files, fills three points with photo assignments, texts, annotations, a detail crop
 * and a redaction, and saves. Photos are addressed by their position in the imported list, so the
 * order of the photo array decides which image each point receives.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Import;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Versorgt erfundene Musterdaten: ein vollstaendiges, frei
/// bearbeitbares Beispielprojekt "Kanalservice Muster GmbH" (fiktive Firma,
/// fiktive Personen, realistisch aussehende Fotos, die eine erfundene Firma an
/// einer erfundenen Einsatzstelle zeigen). Ausser dem Namen weist nichts auf ein
/// reales Unternehmen hin oder wirbt dafuer.
/// </summary>
public static class Musterprojekt
{
    /// <summary>
    /// Base day for the EXIF capture times in SchreibeKanalFotos, which adds hours and minutes to
    /// it.
    /// </summary>
    public static readonly DateTime Tag = new(2026, 12, 3);

    /// <summary>
    /// Shared by two steps: the number-plate label on the vehicle photo and the redaction on the
    /// original of photo 2, so both cover the same area.
    /// </summary>
    public static readonly Rechteck KennzeichenFeld =
        new(0.7608, 0.62, 0.1081, 0.044);

    // --- Firmenprofil ---

    public static Firmenprofil Firma() => new()
    {
        Name = "Kanalservice Muster GmbH (fiktiv)",
        Anschrift = "Musterstraße 1\n00000 Musterstadt",
        Kontakt = "Tel. 00000 000000 · info@example.invalid",
        Fusszeile = "Kanalservice Muster GmbH (fiktiv) · Musterbericht: Angaben und"
                    + " Personen erfunden, Fotos sind Beispielfotos",
        Farbe = "#0E7490",
        Logo = Logo()
    };

    /// <summary>
    /// The drawing runs through Sta.Run because WPF visuals and bitmaps need an STA thread; the
    /// result is the logo as PNG bytes.
    /// </summary>
    public static byte[] Logo() => Sta.Run(() =>
    {
        var visual = new DrawingVisual();
        using (var ctx = visual.RenderOpen())
        {
            // RGB 14, 116, 144 is the same colour as the profile's hex value: 0x0E, 0x74, 0x90.
            var hintergrund = new SolidColorBrush(Color.FromRgb(14, 116, 144));
            ctx.DrawRectangle(hintergrund, null, new Rect(0, 0, 120, 120));
            var schrift = new Typeface(new FontFamily("Segoe UI"),
                System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold,
                System.Windows.FontStretches.Normal);
            // The letters are centred in the 120 by 120 square, for example x = (120 - width) / 2.
            var zeichen = new FormattedText("KSM",
                CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                schrift, 44, Brushes.White, 1.0);
            ctx.DrawText(zeichen, new System.Windows.Point(
                (120 - zeichen.Width) / 2, (120 - zeichen.Height) / 2));
            var name = new FormattedText("Kanalservice Muster",
                CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight,
                schrift, 40, new SolidColorBrush(Color.FromRgb(16, 35, 63)), 1.0);
            // The name starts at x = 140, which leaves a 20-pixel gap to the right of the square.
            ctx.DrawText(name, new System.Windows.Point(140, 34));
        }
        // A width of 560 holds the square plus 420 pixels for the name; the height of 120 matches
        // the square.
        var bitmap = new RenderTargetBitmap(560, 120, 96, 96,
            System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(visual);
        return BildRechner.AlsPng(bitmap);
    });

    /// <summary>
    /// Labels the plate field with sample text and lays six cover areas with empty text over
    /// further markings on the vehicle.
    /// </summary>
    private static BitmapSource Fahrzeugfoto() => Echtfotos.MitSchildern(
        "muster/kanalfahrzeug-front", null,
        new Schild(KennzeichenFeld, "MU-ST 2026", SchildArt.Kennzeichen),
        // Firmenmarken am Fahrzeug, die auf ein reales Unternehmen
        // verweisen, werden zusaetzlich neutral ueberdeckt.
        new Schild(new Rechteck(0.4946, 0.462, 0.0378, 0.022), "", SchildArt.Abdeckung),
        new Schild(new Rechteck(0.5108, 0.496, 0.05, 0.013), "", SchildArt.Abdeckung),
        new Schild(new Rechteck(0.7649, 0.44, 0.0459, 0.017), "", SchildArt.Abdeckung),
        new Schild(new Rechteck(0.7851, 0.46, 0.0608, 0.014), "", SchildArt.Abdeckung),
        new Schild(new Rechteck(0.3081, 0.479, 0.0554, 0.018), "", SchildArt.Abdeckung),
        new Schild(new Rechteck(0.3176, 0.56, 0.0459, 0.016), "", SchildArt.Abdeckung));

    /// <summary>
    /// Two coloured labels replace the lettering on the vehicle in the site photo.
    /// </summary>
    private static BitmapSource Einsatzstellenfoto() => Echtfotos.MitSchildern(
        "muster/kanalfahrzeug-seite", null,
        // Die Aufschrift des echten Einsatzfahrzeugs wird neutral ersetzt.
        new Schild(new Rechteck(0.381, 0.59, 0.132, 0.032), "Kanalservice Muster",
            SchildArt.Etikett, "#E8CF2A"),
        new Schild(new Rechteck(0.836, 0.616, 0.068, 0.04), "Kanalservice | Muster",
            SchildArt.Etikett, "#E8CF2A"));

    // --- Zwoelf Fotos als JPEG mit EXIF ---

    public static IReadOnlyList<string> SchreibeKanalFotos(string ordner)
    {
        // Zeit(8, 2) gives the base day plus 8 hours and 2 minutes, which serves as the capture
        // time for photo 1.
        DateTime Zeit(int stunde, int minute) => Tag.AddHours(stunde).AddMinutes(minute);
        // Creates the folder if it is missing; an existing folder is fine, and files with the same
        // names are overwritten below.
        Directory.CreateDirectory(ordner);
        // Each entry holds a file name, a bitmap and EXIF data. KanalAnlegen reads the imported
        // images by position through B(nr), so entry n must stay at position n for the point
        // assignments to hit the right photos.
        var vorlagen = new[]
        {
            ("01_Einsatzstelle.jpg", Einsatzstellenfoto(), new MusterExif(Zeit(8, 2), "+01:00", 1, true)),
            ("02_Fahrzeug.jpg", Fahrzeugfoto(), new MusterExif(Zeit(8, 4), "+01:00", 1)),
            ("03_Schacht_S4.jpg", Echtfotos.Foto("muster/schachtdeckel-asphalt", null), new MusterExif(Zeit(8, 11), "+01:00", 1)),
            ("04_H12_12m_vorher.jpg", Musterbilder.Rohr(true, "H 12  S 4 > S 5", 12.5, "03.12.2026 08:24", 4), new MusterExif(Zeit(8, 24), "+01:00", 1)),
            ("05_S4_Spuelung.jpg", Echtfotos.Foto("muster/spuelduese-schacht", null), new MusterExif(Zeit(8, 25), "+01:00", 1)),
            ("06_H12_34m_vorher.jpg", Musterbilder.Rohr(true, "H 12  S 4 > S 5", 34.0, "03.12.2026 08:31", 6), new MusterExif(Zeit(8, 31), "+01:00", 1)),
            ("07_S4_Spuelung2.jpg", Echtfotos.Foto("muster/spuelung-schacht", null), new MusterExif(Zeit(8, 32), "+01:00", 1)),
            ("08_H12_12m_nachher.jpg", Musterbilder.Rohr(false, "H 12  S 4 > S 5", 12.5, "03.12.2026 09:12", 8), new MusterExif(Zeit(9, 12), "+01:00", 1)),
            ("09_H12_34m_nachher.jpg", Musterbilder.Rohr(false, "H 12  S 4 > S 5", 34.0, "03.12.2026 09:18", 9), new MusterExif(Zeit(9, 18), "+01:00", 1)),
            ("10_Schacht_S5.jpg", Echtfotos.Foto("muster/schacht-innen", null), new MusterExif(Zeit(9, 26), "+01:00", 1)),
            ("11_H13_08m_vorher.jpg", Musterbilder.Rohr(true, "H 13  S 5 > S 6", 8.0, "03.12.2026 09:34", 11), new MusterExif(Zeit(9, 34), "+01:00", 6)),
            ("12_H13_08m_nachher.jpg", Musterbilder.Rohr(false, "H 13  S 5 > S 6", 8.0, "03.12.2026 09:47", 12), new MusterExif(Zeit(9, 47), null, 1))
        };
        // Collects the paths in array order, which is the order the import receives them.
        var pfade = new List<string>();
        foreach (var (dateiname, bitmap, exif) in vorlagen)
        {
            var pfad = Path.Combine(ordner, dateiname);
            // Each bitmap is encoded to JPEG together with its EXIF data before it is written.
            File.WriteAllBytes(pfad, Musterbilder.AlsJpeg(bitmap, exif));
            pfade.Add(pfad);
        }
        return pfade;
    }

    // --- Das volle Beispielprojekt im Bestand ablegen ---

    public static (ProjektAblage Ablage, Projekt Projekt) KanalAnlegen(
        string projektordner, string fotoordner)
    {
        // Writes the eight point fields from a few inputs; two of them are derived. With start "S
        // 4" and end "S 5" the zero point becomes "Schachtmitte S 4" and the direction "In
        // Fließrichtung (S 4 → S 5)".
        void Felder(Punkt pu, string haltung, string start, string ende, string station,
            string arbeit, string rest)
        {
            pu.SetzeWert("haltung", haltung);
            pu.SetzeWert("startschacht", start);
            pu.SetzeWert("endschacht", ende);
            pu.SetzeWert("stationierungsnullpunkt", "Schachtmitte " + start);
            pu.SetzeWert("fahrtrichtung", $"In Fließrichtung ({start} → {ende})");
            pu.SetzeWert("station_in_m", station);
            pu.SetzeWert("ausgefuhrte_arbeit", arbeit);
            pu.SetzeWert("restbefund", rest);
        }

        // The photo files must exist before the import, which works from these paths.
        var pfade = SchreibeKanalFotos(fotoordner);
        var katalog = VorlagenKatalog.Standard;
        // The project gets the "kanalreinigung" template from the standard catalog; report values
        // are then set as plain strings by key.
        var projekt = Projekt.Neu(katalog.Hole("kanalreinigung"), katalog);
        projekt.SetzeBerichtswert("berichtsnummer", "FR-2026-001");
        projekt.SetzeBerichtswert("titel", "Kanalreinigung Musterstraße (fiktiv)");
        projekt.SetzeBerichtswert("auftragsbezug", "AU-0001 (Muster)");
        projekt.SetzeBerichtswert("aufnahmetag", "2026-12-03");
        projekt.SetzeBerichtswert("berichtsdatum", "2026-12-04");
        projekt.SetzeBerichtswert("firma", "Kanalservice Muster GmbH (fiktiv)");
        projekt.SetzeBerichtswert("auftraggeber", "Hausverwaltung Muster (fiktiv)");
        projekt.SetzeBerichtswert("standort", "Musterstraße 1, 00000 Musterstadt (fiktiv)");
        projekt.SetzeBerichtswert("bearbeiter", "M. Muster");

        // Storage is created before the import because Vorbereiten takes it together with the
        // project and the paths.
        var ablage = ProjektAblage.Anlegen(projektordner, projekt);
        var import = new BildImport();
        import.Vorbereiten(projekt, ablage, pfade);
        // The images returned here supply the Ids that the assignments below refer to.
        var bilder = import.Uebernehmen(projekt);

        // One-based lookup: B(4) reads bilder[3]. A number outside 1 to the list length throws.
        Bild B(int nr) => bilder[nr - 1];

        // Punkt P1 (H 12, 12,50) — Foto 4 vorher, Foto 8 nachher, Foto 5 Detail.
        {
            // Each point assigns one "vorher", one "nachher" and at least one "detail" image by
            // Id.
            var pu = projekt.NeuerPunkt("Haltung H 12, Station 12,50 m");
            Felder(pu, "H 12", "S 4", "S 5", "12.5",
                "Hochdruckspülung gegen die Fließrichtung, gelöstes Material am Schacht S 4 abgesaugt.", "");
            pu.Zuordnungen.Add(new Zuordnung(B(4).Id, "vorher"));
            pu.Zuordnungen.Add(new Zuordnung(B(8).Id, "nachher"));
            pu.Zuordnungen.Add(new Zuordnung(B(5).Id, "detail"));
            B(4).Kurztext = "Ablagerung an der Sohle";
            B(4).Langtext = "Vor der Reinigung ist am Rohrboden Material sichtbar.";
            B(8).Kurztext = "Sohle nach der Reinigung erkennbar";
            B(8).Langtext = "Nach der Reinigung ist die Sohle an dieser Stelle erkennbar.";
            B(5).Kurztext = "Spüldüse und Saugrohr am Schacht S 4";
            B(5).Langtext = "Das gelöste Material wird am Schacht abgesaugt.";
            // Ein Ausschnitt aus Foto 4 wird als zusaetzliches Detailbild zugeordnet.
            var detail = projekt.NeuesDetail(B(4), new Rechteck(0.30, 0.68, 0.40, 0.28));
            // The crop is a new image of its own; its Id, not that of photo 4, goes into the
            // assignment.
            detail.Kurztext = "Ausschnitt: Ablagerung an der Sohle";
            pu.Zuordnungen.Add(new Zuordnung(detail.Id, "detail"));
        }

        // Punkt P2 (H 12, 34,00) — Foto 6/9, leichte Restablagerung dokumentiert.
        {
            var pu = projekt.NeuerPunkt("Haltung H 12, Station 34,00 m");
            Felder(pu, "H 12", "S 4", "S 5", "34",
                "Hochdruckspülung, zwei Durchgänge.",
                "Leichte Restablagerung an der Muffe, Funktion nicht beeinträchtigt (Sichtbefund).");
            pu.Zuordnungen.Add(new Zuordnung(B(6).Id, "vorher"));
            pu.Zuordnungen.Add(new Zuordnung(B(9).Id, "nachher"));
            pu.Zuordnungen.Add(new Zuordnung(B(7).Id, "detail"));
            B(6).Kurztext = "Ablagerung über die halbe Sohlbreite";
            B(9).Kurztext = "Nach der Reinigung";
            B(7).Kurztext = "Zweiter Spüldurchgang am Schacht S 4";
            // Assigns a new list rather than appending. Each annotation gets a fresh Guid; the
            // text annotation passes zeros for its last two coordinates.
            B(6).Anmerkungen =
            [
                new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Pfeil, 0.20, 0.50, 0.38, 0.74),
                new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Text, 0.06, 0.42, 0, 0, "Ablagerung")
            ];
            // A single circle annotation on the second flushing photo.
            B(7).Anmerkungen =
            [
                new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Kreis, 0.50, 0.36, 0.78, 0.70)
            ];
        }

        // Punkt P3 (H 13, 8,00) — Foto 11/12, Detailfoto 2 zeigt Kennzeichen.
        {
            var pu = projekt.NeuerPunkt("Haltung H 13, Station 8,00 m");
            Felder(pu, "H 13", "S 5", "S 6", "8",
                "Hochdruckspülung in Fließrichtung.", "");
            pu.Zuordnungen.Add(new Zuordnung(B(11).Id, "vorher"));
            pu.Zuordnungen.Add(new Zuordnung(B(12).Id, "nachher"));
            // Photo 2 here is the vehicle photo, which already carries the plate label from
            // Fahrzeugfoto.
            pu.Zuordnungen.Add(new Zuordnung(B(2).Id, "detail"));
            B(11).Kurztext = "Ablagerung vor der Reinigung";
            B(12).Kurztext = "Nach der Reinigung";
            // The redaction below uses KennzeichenFeld, the same area as the plate label drawn
            // into this photo.
            B(2).Kurztext = "Einsatzfahrzeug bei der Anfahrt, Kennzeichen geschwärzt";
            // Schwaerzung liegt am Original von Foto 2.
            projekt.Original(B(2).OriginalId).Schwaerzungen = [new Schwaerzung(Guid.NewGuid(), KennzeichenFeld)];
        }

        // Nicht zugeordnet: Foto 1 (Uebersicht), Foto 3 (Schacht S 4), Foto 10 (Schacht S 5).
        B(1).Kurztext = "Spülwagen an der Einsatzstelle Musterstraße";
        // Unassigned photos still get short texts, so they are saved with a caption.
        B(3).Kurztext = "Schachtdeckel S 4";
        B(10).Kurztext = "Schacht S 5, geöffnet";

        // Set before saving so that the stored state includes the confirmation.
        projekt.AbschlussfrageBestaetigt = true;
        // Saving comes last, so every text, assignment, annotation and redaction made above is
        // written to storage.
        ablage.Speichern(projekt);
        return (ablage, projekt);
    }
}
