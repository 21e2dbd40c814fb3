// Punkt, Bildreihen und Bildunterschriften, dazu offene Punkte und Unterschriften.

using BribeRio.Pdf.Engine;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

public static partial class PdfBericht
{
    private sealed partial class Satz
    {
        // ── Punkt ──────────────────────────────────────────────────

        private sealed record Zelle(InhaltBild? Bild, InhaltFehlend? Fehlt, bool Leer = false);

        /// <summary>
        /// A row of cells that all share one Zellgroesse; _m turns that size into the cell width
        /// and the largest image height. Rollentitel puts a role heading of height S(16) above the
        /// cells. Seitenspalte sends the row to ReiheMitSeitenspalte instead of the plain grid.
        /// </summary>
        private sealed record Bildreihe(List<Zelle> Zellen, Zellgroesse Groesse,
            bool Rollentitel, bool Seitenspalte = false);

        /// <summary>Ein Punkt: Nummer und Titel, seine Felder, eine interne Notiz
        /// und die Bildreihen.</summary>
        private void Punkt(InhaltPunkt p)
        {
            // An empty title still prints a placeholder, so the number column never stands alone
            // on the line.
            var titel = p.Titel.Length > 0 ? p.Titel : "Ohne Bezeichnung";
            // Measured at width B - 110, the same width Absatz uses below, so the planned height
            // matches the drawn one.
            var titelH = Hoehe(titel, B - 110, Fett, S(13));
            // Only the first field counts here, as the least content that has to fit under the
            // heading on the same page.
            var feldH = p.Felder.Count > 0 ? Hoehe(p.Felder[0].Wert, B - LabelBreite, Normal, S(10)) + 8 : 0;
            // An estimate for the first image row: the half-cell height capped at 150, plus 40 for
            // its caption.
            var bildH = p.Bilder.Count > 0 ? Math.Min(_m.Hoehe(Zellgroesse.Halb), 150d) + 40 : 0;
            // Der Kopf bleibt nicht allein am Seitenende stehen.
            Sicher(titelH + 16 + Math.Max(feldH, Math.Min(bildH, Nutzhoehe / 2)));
            // Number, title and Kennung all start from this _y, so they share one top line.
            _y += 6;
            // Two digits in the invariant culture: 3 becomes "03", while 123 stays "123".
            Einzeilig(p.Nummer.ToString("00", System.Globalization.CultureInfo.InvariantCulture), R, _y, 34 * _s,
                Fett, S(13), Akzent);
            Absatz(titel, R + 34 * _s, _y, B - 110, Fett, S(13), Navy);
            // The "nicht freigegeben" suffix goes into the drawn text, and the colour below
            // changes to match.
            var kennung = p.Kennung + (p.NichtFreigegeben ? " · nicht freigegeben" : "");
            Einzeilig(kennung, R + B - 160, _y + 2.5, 160, Normal, S(8.5),
                p.NichtFreigegeben ? Violett : Grau, rechts: true);
            // _seiten.Count is the 1-based number of the current page, because NeueSeite appends
            // the canvas before anything is drawn on it.
            _eintraege.Add(new Satzeintrag(_seiten.Count, "Punkt", p.Kennung, _y, titelH, R, B, p.Kennung));
            // Number and Kennung are single lines, so only the measured title height moves the
            // cursor.
            _y += titelH + 4;
            _c.DrawLine(R, _y, R + B, _y, Akzent, 0.8);
            _y += 2;
            // Fields and the internal note are both drawn as Tabelle rows tagged with the point's
            // Kennung; the note uses violet values.
            if (p.Felder.Count > 0) Tabelle(p.Felder, p.Kennung);
            if (p.InterneNotiz is { Length: > 0 } notiz)
                Tabelle([new InhaltFeld("Interne Notiz", notiz)], p.Kennung, Violett);
            _y += 10;
            // Zellen does the grouping, and Reihe handles page breaks, drawing and layout entries
            // for each row.
            foreach (var reihe in Zellen(p))
                Reihe(reihe, p.Kennung);
            _y += 14;
        }

