// PdfBericht.cs – der Seitensatz des Berichts.
//
// Jeder mehrzeilige Text geht über PdfTextLayout. Messen und Zeichnen laufen
// denselben Weg, damit die gemessene Höhe die gesetzte ist.

using BribeRio.Pdf.Engine;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

public static partial class PdfBericht
{
    /// <summary>
    /// A new Satz per call, because Satz keeps mutable page and cursor state for one document.
    /// </summary>
    public static PdfErgebnis Erzeuge(Berichtsinhalt inhalt)
        => new Satz(inhalt).Setzen();

    private sealed partial class Satz
    {
        /// <summary>
        /// The report content all parts read from; Gestaltung, Seitenmasse and the scale are taken
        /// from it once in the constructor.
        /// </summary>
        private Berichtsinhalt _inhalt;
        private readonly PdfDocument _doc;
        /// <summary>
        /// One canvas per page in order. Its Count is also the current page number.
        /// </summary>
        private readonly List<PdfCanvas> _seiten;
        /// <summary>
        /// Log of placed items with page, kind, Kennung, y, height and horizontal extent, returned
        /// in PdfErgebnis.
        /// </summary>
        private readonly List<Satzeintrag> _eintraege;
        /// <summary>
        /// Every text drawn or written in the footer, in the order it was set.
        /// </summary>
        private readonly List<string> _texte;
        /// <summary>
        /// Messages for each text cut to fit its width.
        /// </summary>
        private readonly List<string> _kuerzungen;
        /// <summary>
        /// JPEG byte size for each image key, with ordinal comparison of the keys.
        /// </summary>
        private readonly Dictionary<string, int> _bildbytes;
        private readonly Berichtsgestaltung _g;
        private readonly Seitenmasse _m;
        /// <summary>
        /// Font scale factor: 0.9 small, 1.12 large, otherwise 1.
        /// </summary>
        private readonly double _s;
        /// <summary>
        /// The canvas of the newest page. Setzen calls NeueSeite before any drawing, so it is never
        /// read while still null.
        /// </summary>
        private PdfCanvas _c = null!;
        /// <summary>
        /// Vertical cursor from the top edge, growing downwards. Every drawing step places at it
        /// and then moves it on.
        /// </summary>
        private double _y;

        public Satz(Berichtsinhalt inhalt)
        {
            _inhalt = inhalt;
            _doc = new PdfDocument();
            _seiten = new List<PdfCanvas>();
            _eintraege = new List<Satzeintrag>();
            _texte = new List<string>();
            _kuerzungen = new List<string>();
            _bildbytes = new Dictionary<string, int>(StringComparer.Ordinal);
            _g = _inhalt.Gestaltung;
            _m = Seitenmasse.Fuer(_inhalt.Gestaltung);
            _s = _inhalt.Gestaltung.Schrift switch
            {
                Schriftgrad.Klein => 0.9,
                Schriftgrad.Gross => 1.12,
                _ => 1d,
            };
        }

        /// <summary>Alle verwendeten Schriften. Calibri nur, wenn sie da ist –
        /// sonst Segoe UI oder Arial.</summary>
        private static readonly Lazy<(PdfFont n, PdfFont f)> Schriften = new(LadeSchriften);

        /// <summary>
        /// Fixed report colours. Only Akzent comes from the firm.
        /// </summary>
        private static readonly PdfColor Tinte = Rgb(15, 23, 42);
        private static readonly PdfColor Navy = Rgb(16, 35, 63);
        private static readonly PdfColor Text2 = Rgb(51, 65, 85);
        private static readonly PdfColor Grau = Rgb(100, 116, 139);
        private static readonly PdfColor Linie = Rgb(215, 219, 223);
        private static readonly PdfColor LinieZart = Rgb(229, 231, 235);
        private static readonly PdfColor Warn = Rgb(180, 83, 9);
        private static readonly PdfColor Gut = Rgb(21, 128, 61);
        private static readonly PdfColor Violett = Rgb(109, 40, 217);
        private static readonly PdfColor LueckeGrund = Rgb(246, 246, 244);

        /// <summary>
        /// Takes the first family in the list that has a regular face. A missing bold face falls
        /// back to regular, and if no family is found the report cannot be set.
        /// </summary>
        private static (PdfFont n, PdfFont f) LadeSchriften()
        {
            foreach (var name in new[] { "Calibri", "Segoe UI", "Arial" })
            {
                var n = PdfSystemFonts.Find(name);
                var f = PdfSystemFonts.Find(name, bold: true);
                if (n is not null) return (n.Font, f?.Font ?? n.Font);
            }
            throw new InvalidOperationException("Keine Schrift gefunden (Calibri, Segoe UI oder Arial).");
        }

