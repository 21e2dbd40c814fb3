/*
 * Builds six sample report projects, one per main layout, each in its own subfolder under the
 * given base folder. Neu creates a project from a named template with fixed report values and
 * creates its storage. Fotos then writes the sample photos as JPEG files with fixed capture times
 * and runs them through the regular BildImport. Each layout builder adds points and field values,
 * assigns the imported pictures with roles and captions, sets red annotations, and saves only at
 * the end. Tag fixes every date and time, so repeated runs give the same content, and Ausgeben
 * renders a finished sample into a customer report for print.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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

namespace BribeRio.FotoReport.Kern.Muster
{
    /// <summary>
    /// Musterprojekte – je eines pro Layouttyp. Alle Personen und Firmen sind erfunden, die Bilder sind
    /// Echtfotos (<see cref="Echtfotos"/>); die Lageskizze ist als nicht maßstäblich ausgewiesen.
    /// </summary>
    public static class Musterlayouts
    {
        /// <summary>Alle Musterfotos entstehen an diesem festen Tag – deterministisch, ohne Uhrzeit des Rechners.</summary>
        public static readonly DateTime Tag = new(2026, 12, 8);

        /// <summary>Bereich des Typenschilds auf den Motor-Echtfotos (Bild <c>muster/motor-typenschild</c>).</summary>
        private static readonly Rechteck SchildAufMotor = new(0.035, 0.07, 0.93, 0.86);

        /// <summary>Etikett auf dem Karton (Bild <c>muster/karton-ecke</c>).</summary>
        private static readonly Rechteck EtikettAufKarton = new(0.36, 0.24, 0.20, 0.14);

        /// <summary>Ausschnitt der Nahaufnahme des Kartonetiketts.</summary>
        private static readonly Rechteck KartonEtikettNah = new(0.30, 0.16, 0.32, 0.30);

        /// <summary>Lage des Etiketts innerhalb der Nahaufnahme.</summary>
        private static readonly Rechteck EtikettInDerNahaufnahme = new(0.1875, 0.267, 0.625, 0.467);

        /// <summary>Inventaretikett auf dem Multimeter.</summary>
        private static readonly Rechteck EtikettAufMultimeter = new(0.15, 0.055, 0.66, 0.07);

        /// <summary>Ausschnitt mit der Kennzeichnung am Multimeter.</summary>
        private static readonly Rechteck MultimeterKennzeichnung = new(0.06, 0.68, 0.88, 0.30);

        /// <summary>
        /// Pump nameplate text for Kurz, painted onto the motor photo within SchildAufMotor, so one
        /// photo serves both the pump and the motor nameplates and only the text differs.
        /// </summary>
        private const string PumpenSchild = "Musterwerk (fiktiv) | Umwälzpumpe UP 25-60 | 230 V · 50 Hz · 0,37 kW | S/N 0000-0017";

        /// <summary>
        /// Motor nameplate text, used by Liste and Punktlayout on the same motor photo and area as
        /// PumpenSchild.
        /// </summary>
        private const string MotorSchild = "Musterwerk (fiktiv) | Drehstrommotor DM 711-2 | 0,37 kW · 230/400 V · 50 Hz | S/N 0000-0812";

        /// <summary>Firmenangaben für die Vorschau – bewusst erkennbar als Muster.</summary>
        public static Firmenprofil FirmaTechnik() => new()
        {
            Name = "Haustechnik Muster GmbH (fiktiv)", Anschrift = "Beispielweg 2\n00000 Musterstadt",
            Kontakt = "Tel. 00000 000001 · service@example.invalid",
            Fusszeile = "Haustechnik Muster GmbH (fiktiv) · Musterbericht: Angaben und Personen erfunden, Fotos sind Beispielfotos",
            Farbe = "#B45309", Logo = Logo("HTM", "Haustechnik Muster", System.Windows.Media.Color.FromRgb(0xB4, 0x53, 0x09))
        };

        /// <summary>Ein einfaches Firmenlogo als PNG (Platzhalter; kein Bild in der Demo-Bildablage nötig).</summary>
        public static byte[] Logo(string kurz, string name, Color farbe)
            => Bilder.Sta.Run(() =>
            {
                // The DrawingVisual only records drawing commands. Nothing becomes pixels until
                // rtb.Render below.
                var v = new DrawingVisual();
                // The context must be closed at the end of the using block before rtb.Render;
                // until then the visual holds no content.
                using (var dc = v.RenderOpen())
                {
                    // A 120 by 120 square in the company colour fills the left edge of the logo.
                    dc.DrawRectangle(new SolidColorBrush(farbe), null, new Rect(0, 0, 120, 120));
                    // The same bold typeface is used for the short mark and for the name, which
                    // differ only in size and colour.
                    var tf = new Typeface(new System.Windows.Media.FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
                    // pixelsPerDip 1.0 matches the 96 dpi bitmap below, so text sizes are in
                    // pixels. The invariant culture keeps the text layout independent of the
                    // machine's settings.
                    var text = new FormattedText(kurz, System.Globalization.CultureInfo.InvariantCulture,
                        System.Windows.FlowDirection.LeftToRight, tf, 44, System.Windows.Media.Brushes.White, 1.0);
                    // Centres the short mark in the square, for example a text 80 wide and 60 high
                    // is placed at (20, 30).
                    dc.DrawText(text, new System.Windows.Point((120 - text.Width) / 2, (120 - text.Height) / 2));
                    // Name neben dem Zeichen
                    var titel = new FormattedText(name, System.Globalization.CultureInfo.InvariantCulture,
                        System.Windows.FlowDirection.LeftToRight, tf, 40, new SolidColorBrush(Color.FromRgb(0x10, 0x23, 0x3F)), 1.0);
                    // The name starts at x 140, leaving a 20 pixel gap after the square, at a
                    // fixed y of 34 rather than centred.
                    dc.DrawText(titel, new System.Windows.Point(140, 34));
                }
                // At 96 dpi one unit is one pixel, giving a 620 by 120 image. A name wider than
                // 480 pixels is cut off at the right edge, and undrawn areas stay transparent in
                // Pbgra32.
                var rtb = new RenderTargetBitmap(620, 120, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(v);
                // The rendered bitmap is encoded as PNG bytes, which are the result passed back
                // through Bilder.Sta.Run.
                return BildRechner.AlsPng(rtb);
            });

        /// <summary>Alle Muster – je eines pro Hauptlayout.</summary>
        public static List<Layoutmuster> Anlegen(string basis) =>
        [
            Kurz(Path.Combine(basis, "kurz")),
            Chronik(Path.Combine(basis, "chronik")),
            Liste(Path.Combine(basis, "liste")),
            Punktlayout(Path.Combine(basis, "punkt")),
            Galerie(Path.Combine(basis, "galerie")),
            Plan(Path.Combine(basis, "plan")),
        ];

        /// <summary>
        /// Shared start for every sample. The template is looked up by key in the standard
        /// catalogue, and six report values are set from fixed texts and from Tag in yyyy-MM-dd
        /// form.
        /// </summary>
        private static (Projekt projekt, ProjektAblage ablage) Neu(string ordner, string vorlage, string nummer, string titel, string auftrag)
        {
            // The template key decides which point fields exist, so the SetzeWert keys used by
            // each builder must belong to the template it passes here.
            var projekt = Projekt.Neu(VorlagenKatalog.Standard.Hole(vorlage));
            projekt.SetzeBerichtswert("berichtsnummer", nummer);
            projekt.SetzeBerichtswert("titel", titel);
            projekt.SetzeBerichtswert("auftragsbezug", auftrag);
            projekt.SetzeBerichtswert("aufnahmetag", Tag.ToString("yyyy-MM-dd"));
            projekt.SetzeBerichtswert("auftraggeber", "Musterkunde GmbH (fiktiv)");
            projekt.SetzeBerichtswert("bearbeiter", "A. Beispiel");
            projekt.AbschlussfrageBestaetigt = true;  // Muster sind Beispieldaten, kein reales Haftungsbild
            // The storage lies in the sample folder's "projekt" subfolder, beside the "kamera"
            // folder that Fotos creates.
            return (projekt, ProjektAblage.Anlegen(Path.Combine(ordner, "projekt"), projekt));
        }

        /// <summary>Nimmt Bilder wie ein normaler Kamera-Import auf.</summary>
        private static List<Bild> Fotos(Projekt p, ProjektAblage a, string ordner, params (string datei, BitmapSource foto)[] fotos)
        {
            // CreateDirectory does nothing if the folder already exists, and WriteAllBytes
            // overwrites older files, so a sample can be rebuilt into the same folder.
            var kamera = Path.Combine(ordner, "kamera");
            Directory.CreateDirectory(kamera);
            var pfade = new List<string>();
            for (var i = 0; i < fotos.Length; i++)
            {
                var pfad = Path.Combine(kamera, fotos[i].datei);
                // Aufnahmezeit ab 08:00 am Zieltag, je Bild vier Minuten später
                var zeit = Tag.AddHours(8).AddMinutes(4 * i);
                // Continuing the existing time rule, the third photo (i = 2) gets 08:08. Each JPEG
                // carries that time with the offset +01:00 and is encoded at quality 88.
                File.WriteAllBytes(pfad, Musterbilder.AlsJpeg(fotos[i].foto, new MusterExif(zeit, "+01:00", 1, false, "Musterkamera MK-1"), 88));
                pfade.Add(pfad);
            }
            // Import runs in two steps, preparing from the file paths and then taking the pictures
            // into the project. The builders index the result by the position of each tuple passed
            // in, so they expect that order to be kept.
            var import = new BildImport();
            import.Vorbereiten(p, a, pfade);
            return import.Uebernehmen(p);
        }

        /// <summary>Ordnet ein Bild mit Rolle und Beschriftung einem Punkt zu.</summary>
        private static void Zu(Punkt pu, Bild b, string rolle, string kurz, string lang = "")
        {
            // Each call appends one assignment, so the order of Zu calls per point sets the order
            // of the pictures within that point.
            pu.Zuordnungen.Add(new Zuordnung(b.Id, rolle, Bildgroesse.Automatisch));
            // The captions are stored on the picture itself, not on the assignment. Assigning the
            // same picture again would replace its earlier captions.
            b.Kurztext = kurz; b.Langtext = lang;
        }
        /// <summary>
        /// Every annotation helper creates a fresh Guid and uses red. Kreis and Pfeil take two
        /// points, while Nummer and Text take one point with the second pair set to zero. Text is
        /// empty except for Text, and the number is zero except for Nummer.
        /// </summary>
        private static Anmerkung Kreis(double x1, double y1, double x2, double y2) => new(Guid.NewGuid(), AnmerkungsArt.Kreis, x1, y1, x2, y2, "", 0, Markierungsfarbe.Rot);
        private static Anmerkung Pfeil(double x1, double y1, double x2, double y2) => new(Guid.NewGuid(), AnmerkungsArt.Pfeil, x1, y1, x2, y2, "", 0, Markierungsfarbe.Rot);
        private static Anmerkung Nummer(double x, double y, int n) => new(Guid.NewGuid(), AnmerkungsArt.Nummer, x, y, 0, 0, "", n, Markierungsfarbe.Rot);
        private static Anmerkung Text(double x, double y, string t) => new(Guid.NewGuid(), AnmerkungsArt.Text, x, y, 0, 0, t, 0, Markierungsfarbe.Rot);

        /// <summary>
        /// Short-report sample built from the "einsatz" template: one point with two photos. The
        /// nameplate photo comes from MitSchild, whose first tuple element is the image.
        /// </summary>
        public static Layoutmuster Kurz(string ordner)
        {
            var (p, a) = Neu(ordner, "einsatz", "EB-2026-017", "Störung Heizungsanlage (fiktiv)", "AU-0017 (Muster)");
            p.SetzeBerichtswert("standort", "Beispielweg 2, 00000 Musterstadt (fiktiv)");
            var fotos = Fotos(p, a, ordner,
                ("heizungsraum.jpg", Echtfotos.Foto("muster/heizungskeller")),
                ("typenschild.jpg", Echtfotos.MitSchild("muster/motor-typenschild", SchildAufMotor, PumpenSchild).Item1));
            var punkt1 = p.NeuerPunkt("Heizungsraum, Keller");
            punkt1.SetzeWert("einsatzort", "Heizungsraum, Keller");
            punkt1.SetzeWert("anlass", "Störmeldung am Morgen: Heizkreis 1 bleibt kalt");
            punkt1.SetzeWert("ausgefuhrte_arbeit", "Umwälzpumpe Heizkreis 1 stand still (blockiert). Pumpe gelöst und entlüftet; sie läuft wieder, der Vorlauf war nach 20 Minuten warm.");
            Zu(punkt1, fotos[0], "ubersicht", "Heizungsraum mit Umwälzpumpe Heizkreis 1 (markiert)", "Bei Ankunft stand die Pumpe still, der Heizkreis war kalt.");
            Zu(punkt1, fotos[1], "detail", "Typenschild der Umwälzpumpe");
            // Annotations can be set after Zu, because nothing is stored until Speichern runs
            // below.
            fotos[0].Anmerkungen = [Kreis(0.405, 0.165, 0.495, 0.305), Text(0.53, 0.10, "Umwälzpumpe HK 1")];
            // Speichern runs after all points, captions and annotations are complete, so the
            // stored project holds the full sample.
            a.Speichern(p);
            return new Layoutmuster(Layout.Kurz, a, p, FirmaTechnik());
        }

        /// <summary>
        /// Chronicle sample built from the "reparatur" template: three photos of one device in work
        /// order. The second photo is the MultimeterKennzeichnung cut-out of the same image as the
        /// third.
        /// </summary>
        public static Layoutmuster Chronik(string ordner)
        {
            // This project sets no "standort" value, unlike Kurz.
            var (p, a) = Neu(ordner, "reparatur", "WR-2026-031", "Reparatur Multimeter MM-870 (fiktiv)", "AU-0031 (Muster)");
            var fotos = Fotos(p, a, ordner,
                ("eingang.jpg", Echtfotos.Foto("muster/multimeter-koffer")),
                ("kennzeichnung.jpg", Echtfotos.Foto("muster/multimeter", MultimeterKennzeichnung)),
                ("ergebnis.jpg", Echtfotos.Foto("muster/multimeter")));
            var punkt = p.NeuerPunkt("Multimeter MM-870, SN 0000-TEST-0042");
            punkt.SetzeWert("gerat", "Multimeter MM-870 (fiktiv)");
            punkt.SetzeWert("seriennummer", "0000-TEST-0042");
            punkt.SetzeWert("beanstandung", "Kundenangabe: Im 20-A-Bereich zeigt das Gerät nichts an.");
            punkt.SetzeWert("arbeitsschritt", "Gehäuse geöffnet, 20-A-Sicherung durchgebrannt (Durchgangsprüfung); Sicherung gleichen Typs eingesetzt, Gehäuse verschlossen.");
            punkt.SetzeWert("ersatzteil", "Sicherung 20 A, flink");
            punkt.SetzeWert("funktionsprufung", "Spannungs- und Strommessung an der Prüfquelle ohne Befund.");
            Zu(punkt, fotos[0], "ausgangszustand", "Eingangszustand: Gerät mit Messleitungen in der Tasche", "Äußerlich ohne Befund; der Fehler zeigt sich erst im 20-A-Bereich.");
            Zu(punkt, fotos[1], "typenschild", "Kennzeichnung am Gerät: 20-A-Eingang abgesichert");
            Zu(punkt, fotos[2], "ergebnis", "Nach dem Tausch: Gerät misst wieder");
            fotos[0].Anmerkungen = [Pfeil(0.08, 0.45, 0.235, 0.63), Text(0.02, 0.37, "20-A-Eingang")];
            a.Speichern(p);
            return new Layoutmuster(Layout.Chronik, a, p, FirmaTechnik());
        }

        /// <summary>
        /// List sample built from the "wareneingang" template: two delivery positions. Position 1
        /// has a correct delivery, and position 2 records a deviation with its affected quantity.
        /// </summary>
        public static Layoutmuster Liste(string ordner)
        {
            var (p, a) = Neu(ordner, "wareneingang", "WE-2026-112", "Wareneingang LS-0000-MUSTER (fiktiv)", "BE-0001 (Muster)");
            // The close-up label rectangle is the label's place expressed within the cut-out:
            // (0.36 - 0.30) / 0.32 = 0.1875 and (0.24 - 0.16) / 0.30 ≈ 0.267, width 0.20 / 0.32 =
            // 0.625 and height 0.14 / 0.30 ≈ 0.467. The label therefore lands where it sits on the
            // full photo.
            var fotos = Fotos(p, a, ordner,
                ("lieferung1.jpg", Echtfotos.MitSchild("muster/karton-ecke", EtikettAufKarton, "LS-0000-MUSTER | Pos. 1 · 2 Stück | Multimeter MM-870").Item1),
                ("etikett1.jpg", Echtfotos.MitSchild("muster/karton-ecke", EtikettInDerNahaufnahme, "LS-0000-MUSTER | Pos. 1 · 2 Stück | Multimeter MM-870", false, KartonEtikettNah).Item1),
                ("lieferung2.jpg", Echtfotos.Foto("muster/paket-beschaedigt")),
                ("abweichung2.jpg", Echtfotos.Foto("muster/paket-beschaedigt", new Rechteck(0.26, 0.15, 0.48, 0.60))),
                ("typenschild2.jpg", Echtfotos.MitSchild("muster/motor-typenschild", SchildAufMotor, MotorSchild).Item1));

            // NeuerPunkt is used with ! here, so the compiler treats the point as non-null.
            var pos1 = p.NeuerPunkt("Position 1: Multimeter MM-870")!;
            pos1.SetzeWert("bestellung", "BE-0001 (Muster)");
            pos1.SetzeWert("artikel", "Multimeter MM-870");
            pos1.SetzeWert("sollmenge", "2"); pos1.SetzeWert("istmenge", "2");
            Zu(pos1, fotos[0], "lieferubersicht", "Packstück 1 bei Annahme, obere Ecke leicht eingedrückt");
            Zu(pos1, fotos[1], "artikelkennzeichnung", "Lieferetikett der Position 1");

            var pos2 = p.NeuerPunkt("Position 2: Drehstrommotor DM 711-2")!;
            pos2.SetzeWert("bestellung", "BE-0001 (Muster)");
            pos2.SetzeWert("artikel", "Drehstrommotor DM 711-2");
            pos2.SetzeWert("sollmenge", "1"); pos2.SetzeWert("istmenge", "1"); pos2.SetzeWert("betroffene_menge", "1");
            pos2.SetzeWert("abweichung", "Karton stark eingedrückt und eingerissen; der Motor ist äußerlich ohne erkennbaren Schaden, die Funktion ist nicht geprüft.");
            Zu(pos2, fotos[2], "lieferubersicht", "Packstück 2 bei Annahme");
            Zu(pos2, fotos[3], "abweichung", "Eingedrückte und eingerissene Kanten");
            // Only the deviation close-up, the fourth photo, is marked with a circle.
            fotos[3].Anmerkungen = [Kreis(0.05, 0.02, 0.33, 0.30)];
            Zu(pos2, fotos[4], "artikelkennzeichnung", "Typenschild des Motors");
            a.Speichern(p);
            return new Layoutmuster(Layout.Liste, a, p, FirmaTechnik());
        }

        /// <summary>
        /// Single-point sample built from the "transportschaden" template, rendered with
        /// Layout.Punkt. It has one package with an overview, a cut-out of the damaged edge and the
        /// motor nameplate.
        /// </summary>
        public static Layoutmuster Punktlayout(string ordner)
        {
            var (p, a) = Neu(ordner, "transportschaden", "TS-2026-008", "Transportschaden LS-0000-MUSTER (fiktiv)", "BE-0001 (Muster)");
            var fotos = Fotos(p, a, ordner,
                ("karton.jpg", Echtfotos.Foto("muster/paket-beschaedigt")),
                ("kante.jpg", Echtfotos.Foto("muster/paket-beschaedigt", new Rechteck(0.22, 0.40, 0.34, 0.40))),
                ("typenschild.jpg", Echtfotos.MitSchild("muster/motor-typenschild", SchildAufMotor, MotorSchild).Item1));
            var punkt = p.NeuerPunkt("Packstück 1 von 1, Drehstrommotor DM 711-2")!;
            punkt.SetzeWert("lieferreferenz", "LS-0000-MUSTER");
            punkt.SetzeWert("artikel", "Drehstrommotor DM 711-2");
            punkt.SetzeWert("betroffene_menge", "1");
            punkt.SetzeWert("sichtbarer_zustand", "Karton an mehreren Kanten eingedrückt und eingerissen, Klebeband gelöst. Ob der Motor beschädigt ist, ist aus den Aufnahmen nicht ablesbar.");
            // This time is a literal text and is not derived from Tag. Changing Tag leaves it
            // unchanged.
            punkt.SetzeWert("zeitpunkt_der_feststellung", "08.12.2026, 08:00, bei Annahme");
            Zu(punkt, fotos[0], "aussenverpackung", "Packstück bei Annahme"); fotos[0].Anmerkungen = [Kreis(0.24, 0.38, 0.42, 0.74)];
            Zu(punkt, fotos[1], "schadendetail", "Eingerissene Kante unten links");
            Zu(punkt, fotos[2], "typenschild", "Typenschild des Motors");
            a.Speichern(p);
            return new Layoutmuster(Layout.Punkt, a, p, FirmaTechnik());
        }

        /// <summary>
        /// Gallery sample built from the "inventar" template, with "intern" as order reference. It
        /// has two inventory items, with three and two pictures.
        /// </summary>
        public static Layoutmuster Galerie(string ordner)
        {
            var (p, a) = Neu(ordner, "inventar", "IN-2026-004", "Inventur Prüfgeräte Werkstatt (fiktiv)", "intern");
            // The label rectangle for etikett42 follows the same rule as the carton close-up,
            // within the cut (0.05, 0.0, 0.9, 0.35): (0.15 - 0.05) / 0.9 ≈ 0.111, 0.055 / 0.35 ≈
            // 0.157, 0.66 / 0.9 ≈ 0.733 and 0.07 / 0.35 = 0.20.
            var fotos = Fotos(p, a, ordner,
                ("inv42.jpg", Echtfotos.MitSchild("muster/multimeter", EtikettAufMultimeter, "INV-0042 | Prüfmittel Werkstatt").Item1),
                ("etikett42.jpg", Echtfotos.MitSchild("muster/multimeter", new Rechteck(0.111, 0.157, 0.733, 0.20), "INV-0042 | Prüfmittel Werkstatt", false, new Rechteck(0.05, 0.0, 0.9, 0.35)).Item1),
                ("schild42.jpg", Echtfotos.Foto("muster/multimeter", MultimeterKennzeichnung)),
                ("inv43.jpg", Echtfotos.MitSchild("muster/karton-ecke", EtikettAufKarton, "INV-0043 | Ersatzteile Regal 4").Item1),
                ("etikett43.jpg", Echtfotos.MitSchild("muster/karton-ecke", EtikettInDerNahaufnahme, "INV-0043 | Ersatzteile Regal 4", false, KartonEtikettNah).Item1));

            var g1 = p.NeuerPunkt("INV-0042, Multimeter")!;
            g1.SetzeWert("inventar_id", "INV-0042"); g1.SetzeWert("standort", "Werkstatt, Regal 3");
            g1.SetzeWert("hersteller", "Musterwerk (fiktiv)"); g1.SetzeWert("modell", "MM-870"); g1.SetzeWert("seriennummer", "0000-TEST-0042");
            Zu(g1, fotos[0], "gesamtansicht", "Gesamtansicht");
            Zu(g1, fotos[1], "inventaretikett", "Inventaretikett");
            Zu(g1, fotos[2], "typenschild", "Kennzeichnung am Gerät");
            var g2 = p.NeuerPunkt("INV-0043, Ersatzteilkarton")!;
            g2.SetzeWert("inventar_id", "INV-0043"); g2.SetzeWert("standort", "Werkstatt, Regal 4");
            g2.SetzeWert("zustandsnotiz", "Originalverpackt, nicht geöffnet; obere Ecke des Kartons leicht eingedrückt.");
            Zu(g2, fotos[3], "gesamtansicht", "Gesamtansicht");
            Zu(g2, fotos[4], "inventaretikett", "Inventaretikett");
            a.Speichern(p);
            return new Layoutmuster(Layout.Galerie, a, p, FirmaTechnik());
        }

        /// <summary>
        /// Plan sample built from the "ortung" template: one location point with a generated
        /// location sketch and two photos of the surroundings.
        /// </summary>
        public static Layoutmuster Plan(string ordner)
        {
            var (p, a) = Neu(ordner, "ortung", "OR-2026-006", "Ortung Hausanschluss Musterstraße (fiktiv)", "AU-0006 (Muster)");
            var fotos = Fotos(p, a, ordner,
                ("umfeld.jpg", Echtfotos.Foto("muster/schachtdeckel-gehweg")),
                ("markierung.jpg", Echtfotos.Foto("muster/hinweisschild-hydrant")),
                ("skizze.jpg", Musterbilder.Lageskizze(73)));
            var punkt = p.NeuerPunkt("Hausanschluss Nr. 3, Ortungspunkt O-1")!;
            punkt.SetzeWert("punkt_id", "O-1");
            punkt.SetzeWert("objektbezug", "Hausanschluss Nr. 3 an Haltung H 12");
            punkt.SetzeWert("lagebeschreibung", "Vor Hausnummer 3: 2,4 m links vom Hydrantenschild H 80 und 1,0 m vom Bordstein; Schacht S 5 liegt 6 m entfernt im Gehweg.");
            punkt.SetzeWert("koordinatenquelle", "keine – Lage nur beschrieben");
            punkt.SetzeWert("genauigkeitsangabe", "unbekannt");
            punkt.SetzeWert("referenzmass", "Abstände mit dem Messband ab Hinweisschild gemessen; kein Maßstab im Bild");
            // The sketch is imported as the third photo, so it has the latest capture time, but it
            // is assigned first and therefore leads the point's pictures.
            Zu(punkt, fotos[2], "skizze", "Lageskizze mit Ortungspunkt O-1",
                "Gestrichelt der vermutete Verlauf vom Schacht S 5 zum Hausanschluss; die Skizze ist nicht maßstäblich.");
            // The number marker and its "O-1" label are placed together near the upper right of
            // the sketch.
            fotos[2].Anmerkungen = [Nummer(0.775, 0.30, 1), Text(0.80, 0.22, "O-1")];
            Zu(punkt, fotos[0], "umfeld", "Schacht S 5 im Gehweg, Bezugspunkt der Ortung");
            Zu(punkt, fotos[1], "markierung", "Hinweisschild H 80 am Grundstück: Bezug für O-1");
            fotos[1].Anmerkungen = [Text(0.74, 0.06, "Bezug O-1")];
            a.Speichern(p);
            // Unlike the other five samples, this one takes its company data from
            // Musterprojekt.Firma() instead of FirmaTechnik().
            return new Layoutmuster(Layout.Plan, a, p, Musterprojekt.Firma());
        }

        /// <summary>
        /// Renders a sample as the customer variant with the print profile and the sample's own
        /// company data. The report time is fixed at 10:00 on the day after Tag, with offset
        /// +01:00, so the output does not depend on the system clock.
        /// </summary>
        public static Bericht.Ausgabe Ausgeben(Layoutmuster m) =>
            Bericht.Berichtsausgabe.Erzeugen(m.Projekt, new Bildzugriff(m.Ablage),
                new Berichtsauftrag(AusgabeArt.Kunde, Ausgabeprofil.Druck, m.Firma) { Zeitpunkt = new DateTimeOffset(Tag.AddDays(1).AddHours(10), TimeSpan.FromHours(1)) });
    }
}