        /// <summary>Die Bilder und Lücken des Punkts, zu Reihen gefasst.</summary>
        private List<Bildreihe> Zellen(InhaltPunkt p)
        {
            // Working copies, because the Paar branch removes the roles it has already placed
            // before the general grouping runs.
            var alle = p.Bilder.ToList();
            var fehlend = p.Fehlend.ToList();
            var reihen = new List<Bildreihe>();

            // Bilder und Lücken einer Rolle.
            List<Zelle> ZellenRolle(string rolle)
                => alle.Where(b => b.Rolle == rolle).Select(b => new Zelle(b, null))
                       .Concat(fehlend.Where(f => f.Rolle == rolle).Select(f => new Zelle(null, f)))
                       .ToList();

            // In the Paar layout, the first two roles of the point face each other row by row.
            if (_inhalt.Layout == Layout.Paar)
            {
                // Erste Rolle links, zweite rechts; die Reihenfolge gilt über alle Punkte.
                var reihenfolge = RollenReihenfolge();
                // Each distinct role, sorted by where it first appears across the whole report.
                // OrderBy is stable, so roles with the same rank keep their order in this point.
                var rollen = alle.Select(b => b.Rolle).Concat(fehlend.Select(f => f.Rolle))
                    .Distinct()
                    .OrderBy(r => { var i = reihenfolge.IndexOf(r); return i < 0 ? 99 : i; })
                    .ToList();
                // With fewer than two roles, everything falls through to the grouping by size
                // below.
                if (rollen.Count >= 2)
                {
                    var links = rollen[0];
                    var rechts = rollen[1];
                    var l = ZellenRolle(links);
                    var r = ZellenRolle(rechts);
                    // The shorter side is padded with Leer cells. Example: three left cells and
                    // one right cell give three rows, and rows two and three have an empty right
                    // cell that draws nothing.
                    for (var i = 0; i < Math.Max(l.Count, r.Count); i++)
                        reihen.Add(new Bildreihe(
                            [i < l.Count ? l[i] : new Zelle(null, new InhaltFehlend(links, ""), true),
                             i < r.Count ? r[i] : new Zelle(null, new InhaltFehlend(rechts, ""), true)],
                            Zellgroesse.Halb, true));
                    // The two paired roles are used up; any third or later role goes through the
                    // grouping by size below.
                    alle.RemoveAll(b => b.Rolle == links || b.Rolle == rechts);
                    fehlend.RemoveAll(f => f.Rolle == links || f.Rolle == rechts);
                }
            }
            // Each entry holds the cell, its size and whether that size is fixed. Gaps take
            // LueckenGroesse and are never fixed.
            var teile = alle.Select(b => (new Zelle(b, null), b.Groesse, b.GroesseFest))
                .Concat(fehlend.Select(f => (new Zelle(null, f), LueckenGroesse, false)))
                .ToList();
            // Das erste große Bild bekommt bis zu zwei weitere in einer Seitenspalte.
            if (_inhalt.Layout is Layout.Kurz or Layout.Punkt or Layout.Plan
                && _g.BilderJeReihe == 0
                && teile.Count >= 2 && teile[0].Item2 == Zellgroesse.Ganz && !teile[0].Item3)
            {
                // Counts up to two followers and stops at the first fixed one. Example: sizes
                // Ganz, Halb, Halb, Halb with none fixed give rest = 2, so the first three share
                // the side-column row. The followers' own sizes are ignored.
                var rest = 0;
                while (rest < 2 && 1 + rest < teile.Count && !teile[1 + rest].Item3) rest++;
                // When the second entry is fixed, rest stays 0 and the large image goes through
                // the normal grouping.
                if (rest > 0)
                {
                    // The row is marked Seitenspalte, so Reihe hands it to ReiheMitSeitenspalte.
                    reihen.Add(new Bildreihe(teile.Take(1 + rest).Select(x => x.Item1).ToList(),
                        Zellgroesse.Ganz, false, true));
                    // These entries are placed now, so they leave the list before the grouping
                    // below.
                    teile.RemoveRange(0, 1 + rest);
                }
            }

            // Eine Reihe nimmt nur Zellen gleicher Größe.
            var offen = new List<Zelle>();
            // The start value does not matter, because offen is empty until the first cell sets
            // the size.
            var offenGroesse = Zellgroesse.Halb;
            foreach (var (zelle, groesse, fest) in teile)
            {
                // A size change closes the open row even if it is not full. Example: Halb, Halb,
                // Halb, Ganz gives [H,H], then [H], then [Ganz].
                if (offen.Count > 0 && groesse != offenGroesse) Flush();
                offenGroesse = groesse;
                offen.Add(zelle);
                // A row closes as soon as it holds ProReihe cells of its size.
                if (offen.Count == ProReihe(groesse)) Flush();
            }
            // Adds the last, partly filled row.
            Flush();
            return reihen;

            // Flush stores a copy made with ToList, because offen is cleared and reused for the
            // next row.
            void Flush()
            {
                if (offen.Count > 0) reihen.Add(new Bildreihe(offen.ToList(), offenGroesse, false));
                offen.Clear();
            }
        }

