// Satz des Berichts: Deckblatt, Briefkopf, Firmenkopf und Berichtsstand.

using BribeRio.Pdf.Engine;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

public static partial class PdfBericht
{
    private sealed partial class Satz
    {
        // ── Deckblatt ────────────────────────────────────────────────

        private void Deckblatt()
        {
            // The cover starts with the same firm header as the letterhead.
            Firmenkopf();
            // Extra space only on a tall page: a quarter of the room beyond 520, at most 40.
            // Example: Platz 640 gives 30.
            _y += Math.Min(40, Math.Max(0, Platz - 520) / 4);
            // Internal reports show this line in violet.
            Einzeilig(Artzeile(), R, _y, B, Normal, S(11), _inhalt.Art == AusgabeArt.Intern ? Violett : Grau);
            _y += S(11) * 1.6;
            _y += Absatz(_inhalt.Titel, R, _y, B, Fett, S(26), Navy) + 6;
            _y += Absatz(Metazeile(), R, _y, B, Normal, S(10.5), Text2) + 10;
            Auszugsvermerk();
            Stand();

            // An estimate for the header table, one row of S(12) + 9 per field plus margins, so
            // the cover photo leaves room for it.
            var kopfHoehe = _g.Berichtsdaten
                ? _inhalt.Kopf.Count * (S(12) + 9) + 9 + 9
                : 0;
            var bild = _inhalt.Deckblattbild;
            if (bild is not null)
            {
                // The photo caption is measured first, because its height reduces the room left
                // for the image.
                var unterH = Hoehe(DeckblattUnterschrift(bild), B, Normal, S(8.5)) + 6;
                // The room left after header table, caption and 24 points, kept between 120 and
                // the cover height from the page measures.
                var hoehe = Math.Clamp(Platz - kopfHoehe - unterH - 24, 120, _m.DeckblattHoehe);
                var (w, h) = Bildmass(bild, B, hoehe);
                // The photo is centred horizontally when its aspect ratio leaves it narrower than
                // B.
                var x = R + (B - w) / 2;
                _y += 4;
                _c.DrawImage(PdfImage.FromJpeg(bild.Jpeg), x, _y, w, h);
                _c.DrawRectangle(x, _y, w, h, null, Linie, 0.5);
                // The suffix keeps the cover use apart from the same image drawn in a point.
                _bildbytes[bild.Kennung + " (Deckblatt)"] = bild.Jpeg.Length;
                _eintraege.Add(new Satzeintrag(_seiten.Count, "Deckblatt", bild.Kennung, _y, h, x, w));
                _y += h + 6;
                // Die Unterschrift unter dem Titelfoto richtet sich nach den
                // eingestellten Angaben wie die der Punktbilder.
                _y += Absatz(DeckblattUnterschrift(bild), x, _y, w, Normal, S(8.5), Grau)
                    + 14;
            }
            // The header table follows the photo on the cover page.
            if (_g.Berichtsdaten) Kopftabelle();
        }

        /// <summary>Unterschrift des Titelfotos: Kennung nach Einstellung, dazu
        /// der Kurztext oder ersatzweise die Rolle.</summary>
        private string DeckblattUnterschrift(InhaltBild b)
        {
            // Without a short text, the role stands in, if role display is on.
            var teile = new List<string>();
            if (_g.Bildkennung) teile.Add(b.Kennung);
            if (b.Kurztext.Length > 0) teile.Add(b.Kurztext);
            else if (_g.Bildrolle) teile.Add(b.Rolle);
            return string.Join(" · ", teile);
        }

        // ── Absätze ──────────────────────────────────────────────────

        /// <summary>Rechtsbündiger Absatz, Höhe zurück.</summary>
        private double RechtsAbsatz(string text, double x, double y, double breite,
            PdfFont f, double groesse)
            => RechtsAbsatz(text, x, y, breite, f, groesse, Grau);

        /// <summary>
        /// Unlike Absatz, a text that is only white space also returns 0 and is not logged.
        /// </summary>
        private double RechtsAbsatz(string text, double x, double y, double breite,
            PdfFont f, double groesse, PdfColor farbe)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0;
            // Right-aligned with Grow, so the height follows the lines actually drawn.
            var layout = new PdfTextLayout(f, groesse)
            {
                Alignment = PdfTextAlignment.Right,
                Overflow = PdfTextOverflow.Grow,
            };
            _texte.Add(text);
            // Drawn text is logged in _texte like Absatz does.
            return layout.Draw(_c, text, x, y, breite, double.PositiveInfinity, farbe).Height;
        }

