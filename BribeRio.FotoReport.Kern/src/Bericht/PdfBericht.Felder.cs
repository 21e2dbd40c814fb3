// Satz des Berichts: Kopfdaten, Feldtabellen und Übersicht der Punkte.

using BribeRio.Pdf.Engine;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

public static partial class PdfBericht
{
    private sealed partial class Satz
    {
        // ── Kopfdaten und Felder ────────────────────────────────────

        /// <summary>Die Berichtsdaten als Feldtabelle.</summary>
        private void Kopftabelle()
        {
            // Without header fields, nothing is drawn and no spacing is added.
            if (_inhalt.Kopf.Count == 0) return;
            Tabelle(_inhalt.Kopf, "Bericht");
            _y += 10;
        }

        /// <summary>Felder als Tabelle. Zwei kurze Felder teilen sich eine Zeile;
        /// ein Wert, der höher als der nutzbare Rahmen ist, läuft über die Seiten.</summary>
        private void Tabelle(IReadOnlyList<InhaltFeld> felder, string kennung,
            PdfColor? wertFarbe = null)
        {
            // Half the content width, less half the gap; two paired fields fill one line.
            var halb = (B - Spalt) / 2;
            var paarLabel = LabelBreite;
            // Passt Wert und Bezeichnung einzeilig in die halbe Breite?
            bool Kurz(InhaltFeld f)
                => !f.Wert.Contains('\n')
                   && new PdfTextLayout(Normal, S(10)).MeasureWidth(f.Wert) <= halb - paarLabel - 6
                   && new PdfTextLayout(Normal, S(9)).MeasureWidth(f.Bezeichnung) <= paarLabel - 8;

            // Secures room for the top rule and at least a little of the first row.
            Sicher(18);
            _c.DrawLine(R, _y, R + B, _y, LinieZart, 0.5);
            for (var i = 0; i < felder.Count; i++)
            {
                var f = felder[i];
                // Pairs only when this field and the next are both short. Example: A short, B
                // long, C short, D short gives A alone, B alone, then C and D together.
                if (Kurz(f) && i + 1 < felder.Count && Kurz(felder[i + 1]))
                {
                    var g = felder[i + 1];
                    // A pair is always one line, so its height is fixed at S(12) + 8.
                    var h = S(12) + 8;
                    Sicher(h);
                    Absatz(f.Bezeichnung, R, _y + 4.5, paarLabel - 8, Normal, S(9), Grau);
                    Absatz(f.Wert, R + paarLabel, _y + 4, halb - paarLabel, Normal, S(10), wertFarbe ?? Tinte);
                    var x2 = R + halb + Spalt;
                    Absatz(g.Bezeichnung, x2, _y + 4.5, paarLabel - 8, Normal, S(9), Grau);
                    Absatz(g.Wert, x2 + paarLabel, _y + 4, halb - paarLabel, Normal, S(10), wertFarbe ?? Tinte);
                    // Field entries carry position 0 and width 0; only page, y and height are
                    // logged.
                    _eintraege.Add(new Satzeintrag(_seiten.Count, "Feld", kennung + "/" + f.Bezeichnung, _y, h, 0, 0));
                    _eintraege.Add(new Satzeintrag(_seiten.Count, "Feld", kennung + "/" + g.Bezeichnung, _y, h, 0, 0));
                    _y += h;
                    // The partner is done, so the loop skips it.
                    i++;
                }
                else
                {
                    var x = R + LabelBreite;
                    var bw = B - LabelBreite;
                    var labelHoch = Hoehe(f.Bezeichnung, LabelBreite - 10, Normal, S(9));
                    var wertHoch = Hoehe(f.Wert, bw, Normal, S(10));
                    // The row is as tall as the taller of label and value, plus 8 points padding.
                    var h = Math.Max(labelHoch, wertHoch) + 8;
                    // A value that cannot fit even on an empty follow page is flowed over pages.
                    // That field gets no Feld entry.
                    if (h > Nutzhoehe)
                    {
                        // Zu lang für eine Seite: der Wert läuft als Fließtext weiter.
                        Sicher(labelHoch + 30);
                        Absatz(f.Bezeichnung, R, _y + 4.5, LabelBreite - 10, Normal, S(9), Grau);
                        _y += 4;
                        // The label is passed as the continuation text, so a follow page shows
                        // which field goes on.
                        Fliesstext(f.Wert, x, bw, Normal, S(10), wertFarbe ?? Tinte, f.Bezeichnung);
                        _y += 4;
                    }
                    else
                    {
                        Sicher(h);
                        Absatz(f.Bezeichnung, R, _y + 4.5, LabelBreite - 10, Normal, S(9), Grau);
                        Absatz(f.Wert, x, _y + 4, bw, Normal, S(10), wertFarbe ?? Tinte);
                        _eintraege.Add(new Satzeintrag(_seiten.Count, "Feld", kennung + "/" + f.Bezeichnung, _y, h, 0, 0));
                        _y += h;
                    }
                }
                // A thin rule under every row, paired or single.
                _c.DrawLine(R, _y, R + B, _y, LinieZart, 0.5);
            }
        }