        /// <summary>Alle Rollen des Berichts in der Reihenfolge ihres ersten Auftretens.</summary>
        private List<string> RollenReihenfolge()
        {
            // Images come before gaps within each point. Contains keeps only the first place of
            // each role, so the position shared by all points comes from the earliest one.
            var reihenfolge = new List<string>();
            foreach (var p in _inhalt.Punkte)
            {
                foreach (var rolle in p.Bilder.Select(b => b.Rolle).Concat(p.Fehlend.Select(f => f.Rolle)))
                {
                    if (!reihenfolge.Contains(rolle)) reihenfolge.Add(rolle);
                }
            }
            return reihenfolge;
        }

        /// <summary>Bilder je Reihe für eine Zellgröße.</summary>
        private static int ProReihe(Zellgroesse g) => g switch
        {
            Zellgroesse.Ganz => 1,
            Zellgroesse.Halb => 2,
            Zellgroesse.Drittel => 3,
            _ => 4,
        };

        /// <summary>Größe einer Lücke nach dem eingestellten Bildmaß und dem Layout.</summary>
        private Zellgroesse LueckenGroesse => _g.BilderJeReihe switch
        {
            3 => Zellgroesse.Drittel,
            4 => Zellgroesse.Viertel,
            1 or 2 => Zellgroesse.Halb,
            _ => _inhalt.Layout is Layout.Kurz or Layout.Galerie ? Zellgroesse.Halb : Zellgroesse.Ganz,
        };