        /// <summary>
        /// Read from the firm on every access, so it always follows the current content.
        /// </summary>
        private PdfColor Akzent
        {
            get
            {
                var (r, g, b) = _inhalt.Firma.FarbeRgb();
                return new PdfColor(r, g, b);
            }
        }

        private static PdfColor Rgb(byte r, byte g, byte b) => new(r, g, b);

        /// <summary>Maßangabe nach dem eingestellten Schriftgrad.</summary>
        private double S(double pt) => Math.Round(pt * _s, 2);

        // ── Maß des Blatts ────────────────────────────────────────────────

        private double R => _m.Rand;
        /// <summary>
        /// Content width between the margins; all full-width rules and texts use it.
        /// </summary>
        private double B => _m.Inhaltsbreite;
        private double Spalt => _m.Spalt;

        /// <summary>Untere Grenze des Inhalts, über der Fußzeile.</summary>
        private double Fuss => _m.SeiteHoehe - _m.Unten;
        /// <summary>Ab dieser Höhe beginnt der Textkörper auf der Seite: unter dem
        /// schmalen Kopf der Folgeseiten.</summary>
        private double InhaltOben => _seiten.Count > 1 ? _m.Oben + 22d : _m.Oben;

        /// <summary>Restplatz bis zur Fußzeile.</summary>
        private double Platz => Fuss - _y;
        /// <summary>Größte Höhe, die ein Block auf einer Folgeseite einnehmen kann.</summary>
        private double Nutzhoehe => Fuss - (_m.Oben + 22d);

        /// <summary>
        /// 104 points scaled and rounded: small gives 94, large 116.
        /// </summary>
        private double LabelBreite => Math.Round(104d * _s);

        // ── Fonts ────────────────────────────────────────────────────────

        private PdfFont Normal => Schriften.Value.n;
        private PdfFont Fett => Schriften.Value.f;

        // ── Setzen ───────────────────────────────────────────────────────

        public PdfErgebnis Setzen()
        {
            // Empty parts are left out, so no dangling dash remains.
            _doc.Title = string.Join(" – ", new[] { _inhalt.Titel, _inhalt.Berichtsnummer }
                .Where(s => s.Length > 0));
            _doc.Author = _inhalt.Firma.Name;
            _doc.Subject = _inhalt.ArtText + " · " + _inhalt.Vorlagenname;
            _doc.Info.Creator = _inhalt.Programm;
            _doc.Info.Producer = "BribeRio FotoReport";
            _doc.Info.CreationDate = _inhalt.Zeitpunkt;

            // The first page exists before cover or letterhead draws on it.
            NeueSeite();
            // Deckblatt an oder aus.
            if (_g.Deckblatt) { Deckblatt(); NeueSeite(); } else
            {
                // Without a cover, the letterhead and the header table start the first page.
                Briefkopf();
                if (_g.Berichtsdaten) Kopftabelle();
            }

            // The introduction is flowed line by line and may run over pages.
            if (_g.Einleitung.Length > 0) Textblock(_g.Einleitung, "Einleitung");

            // Übersicht nur bei mehreren Punkten oder in der Listenansicht.
            if (_g.Uebersicht && (_inhalt.Punkte.Count > 1 || _inhalt.Layout == Layout.Liste))
                Uebersicht();

            // With PunktNeueSeite, every point except the first starts a new page. A point's own
            // NeueSeite flag breaks even for the first.
            var erster = true;
            foreach (var p in _inhalt.Punkte)
            {
                // Umbruch does nothing on a page that is still empty, so no blank page appears.
                if (p.NeueSeite || (_g.PunktNeueSeite && !erster)) Umbruch();
                Punkt(p);
                erster = false;
            }

            if (_g.Schlusstext.Length > 0) Textblock(_g.Schlusstext, "Schlusstext");
            // The list of open items appears only for incomplete reports.
            if (!_inhalt.Vollstaendig) OffenePunkte();
            if (_g.Unterschrift) Unterschriften();

            // Footers need the final page count, so they are drawn only after all content.
            Fusszeilen();

            // Object streams and compression are turned on when saving. The layout logs and page
            // size go back with the bytes.
            return new PdfErgebnis(
                _doc.ToArray(new PdfSaveOptions { UseObjectStreams = true, CompressUncompressedStreams = true }),
                _seiten.Count, _eintraege, _texte, _kuerzungen, _bildbytes)
            { SeiteBreite = _m.SeiteBreite, SeiteHoehe = _m.SeiteHoehe };
        }