        // ── Übersicht ────────────────────────────────────────────────

        /// <summary>Tabelle aller Punkte mit Bezeichnung, Bilderzahl und Stand.</summary>
        private void Uebersicht()
        {
            // Keeps the heading and the column labels together with at least the first rows.
            Sicher(60);
            _y += Abschnittstitel("Übersicht der Punkte");
            var xNr = R;
            // Column positions scale with the font setting. Count and status are placed from the
            // right edge, so the title column takes the remaining width.
            var xTitel = R + 46 * _s;
            var xBilder = R + B - 150 * _s;
            var xStand = R + B - 100 * _s;
            Einzeilig("Punkt", xNr, _y, 44 * _s, Normal, S(8), Grau);
            Einzeilig("Bezeichnung", xTitel, _y, xBilder - xTitel - 8, Normal, S(8), Grau);
            Einzeilig("Bilder", xBilder, _y, 44 * _s, Normal, S(8), Grau);
            Einzeilig("Stand", xStand, _y, 100 * _s, Normal, S(8), Grau);
            _y += S(13);
            _c.DrawLine(R, _y, R + B, _y, Linie, 0.5);
            foreach (var p in _inhalt.Punkte)
            {
                // Without a title, the value of the first field stands in; with neither, the cell
                // is empty.
                var titel = p.Titel.Length > 0 ? p.Titel : p.Felder.FirstOrDefault()?.Wert ?? "";
                // At least one line high, plus 7 points padding.
                var h = Math.Max(Hoehe(titel, xBilder - xTitel - 8, Normal, S(9.5)), S(12)) + 7;
                Sicher(h);
                Einzeilig(p.Kennung, xNr, _y + 3.5, 44 * _s, Fett, S(9.5), Akzent);
                Absatz(titel, xTitel, _y + 3.5, xBilder - xTitel - 8, Normal, S(9.5), Tinte);
                Einzeilig(p.Bilder.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    xBilder, _y + 3.5, 44 * _s, Normal, S(9.5), Tinte);
                // A point is complete when its own gap list is empty.
                var vollstaendig = p.Luecken.Count == 0;
                _c.DrawRectangle(xStand, _y + 6.5 * _s, 5, 5, vollstaendig ? Gut : Warn);
                var stand = vollstaendig
                    ? "vollständig"
                    : $"{p.Luecken.Count} {(p.Luecken.Count == 1 ? "Lücke" : "Lücken")}";
                Einzeilig(stand, xStand + 10, _y + 3.5, 90 * _s, Normal, S(9.5), vollstaendig ? Text2 : Warn);
                _y += h;
                _c.DrawLine(R, _y, R + B, _y, LinieZart, 0.5);
            }
            _y += 16;
        }

        /// <summary>Abschnittstitel mit Linie darunter, Höhe samt Abstand zurück.</summary>
        private double Abschnittstitel(string titel)
        {
            // The return value is title height plus the 3-point gap to the rule and spacing after
            // it. The caller adds it to _y.
            var h = Absatz(titel, R, _y, B, Fett, S(12), Navy);
            _c.DrawLine(R, _y + h + 3, R + B, _y + h + 3, Linie, 0.5);
            return h + 9;
        }
    }
}