        /// <summary>Eine Reihe mit einer Seitenspalte rechts: das Hauptbild links,
        /// die übrigen Zellen untereinander in der Spalte.</summary>
        private void ReiheMitSeitenspalte(Bildreihe reihe, string punkt)
        {
            // The side column is as wide as a third-size cell; the main image takes the rest of
            // the width minus the gap.
            var sb = _m.Breite(Zellgroesse.Drittel);
            var hb = B - sb - Spalt;
            var hMax = _m.Hoehe(Zellgroesse.Ganz);
            var haupt = reihe.Zellen[0];
            var spalte = reihe.Zellen.Skip(1).ToList();
            // Without an image, the main cell reserves 74 points, as a gap box does.
            var bildH = haupt.Bild is { } rb ? Bildmass(rb, hb, hMax).hoehe : 74;
            // The main cell's height is its image plus 6 plus the measured caption.
            var hauptH = bildH + 6 + Unterschrift(haupt, 0, 0, hb, messen: true);
            // The column images share the main image height, less 10 per gap and 28 for each
            // caption, within 60 and the third-size height. Example: bildH 300 and two cells give
            // (300 - 10) / 2 - 28 = 117.
            var sMax = Math.Max(60, Math.Min(_m.Hoehe(Zellgroesse.Drittel),
                (bildH - 10 * (spalte.Count - 1)) / Math.Max(1, spalte.Count) - 28));
            // The same Bildmass and Unterschrift calls ZelleSetzen uses below, so the planned
            // height matches the drawn one.
            var spaltenH = spalte.Select(z =>
            (
                bild: z.Bild is { } b ? Bildmass(b, sb, sMax).hoehe : Math.Min(74, sMax),
                text: Unterschrift(z, 0, 0, sb, messen: true)
            )).ToList();
            // Column cells plus 10 points between each pair.
            var spaltenH2 = spaltenH.Sum(m => m.bild + 6 + m.text) + 10 * Math.Max(0, spaltenH.Count - 1);
            var hoehe = Math.Max(hauptH, spaltenH2);
            // If even an empty follow page cannot hold the block, it is split. The column cells
            // then sit side by side as a third-size row.
            if (hoehe > Nutzhoehe)
            {
                // Zu hoch für eine Seite: Hauptbild und Spalte als eigene Reihen.
                Reihe(new Bildreihe([haupt], Zellgroesse.Ganz, false), punkt);
                Reihe(new Bildreihe(spalte, Zellgroesse.Drittel, false), punkt);
                return;
            }
            // 8 points spare beyond the block, as Reihe also reserves.
            Sicher(hoehe + 8);
            var y = _y;
            // The main cell and each column cell get their own layout entry, with the column
            // cell's own height.
            ZelleSetzen(haupt, R, y, hb, hMax, bildH, punkt, y, hoehe);
            var yr = y;
            var xr = R + hb + Spalt;
            for (var i = 0; i < spalte.Count; i++)
            {
                // The caption starts under this cell's own image height, not under the column's
                // largest.
                ZelleSetzen(spalte[i], xr, yr, sb, sMax, spaltenH[i].bild, punkt, yr,
                    spaltenH[i].bild + 6 + spaltenH[i].text);
                // Each column cell moves the column cursor by its image, caption and 10 points
                // spacing.
                yr += spaltenH[i].bild + 6 + spaltenH[i].text + 10;
            }
            // One extra entry covers the whole block, main cell and column together.
            _eintraege.Add(new Satzeintrag(_seiten.Count, "Reihe", punkt, y, hoehe, R, B, punkt));
            // The block ends at the taller of the two sides, plus 14 points spacing.
            _y = y + hoehe + 14;
        }

        /// <summary>Eine Zelle an ihrem Platz: Bild oder Lücke, Unterschrift darunter.</summary>
        private void ZelleSetzen(Zelle z, double x, double yb, double breite, double maxH,
            double bildH, string punkt, double y0, double h)
        {
            // Scales the image again with Bildmass. The caption sits at the bildH the caller
            // planned, so it matches the measured height.
            if (z.Bild is { } b)
            {
                var (w, hh) = Bildmass(b, breite, maxH);
                _c.DrawImage(PdfImage.FromJpeg(b.Jpeg), x, yb, w, hh);
                _c.DrawRectangle(x, yb, w, hh, null, Linie, 0.5);
                // Keyed by the image Kennung; drawing the same image twice keeps a single entry.
                _bildbytes[b.Kennung] = b.Jpeg.Length;
                Unterschrift(z, x, yb + bildH + 6, breite, messen: false);
                _eintraege.Add(new Satzeintrag(_seiten.Count, "Bild", b.Kennung, y0, h, x, breite, punkt));
            }
            else if (z.Fehlt is { } f && !z.Leer)
            {
                // The gap box is 74 points high, or maxH if the cell is lower.
                var lh = Math.Min(74, maxH);
                _c.DrawRectangle(x, yb, breite, lh, LueckeGrund, Linie, 0.5);
                // Both text lines are placed relative to the middle of the box: 15 points above it
                // and 1 point above it.
                Einzeilig("Keine Aufnahme", x + 10, yb + lh / 2 - 15, breite - 20,
                    Fett, S(9.5), Warn);
                Einzeilig(f.Rolle, x + 10, yb + lh / 2 - 1, breite - 20,
                    Normal, S(9), Text2);
                Unterschrift(z, x, yb + bildH + 6, breite, messen: false);
                // A gap has no Kennung of its own, so its entry is named point/role.
                _eintraege.Add(new Satzeintrag(_seiten.Count, "Luecke", punkt + "/" + f.Rolle, y0, h, x, breite, punkt));
            }
        }