        /// <summary>
        /// Adds a page of the configured size and makes its canvas current.
        /// </summary>
        private void NeueSeite()
        {
            var p = _doc.AddPage(_m.SeiteBreite, _m.SeiteHoehe);
            _c = p.Canvas;
            _seiten.Add(_c);
            // The first page starts right at the top margin; follow pages draw their header line
            // here first.
            _y = _m.Oben;
            // Follow pages get title and number on the left, the art on the right and a thin rule,
            // then the content starts at InhaltOben.
            if (_seiten.Count > 1)
            {
                // Kennzeile der Folgeseite.
                var kopf = string.Join(" · ", new[] { _inhalt.Titel, _inhalt.Berichtsnummer.Length > 0 ? "Bericht " + _inhalt.Berichtsnummer : "" }
                    .Where(s => s.Length > 0));
                Einzeilig(kopf, R, _y, B * 0.75, Normal, 8, Grau);
                // Customer output shows no art on follow pages.
                if (_inhalt.Art != AusgabeArt.Kunde)
                    Einzeilig(_inhalt.ArtText, R + B * 0.75, _y, B * 0.25, Normal, 8,
                        _inhalt.Art == AusgabeArt.Intern ? Violett : Grau, rechts: true);
                _c.DrawLine(R, _y + 13, R + B, _y + 13, LinieZart, 0.5);
                // InhaltOben is 22 points below the top margin on follow pages, which Nutzhoehe
                // also assumes.
                _y = InhaltOben;
            }
        }

        private void Umbruch()
        {
            // A break only when something is on the page; the 1-point tolerance covers rounding.
            if (_y > InhaltOben + 1) NeueSeite();
        }

        /// <summary>Restplatz sichern. Ein Block, der nicht mehr passt, beginnt
        /// auf einer neuen Seite, sofern die aktuelle nicht noch leer ist.</summary>
        private void Sicher(double hoehe)
        {
            // Breaks only when the block does not fit and the page already has content. On an
            // empty page nothing happens, so a taller block is drawn anyway; Reihe and Tabelle
            // check against Nutzhoehe and split beforehand.
            if (hoehe > Platz && _y > InhaltOben + 1) NeueSeite();
        }

        /// <summary>Erst am Ende bekannt, darum nach dem Setzen.</summary>
        private void Fusszeilen()
        {
            // All pages get the same footer, with page number and total.
            var gesamt = _seiten.Count;
            for (var i = 0; i < gesamt; i++)
            {
                var c = _seiten[i];
                // The footer rule sits 44 points above the bottom edge, with two text lines under
                // it.
                var linieY = _m.SeiteHoehe - 44;
                c.DrawLine(R, linieY, R + B, linieY, LinieZart, 0.5);
                // Line breaks in the footer text become spaces, so it stays one line; without it
                // the firm name is used.
                var links = _inhalt.Firma.Fusszeile.Length > 0
                    ? _inhalt.Firma.Fusszeile.Replace("\r", "").Replace('\n', ' ')
                    : _inhalt.Firma.Name;
                // Empty parts are filtered out, so no doubled separators appear.
                var meta = string.Join(" · ", new[]
                {
                    _inhalt.Berichtsnummer.Length > 0 ? "Bericht " + _inhalt.Berichtsnummer : "",
                    _inhalt.Version.Length > 0 ? "Version " + _inhalt.Version : "",
                    _inhalt.ArtText,
                    "erstellt " + _inhalt.Zeitpunkt.ToString("dd.MM.yyyy, HH:mm", System.Globalization.CultureInfo.GetCultureInfo("de-DE")),
                }.Where(s => s.Length > 0));
                var fuss = new PdfTextLayout(Normal, 7.5);
                if (links.Length > 0)
                {
                    // 90 points stay free on the right for the page counter.
                    var linksKurz = fuss.Truncate(links, B - 90);
                    if (linksKurz != links) _kuerzungen.Add("Fußzeile gekürzt");
                    fuss.DrawString(c, linksKurz, R, linieY + 6, PdfTextAnchor.TopLeft, Grau);
                }
                fuss.DrawString(c, fuss.Truncate(meta, B - 90), R, linieY + 16, PdfTextAnchor.TopLeft, Grau);
                var seite = $"Seite {i + 1} von {gesamt}";
                // Right-aligned in a 10-point box across the full width, level with the first
                // footer line.
                fuss.DrawString(c, seite, R, linieY + 6, B, 10, PdfTextAnchor.TopRight, Grau);
                _texte.Add(links);
                _texte.Add(meta);
                _texte.Add(seite);
            }
        }

        /// <summary>
        /// Grow lets a layout take as many lines as its text needs; height limits are handled by
        /// the caller.
        /// </summary>
        private static PdfTextLayout Satzlayout(PdfFont f, double groesse)
            => new(f, groesse) { Overflow = PdfTextOverflow.Grow };