        // ── Firmenkopf und Logo ──────────────────────────────────────

        /// <summary>Logo oder Firmenname links, Anschrift und Kontakt rechtsbündig,
        /// darunter eine Linie in der Akzentfarbe.</summary>
        private void Firmenkopf()
        {
            // Logo box and name on the left, address block on the right; the taller side decides
            // where the header ends.
            var firma = _inhalt.Firma;
            var logoH = 0d;
            var logoW = 0d;
            // The logo is loaded only when bytes are present; unreadable data gives null and falls
            // back to the name.
            var logo = firma.Logo is { Length: > 0 } daten ? LogoBild(daten) : null;
            if (logo is not null)
            {
                // Scales to fit a 170×48 box and keeps the aspect ratio. Example: 400×100 gives
                // min(0.425, 0.48), so 170×42.5.
                var massstab = Math.Min(170d / logo.Width, 48d / logo.Height);
                logoW = logo.Width * massstab;
                logoH = logo.Height * massstab;
                _c.DrawImage(logo, R, _y, logoW, logoH);
            }
            else if (firma.Name.Length > 0)
            {
                // Without a logo, the name in bold 14 points fills the left half.
                logoH = Absatz(firma.Name, R, _y, B * 0.5, Fett, 14, Navy);
                logoW = B * 0.5;
            }
            // The right column starts at half width, or 24 points after a wider logo.
            var xr = R + Math.Max(logoW + 24, B * 0.5);
            var br = R + B - xr;
            var yr = _y;
            // With a logo, the name appears in the right column instead; without one, it is
            // already on the left.
            if (logo is not null && firma.Name.Length > 0)
                yr += RechtsAbsatz(firma.Name, xr, yr, br, Fett, 9.5, Navy);
            // Carriage returns are removed and empty lines dropped, so Windows and Unix line ends
            // give the same lines.
            foreach (var zeile in (firma.Anschrift ?? "").Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
                yr += RechtsAbsatz(zeile.Trim(), xr, yr, br, Normal, 8.5, Grau);
            if (firma.Kontakt.Length > 0)
                yr += RechtsAbsatz(firma.Kontakt, xr, yr, br, Normal, 8.5, Grau);
            // The accent rule runs under the taller side, 12 points lower.
            _y = Math.Max(_y + logoH, yr) + 12;
            _c.DrawLine(R, _y, R + B, _y, Akzent, 1.2);
            _y += 14;
        }

        /// <summary>Logo aus den Rohdaten. JPEG geht direkt in die PDF-Maschine,
        /// andere Formate werden über WPF zu RGBA-Pixeln gewandelt. Nicht lesbare
        /// Daten ergeben kein Logo.</summary>
        private static PdfImage? LogoBild(byte[] daten)
        {
            try
            {
                // JPEG data starts with the bytes FF D8.
                if (daten.Length > 3 && daten[0] == 0xFF && daten[1] == 0xD8)
                {
                    // If the engine rejects the JPEG, the WPF path below tries again.
                    try { return PdfImage.FromJpeg(daten); }
                    catch (Exception ex) when (ex is NotSupportedException or FormatException or ArgumentException) { }
                }
                // The WPF decoding runs inside Sta.Run; its exceptions reach the outer catch.
                return Sta.Run(() =>
                {
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    img.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the image does not depend
                    // on the MemoryStream later.
                    img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    img.StreamSource = new MemoryStream(daten, false);
                    img.EndInit();
                    // Bgra32 gives exactly 4 bytes per pixel, which the stride w * 4 and the swap
                    // loop rely on.
                    var konv = new System.Windows.Media.Imaging.FormatConvertedBitmap(
                        img, System.Windows.Media.PixelFormats.Bgra32, null, 0);
                    var w = konv.PixelWidth;
                    var h = konv.PixelHeight;
                    var gesamt = w * h * 4;
                    var puffer = new byte[gesamt];
                    konv.CopyPixels(puffer, w * 4, 0);
                    // BGRA → RGBA
                    for (var i = 0; i < puffer.Length; i += 4)
                        (puffer[i], puffer[i + 2]) = (puffer[i + 2], puffer[i]);
                    // After swapping bytes 0 and 2 of each pixel, the buffer is RGBA with alpha
                    // unchanged.
                    return PdfImage.FromRgba(w, h, puffer);
                });
            }
            catch (Exception ex) when (ex is NotSupportedException or FormatException or ArgumentException or IOException
                or InvalidOperationException or System.Runtime.InteropServices.COMException)
            {
                // The listed decode failures give no logo; Firmenkopf then shows the firm name
                // instead.
                return null;
            }
        }

        // ── Kopfdaten ────────────────────────────────────────────────

        /// <summary>Dokumentart, auf Wunsch mit Vorlagenname, dazu die Berichtsart.</summary>
        private string Artzeile()
        {
            // Customer output, or any other art, adds no suffix.
            var art = _inhalt.Art switch
            {
                AusgabeArt.Intern => " · Interner Bericht",
                AusgabeArt.Auszug => " · Auszug",
                _ => "",
            };
            // Example: document type, then " · " and the template name if that option is on, then
            // " · Auszug".
            return _g.DokumentartText + (_g.Vorlagenname ? " · " + _inhalt.Vorlagenname : "") + art;
        }

        /// <summary>Berichtsnummer, Version und Erstellungsdatum.</summary>
        private string Metazeile()
        {
            // The date is always included; number and version appear only when set.
            List<string> teile = [];
            if (_inhalt.Berichtsnummer.Length > 0) teile.Add("Bericht " + _inhalt.Berichtsnummer);
            if (_inhalt.Version.Length > 0) teile.Add("Version " + _inhalt.Version);
            // Always day.month.year in the German format, whatever the machine culture is.
            teile.Add("erstellt am " + _inhalt.Zeitpunkt.ToString("dd.MM.yyyy",
                System.Globalization.CultureInfo.GetCultureInfo("de-DE")));
            return string.Join(" · ", teile);
        }

        // ── Bausteine ────────────────────────────────────────────────

        private void Briefkopf()
        {
            // A smaller version of the cover header on the first content page, without the photo.
            Firmenkopf();
            Einzeilig(Artzeile(), R, _y, B, Normal, S(9), _inhalt.Art == AusgabeArt.Intern ? Violett : Grau);
            _y += S(9) * 1.55;
            _y += Absatz(_inhalt.Titel, R, _y, B, Fett, S(17), Navy) + 3;
            _y += Absatz(Metazeile(), R, _y, B, Normal, S(9.5), Text2) + 8;
            Auszugsvermerk();
            Stand();
        }

        /// <summary>Vermerk, aus welchem Bericht und welchen Punkten ein Auszug stammt.</summary>
        private void Auszugsvermerk()
        {
            var aus = _inhalt.AuszugAus;
            // Only excerpts with at least one source point get the notice.
            if (aus is not { Count: > 0 }) return;
            // The report number identifies the source, or the title when there is no number.
            var vom = _inhalt.Berichtsnummer.Length > 0 ? _inhalt.Berichtsnummer : _inhalt.Titel;
            var wort = aus.Count == 1 ? "Punkt" : "Punkte";
            var text = $"Auszug aus Bericht {vom}: {wort} {string.Join(", ", aus)}. Die Punkt- und Bildkennungen entsprechen dem Hauptbericht.";
            // The notice moves the cursor by its height plus 6 points.
            _y += Absatz(text, R, _y, B, Normal, S(9), Text2) + 6;
        }

        /// <summary>Der Berichtsstand: vollständig nach Vorlage oder die Zahl der Lücken.
        /// Ein vollständiger Bericht ohne Vorlagenvermerk zeigt nichts.</summary>
        private void Stand()
        {
            // Even when nothing is shown, 6 points of spacing are added.
            if (_inhalt.Vollstaendig && !_g.Vorlagenvermerk) { _y += 6; return; }
            var (farbe, text) = _inhalt.Vollstaendig
                ? (Gut, $"Vollständig nach Vorlage „{_inhalt.Vorlagenname}“ (Vorlagenstand {_inhalt.Vorlagenstand})")
                : (Warn, $"Unvollständig: {_inhalt.Luecken.Count} {(_inhalt.Luecken.Count == 1 ? "Lücke" : "Lücken")} nach Vorlage „{_inhalt.Vorlagenname}“. Die Liste steht am Ende des Berichts.");
            // A coloured square before the text: green for complete, the warning colour for gaps.
            _c.DrawRectangle(R, _y + 3.2 * _s, 6, 6, farbe);
            _y += Absatz(text, R + 12, _y, B - 12, _inhalt.Vollstaendig ? Normal : Fett, S(9.5),
                _inhalt.Vollstaendig ? Text2 : Warn) + 12;
        }
    }
}