        /// <summary>Eine Reihe: Rollentitel zuerst, die Höhe ist die größte der Zellen.</summary>
        private void Reihe(Bildreihe reihe, string punkt)
        {
            // Side-column rows have their own layout and return here.
            if (reihe.Seitenspalte)
            {
                ReiheMitSeitenspalte(reihe, punkt);
                return;
            }
            // Every cell in the row gets the same width and the same height limit from the row
            // size.
            var zb = _m.Breite(reihe.Groesse);
            var maxH = _m.Hoehe(reihe.Groesse);
            // Eine Lücken-Zelle bekommt ein Leerfeld mit ihren zwei Textzeilen.
            const double minFeld = 74d;
            // Example: maxH 100 gives a 60-point gap box; any maxH of about 123 or more keeps 74.
            var luecke = Math.Min(minFeld, maxH * 0.6);
            // Space for the role heading, used only by Paar rows.
            var kopf = reihe.Rollentitel ? S(16) : 0;
            var zellen = reihe.Zellen;
            // Leer cells count as 0, so they never make the row taller.
            var bildH = zellen.Select(z => z.Bild is { } b ? Bildmass(b, zb, maxH).hoehe
                : z.Leer ? 0 : luecke).ToList();
            // Captions are measured only, not drawn; the largest decides where the next row
            // starts.
            var unt = zellen.Select(z => Unterschrift(z, 0, 0, zb, messen: true)).ToList();
            // Every image starts under the heading, and every caption under the tallest image.
            var hoehe = kopf + bildH.Max() + 6 + unt.Max();

            // Passt die Reihe nicht in den nutzbaren Rahmen, rücken die
            // Langtexte unter die Reihe.
            var langtexte = new List<InhaltBild>();
            // If even an empty page cannot hold the row, the long texts leave the captions.
            if (hoehe > Nutzhoehe)
            {
                // Long texts are collected only when Bildbeschreibung is on; otherwise
                // Unterschrift never shows them.
                if (_g.Bildbeschreibung)
                {
                    foreach (var z in zellen)
                        if (z.Bild is { } li && li.Langtext is { Length: > 0 })
                            langtexte.Add(li);
                }
                // Measured again without long texts. The row can still be taller than Nutzhoehe,
                // in which case Sicher places it on a fresh page anyway.
                unt = zellen.Select(z => Unterschrift(z, 0, 0, zb, messen: true, ohneLangtext: true)).ToList();
                hoehe = kopf + bildH.Max() + 6 + unt.Max();
            }
            // Any needed page break happens before y0 is taken, so the whole row lands on one
            // page.
            Sicher(hoehe + 8);
            var y0 = _y;
            for (var i = 0; i < zellen.Count; i++)
            {
                // Cells go left to right, one cell width plus the gap apart.
                var x = R + i * (zb + Spalt);
                var z = zellen[i];
                if (reihe.Rollentitel)
                    Einzeilig(z.Bild?.Rolle ?? z.Fehlt?.Rolle ?? "", x, y0, zb,
                        Fett, S(9.5), Navy);
                // Images and gap boxes start under the role heading, if there is one.
                var yb = y0 + kopf;
                if (z.Bild is { } b)
                {
                    var (w, hh) = Bildmass(b, zb, maxH);
                    _c.DrawImage(PdfImage.FromJpeg(b.Jpeg), x, yb, w, hh);
                    _c.DrawRectangle(x, yb, w, hh, null, Linie, 0.5);
                    _bildbytes[b.Kennung] = b.Jpeg.Length;
                    // The caption starts under the tallest image of the row, so all captions line
                    // up. Only long texts that moved below the row are left out here.
                    Unterschrift(z, x, yb + bildH.Max() + 6, zb, messen: false, ohneLangtext: langtexte.Contains(b));
                    _eintraege.Add(new Satzeintrag(_seiten.Count, "Bild", b.Kennung, y0, hoehe, x, zb, punkt));
                }
                else if (z.Fehlt is { } f && !z.Leer)
                {
                    _c.DrawRectangle(x, yb, zb, luecke, LueckeGrund, Linie, 0.5);
                    Einzeilig("Keine Aufnahme", x + 10, yb + luecke / 2 - 15, zb - 20,
                        Fett, S(9.5), Warn);
                    Einzeilig(f.Rolle, x + 10, yb + luecke / 2 - 1, zb - 20,
                        Normal, S(9), Text2);
                    // A gap's caption holds its reason and shares the row's caption line.
                    Unterschrift(z, x, yb + bildH.Max() + 6, zb, messen: false);
                    _eintraege.Add(new Satzeintrag(_seiten.Count, "Luecke", punkt + "/" + f.Rolle, y0, hoehe, x, zb, punkt));
                }
                // Die leere Zelle zeichnet nichts, der Platz bleibt leer.
            }
            // A single cell already has its own Bild or Luecke entry, so only rows with several
            // cells get a Reihe entry.
            if (zellen.Count > 1)
                _eintraege.Add(new Satzeintrag(_seiten.Count, "Reihe", punkt, y0, hoehe, R, B, punkt));
            // The row ends at its full height plus 14 points spacing.
            _y = y0 + hoehe + 14;
            // Moved long texts follow at full width and may run over pages. The image Kennung is
            // the continuation label.
            foreach (var li in langtexte)
                Fliesstext(li.Kennung + ": " + li.Langtext, R, B, Normal, S(9), Text2, li.Kennung);
            // Extra space only when long texts were set.
            if (langtexte.Count > 0) _y += 8;
        }