        /// <summary>Mehrzeilige Höhe eines Textabsatzes ohne ihn zu zeichnen: die
        /// Planung rechnet so, wie die Zeichnung es später tut.</summary>
        private static double Hoehe(string text, double breite, PdfFont f, double groesse)
        {
            // An empty text measures 0, matching Absatz, which draws nothing for it.
            if (string.IsNullOrEmpty(text)) return 0;
            return Satzlayout(f, groesse).Measure(text, breite).Height;
        }

        /// <summary>Mehrzeilig zeichnen, oben bei y, Höhe zurück.</summary>
        private double Absatz(string text, double x, double y, double breite,
            PdfFont f, double groesse, PdfColor farbe)
        {
            // Empty text draws nothing, returns 0 and is not logged.
            if (string.IsNullOrEmpty(text)) return 0;
            _texte.Add(text);
            var layout = Satzlayout(f, groesse);
            return layout.Draw(_c, text, x, y, breite, double.PositiveInfinity, farbe).Height;
        }

        /// <summary>Einzeilig, gekürzt mit „…", rechtsbündig wenn angegeben.</summary>
        private void Einzeilig(string text, double x, double y, double breite,
            PdfFont f, double groesse, PdfColor farbe, bool rechts = false)
        {
            // Text that does not fit is cut and logged in _kuerzungen. The drawn, shortened text
            // goes into _texte.
            if (string.IsNullOrEmpty(text)) return;
            var layout = new PdfTextLayout(f, groesse);
            var kurz = layout.Truncate(text, breite);
            // The full original text is logged, so the cut can be traced.
            if (kurz != text) _kuerzungen.Add("Zeile gekürzt: " + text);
            _texte.Add(kurz);
            var anker = rechts ? PdfTextAnchor.TopRight : PdfTextAnchor.TopLeft;
            layout.DrawString(_c, kurz, x, y, breite, groesse * 1.3, anker, farbe);
        }

        /// <summary>Fließtext, der bei Bedarf über Seiten läuft.</summary>
        private void Fliesstext(string text, double x, double breite,
            PdfFont f, double groesse, PdfColor farbe, string? fortsetzungsLabel = null)
        {
            // Unlike Absatz, the text is broken into lines first and then drawn line by line, so a
            // page break can fall between any two lines.
            if (string.IsNullOrEmpty(text)) return;
            var layout = Satzlayout(f, groesse);
            // Line breaks come from the same Measure as Hoehe, with the same font and width.
            var zeilen = layout.Measure(text, breite).Lines;
            _texte.Add(text);
            foreach (var line in zeilen)
            {
                // Reicht der Platz nicht mehr, geht die Zeile auf die neue Seite.
                if (layout.TextHeight > Platz)
                {
                    // On the new page, the optional continuation label takes 11 points before the
                    // next line.
                    NeueSeite();
                    if (fortsetzungsLabel is not null)
                    {
                        Einzeilig(fortsetzungsLabel + " (Fortsetzung)", x, _y, breite, Normal, 7.5, Grau);
                        _y += 11;
                    }
                }
                // Empty lines draw nothing but still take a line height.
                if (line.Text.Length > 0)
                    _c.DrawText(line.Text, f, groesse, x + line.X, _y + layout.Ascent, farbe);
                // Each line moves the cursor by LineHeight.
                _y += layout.LineHeight;
            }
            // After the loop, the difference between TextHeight and LineHeight is added once.
            _y += layout.TextHeight - layout.LineHeight;
        }

        /// <summary>
        /// Splits the text at line breaks. Each line is flowed with the Kennung as continuation
        /// label, so long text runs over pages.
        /// </summary>
        private void Textblock(string text, string kennung)
        {
            // At least three lines of room before the block starts.
            Sicher(S(10) * 3);
            var start = _y;
            var seite0 = _seiten.Count;
            foreach (var zeile in text.Replace("\r", "").Split('\n'))
            {
                // A blank line adds 0.6 line spacing instead of a full line.
                if (zeile.Trim().Length == 0) { _y += S(10) * 0.6; continue; }
                Fliesstext(zeile, R, B, Normal, S(10), Tinte, kennung);
                _y += S(10) * 0.35;
            }
            // One entry for the whole block. If it ran onto more pages, its height is logged only
            // up to the footer of the first page.
            _eintraege.Add(new Satzeintrag(seite0, "Text", kennung, start,
                _seiten.Count == seite0 ? Math.Max(0, _y - start) : Fuss - start,
                R, B));
            // 12 points of spacing after the block.
            _y += 12;
        }
    }
}