        /// <summary>
        /// Fits the width first, then limits the height. Example: 4000×3000, width 400, maxH 200
        /// gives h 300, which is too tall, so h = 200 and w ≈ 266.7. A zero pixel height counts as
        /// 1.
        /// </summary>
        private static (double breite, double hoehe) Bildmass(InhaltBild b, double breite, double maxH)
        {
            var erg = (double)b.Breite / Math.Max(1, b.Hoehe);
            var w = breite;
            var h = w / erg;
            if (h > maxH) { h = maxH; w = h * erg; }
            return (w, h);
        }

        /// <summary>Unter dem Bild: Kennzeile, Freigabehinweis, Kurztext, Langtext,
        /// interne Notiz und Nachweis; bei einer Lücke ihr Grund. Misst oder zeichnet
        /// und gibt die Höhe zurück.</summary>
        private double Unterschrift(Zelle z, double x, double y, double breite, bool messen,
            bool ohneLangtext = false)
        {
            // h collects each line's height and its spacing. In measuring mode it is also the
            // offset where the next line would be drawn, so measuring and drawing give the same
            // total.
            var h = 0.0;
            void Zl(string text, PdfFont f, double groesse, PdfColor? farbe = null, double abstand = 1.5)
            {
                // Blank lines add neither height nor spacing, so turning off all options adds
                // nothing.
                if (string.IsNullOrWhiteSpace(text)) return;
                // Measure or draw, both at the current offset y + h, with abstand added after each
                // line.
                h += (messen ? Hoehe(text, breite, f, groesse)
                    : Absatz(text, x, y + h, breite, f, groesse, farbe ?? Tinte)) + abstand;
            }
            if (z.Bild is { } b)
            {
                var zeilen = new List<string>();
                if (_g.Bildkennung) zeilen.Add(b.Kennung);
                if (_g.Bildrolle) zeilen.Add(b.Rolle);
                if (_g.Aufnahmezeit) zeilen.Add(b.Zeit);
                // Full origin with the image Kennung, short origin without it. A null origin is
                // left out.
                var herkunft = _g.Bildkennung ? b.Herkunft : b.HerkunftKurz;
                if (herkunft is not null) zeilen.Add(herkunft);
                // Kennung, role, time and origin go on one grey line; an empty join is skipped by
                // Zl.
                Zl(string.Join(" · ", zeilen), Normal, S(8), Grau);
                if (b.NichtFreigegeben)
                    Zl("Nicht für externe Ausgaben freigegeben", Normal, S(8), Violett);
                Zl(b.Kurztext, Fett, S(9.5), Tinte);
                if (_g.Bildbeschreibung)
                {
                    // With ohneLangtext, the long text becomes a short note that it stands under
                    // the images.
                    if (!ohneLangtext) Zl(b.Langtext, Normal, S(9), Text2);
                    else if (b.Langtext.Length > 0)
                        Zl("Beschreibung unter den Bildern", Normal, S(8), Grau);
                }
                if (b.InterneNotiz is { Length: > 0 })
                    Zl("Intern: " + b.InterneNotiz, Normal, S(8.5), Violett);
                if (b.Nachweis is { } n)
                {
                    // The proof line shows file, import and camera times, optional camera and
                    // location notice, the first 16 characters of the SHA-256 with an ellipsis,
                    // and whether the original is unchanged.
                    var nz = $"Datei {n.Dateiname} · Import {n.Importzeit} · Kamerazeit {n.Kamerazeit}"
                        + (n.Kamera.Length > 0 ? " · " + n.Kamera : "")
                        + (n.HatteOrtsdaten ? " · Original enthält Ortsdaten (nicht in Ausgaben)" : "")
                        + " · SHA-256 " + n.Sha256[..16] + "…"
                        + (n.OriginalUnveraendert ? " · Original unverändert" : " · Original fehlt oder verändert");
                    // Fixed at 7 points, not scaled by the font setting.
                    Zl(nz, Normal, 7, Grau);
                }
            }
            else if (z.Fehlt is { } f && !z.Leer)
            {
                // A gap with no reason gets a warning line in Warn colour.
                Zl(f.Grund.Length > 0 ? "Grund: " + f.Grund : "Kein Grund angegeben", Normal, S(9),
                    f.Grund.Length > 0 ? Text2 : Warn);
            }
            // The same total is returned in both modes.
            return h;
        }

        // ── Offene Punkte, Unterschriften ───────────────────────────

        private void OffenePunkte()
        {
            // Keeps the heading and the intro together with at least the start of the list.
            Sicher(80);
            _y += 6;
            _y += Abschnittstitel("Offene Punkte der Dokumentation");
            _y += Absatz("Der Bericht wurde ausdrücklich als unvollständig ausgegeben. Diese Angaben oder Aufnahmen fehlen nach der Vorlage:",
                R, _y, B, Normal, S(9.5), Text2) + 6;
            foreach (var l in _inhalt.Luecken)
            {
                // Each item is measured and secured on its own, so the list breaks between items,
                // never inside one.
                var h = Hoehe(l, B - 14, Normal, S(9.5)) + 4;
                Sicher(h);
                // A small warning-coloured square marks each item, lowered by 4.5 scaled points to
                // sit on the first line.
                _c.DrawRectangle(R + 1, _y + 4.5 * _s, 4, 4, Warn);
                Absatz(l, R + 14, _y, B - 14, Normal, S(9.5), Tinte);
                _y += h;
            }
            _y += 10;
        }

        private void Unterschriften()
        {
            // Measured at B / 2 - 20, the same width as spaltenbreite below, so the box height
            // fits the drawn text.
            var la = Hoehe(_g.UnterschriftLinksText, B / 2 - 20, Normal, S(8.5));
            var ra = Hoehe(_g.UnterschriftRechtsText, B / 2 - 20, Normal, S(8.5));
            // 40 points of space to sign above the line, 8 points more, then the taller caption.
            var boxH = 48 + Math.Max(la, ra);
            Sicher(boxH + 20);
            _y += 16;
            var y = _y;
            var spaltenbreite = (B - 40) / 2;
            // Both signature lines sit 40 points below the top of the box; the columns are 40
            // points apart.
            var linieY = y + 40;
            _c.DrawLine(R, linieY, R + spaltenbreite, linieY, Tinte, 0.6);
            _c.DrawLine(R + spaltenbreite + 40, linieY, R + B, linieY, Tinte, 0.6);
            Absatz(_g.UnterschriftLinksText, R, linieY + 4, spaltenbreite, Normal, S(8.5), Grau);
            Absatz(_g.UnterschriftRechtsText, R + spaltenbreite + 40, linieY + 4, spaltenbreite, Normal, S(8.5), Grau);
            // The signature block is logged without a point Kennung.
            _eintraege.Add(new Satzeintrag(_seiten.Count, "Unterschrift", "", y, boxH, R, B));
            // The box height already contains the captions, so _y moves past the whole block.
            _y = y + boxH + 8;
        }
    }
}
