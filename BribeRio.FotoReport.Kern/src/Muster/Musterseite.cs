/*
 * Builds a sample customer report from a template, filled with synthetic field values and
 * generated placeholder images, and hands it to PdfBericht when a PDF is wanted. Inhalt assembles
 * the content: Beispielwert supplies values both for report-level fields and for per-point fields.
 * PlatzhalterJpeg supplies one image per required role slot. Placeholder JPEGs are rendered
 * through Sta.Run and kept in a static concurrent cache keyed by role label, so each label is
 * drawn once and then shared across calls.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Eine Musterseite zeigt eine <see cref="Vorlage"/> als Kundenbericht
/// (<see cref="Berichtsinhalt"/>), gefüllt mit synthetischen Feldern und Bildern,
/// und setzt ihn über <see cref="PdfBericht"/> als PDF.
/// </summary>
public static class Musterseite
{
    /// <summary>Erzeugt die Musterseite als PDF: synthetische Felder und Bilder,
    /// im Arbeitsspeicher gerendert.</summary>
    public static PdfErgebnis Erzeuge(Vorlage v, Berichtsgestaltung g, Firmenprofil firma)
        => PdfBericht.Erzeuge(Inhalt(v, g, firma));

    /// <summary>Dieselbe Musterseite als Berichtsinhalt (für Anzeige und PDF).</summary>
    public static Berichtsinhalt Inhalt(Vorlage v, Berichtsgestaltung g, Firmenprofil firma)
    {
        // gest is the result's Gestaltung and also the source of the layout, images per row and
        // cover flag, so all three agree in the output.
        var gest = g.Kopie();
        var s = gest.LayoutFuer(v.Layout);
        var heute = DateTime.Today;
        // Report-level fields use the standard catalog's list when the template has none, skip the
        // fixed keys, take sample values for point 0 and drop entries whose display text is empty.
        var felder = (v.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder)
            .Where(f => !EigeneVorlagen.FesteBerichtsfelder.Contains(f.Schluessel))
            .Select(f => new InhaltFeld(f.Bezeichnung,
                Feldwerte.Anzeige(f.Typ, Beispielwert(f, heute, 0))))
            .Where(f => f.Wert.Length > 0).ToList();
        // altes Vorlagenformat: zwei Messpunkte zum Durchblättern;
        // im neuen ist der Messpunkt die Seite selbst (ein Punkt)
        var punkte = s == Layout.Punkt ? 1 : 2;

        // bildnr is not reset per point, so image ids run on across points: with one image per
        // point, point 1 has B-001 and point 2 has B-002.
        var liste = new List<InhaltPunkt>();
        int bildnr = 1;
        for (int n = 1; n <= punkte; n++)
        {
            // Passing n as the point number makes values differ between points, e.g. an integer
            // field shows 4 at point 1 and 5 at point 2.
            var pfelder = v.Felder.Select(f => new InhaltFeld(f.Bezeichnung,
                Feldwerte.Anzeige(f.Typ, Beispielwert(f, heute, n)))).Where(f => f.Wert.Length > 0).ToList();
            var bilder = new List<InhaltBild>();
            // idx restarts at 0 for each point, so Satzmasse.Groesse sizes each image by its
            // position within its own point.
            int idx = 0;
            foreach (var r in OrdneRollen(v.Rollen, s))
            {
                // On the first point every role shows at least one image, even with Benoetigt 0;
                // on the second point only the required count appears, which for Benoetigt 0 is
                // none.
                int anzahl = n == 1 ? Math.Max(1, r.Benoetigt) : r.Benoetigt;
                // The timestamp is today at 8+n o'clock (09:00 for point 1, 10:00 for point 2),
                // and only the first image of the first point gets a description.
                for (int j = 0; j < anzahl; j++)
                    bilder.Add(new InhaltBild($"B-{bildnr++:000}", r.Bezeichnung,
                        heute.AddHours(8 + n).ToString("dd.MM.yyyy, HH:mm", De) + " (Kamerazeit)",
                        r.Bezeichnung + " – Bildunterschrift",
                        n == 1 && j == 0 ? "Ausführliche Beschreibung des Bilds (freiwillig)." : "",
                        PlatzhalterJpeg(r.Bezeichnung), 1200, 900)
                    {
                        // im Satz entscheidet die Zellenform
                        Groesse = Satzmasse.Groesse(s, idx++, gest.BilderJeReihe, Bildgroesse.Automatisch)
                    });
            }
            // Point ids are formatted as P-01 and P-02, and sample points have no missing items
            // and no extra strings.
            liste.Add(new InhaltPunkt($"P-{n:00}", n, $"Beispielpunkt {n}", pfelder, bilder,
                Array.Empty<InhaltFehlend>(), Array.Empty<string>()));
        }
        // For own templates the version comes from EigeneVorlagen, otherwise from the standard
        // catalog. The cover image is the first image across all points, copied at full size, and
        // is null when the cover is off or there are no images.
        return new Berichtsinhalt(AusgabeArt.Kunde, "Kundenbericht",
            Ausgabeprofil.EMail.Name, v.Name, v.Eigene ? EigeneVorlagen.Stand(v) : VorlagenKatalog.Standard.Stand, s,
            "Musterseite: " + v.Name, "MS-0001", "1", felder, liste,
            true, Array.Empty<string>(), v.Abschlussfrage, true, firma.Kopie(),
            DateTimeOffset.Now, Freigabe.Programmname, Ausgabeprofil.EMail.Dpi)
        {
            Gestaltung = gest,
            // erstes Bild ganzseitig als Deckblattbild
            Deckblattbild = gest.Deckblatt
                ? liste.SelectMany(p => p.Bilder).FirstOrDefault() is { } dbb
                    ? dbb with { Groesse = Zellgroesse.Ganz } : null
                : null
        };
    }

    /// <summary>Bilder eines Messpunkts in Reihenfolge: im Planlayout Skizze/Plan zuerst.</summary>
    static IEnumerable<Bildrolle> OrdneRollen(IReadOnlyList<Bildrolle> rollen, Layout layout)
        => layout != Layout.Plan ? rollen
            : rollen.OrderBy(r => r.Schluessel.Contains("skizze", StringComparison.Ordinal)
                                  || r.Schluessel.Contains("plan", StringComparison.Ordinal) ? 0 : 1);

    /// <summary>Plausibler Beispielwert je Feldtyp.</summary>
    public static string Beispielwert(Feld f, DateTime heute, int punkt)
    {
        // Precedence: a preset value wins, then the value list, then a default by type.
        if (f.Vorgabe.Length > 0) return f.Vorgabe;
        // Math.Min clamps the index to the last entry: with three values, point 0 takes the first,
        // point 1 the second and point 5 the third. Count > 0 keeps the modulo from dividing by
        // zero.
        if (f.Werte.Count > 0) return f.Werte[Math.Min(punkt, f.Werte.Count - 1) % f.Werte.Count];
        // Numbers use the invariant culture, so point 1 gives "4", "13.5" and "00:01:12". Other
        // types fall back to texts by key, where "firma" yields an empty string that callers
        // filter out.
        return f.Typ switch
        {
            Werttyp.Datum => heute.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            Werttyp.Ganzzahl => (3 + punkt).ToString(System.Globalization.CultureInfo.InvariantCulture),
            Werttyp.Dezimal => (12.5 + punkt).ToString(System.Globalization.CultureInfo.InvariantCulture),
            Werttyp.Timecode => $"00:0{punkt}:12",
            Werttyp.Langtext => "Beispieltext für „" + f.Bezeichnung + "“. Hier steht, was am Punkt beobachtet und " +
                                "getan wurde; lange Texte laufen über mehrere Zeilen.",
            _ => f.Schluessel switch
            {
                "auftragsbezug" => "AU-0000 (Muster)",
                "auftraggeber" => "Musterkunde GmbH (fiktiv)",
                "firma" => "",
                "standort" => "Musterstraße 1, 00000 Musterstadt",
                "bearbeiter" => "A. Beispiel",
                _ => punkt == 0 ? "Beispiel" : $"Beispiel {punkt}",
            },
        };
    }

    /// <summary>
    /// German culture formats the image timestamps and shapes the placeholder text.
    /// </summary>
    static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Neutraler Platzhalter je Rolle (Bildsymbol im Rahmen), im Speicher gerendert.
    /// Zwischengespeichert je Rolle.</summary>
    static readonly ConcurrentDictionary<string, byte[]> Platzhalter = new(StringComparer.Ordinal);

    /// <summary>Platzhaltergrafik der Rolle als JPEG.</summary>
    public static byte[] PlatzhalterJpeg(string rolle) => Platzhalter.GetOrAdd(rolle, r => Sta.Run(() =>
    {
        // The canvas is 1200×900, the pixel size given to InhaltBild; at 96 dpi one drawing unit
        // is one pixel.
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // Brushes, pens and geometry are frozen, which makes them immutable before drawing.
            var bg = new LinearGradientBrush(Color.FromRgb(226, 229, 233), Color.FromRgb(197, 203, 210), 70);
            bg.Freeze();
            dc.DrawRectangle(bg, null, new Rect(0, 0, 1200, 900));
            var rahmen = new SolidColorBrush(Color.FromRgb(154, 163, 174)); rahmen.Freeze();
            var stift = new Pen(rahmen, 14); stift.Freeze();
            // The frame is centred horizontally: 470 + 260/2 = 600, half of 1200.
            dc.DrawRectangle(null, stift, new Rect(470, 250, 260, 200));
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                // This closed, filled mountain outline sits on y = 435, just inside the frame's
                // bottom edge at 450.
                ctx.BeginFigure(new Point(485, 435), true, true);
                ctx.LineTo(new Point(570, 340), true, true);
                ctx.LineTo(new Point(620, 395), true, true);
                ctx.LineTo(new Point(655, 360), true, true);
                ctx.LineTo(new Point(715, 435), true, true);
            }
            g.Freeze();
            dc.DrawGeometry(rahmen, null, g);
            dc.DrawEllipse(rahmen, null, new Point(670, 300), 22, 22);
            var typ = new Typeface(new System.Windows.Media.FontFamily("Segoe UI"), FontStyles.Normal,
                FontWeights.SemiBold, FontStretches.Normal);
            var brush = new SolidColorBrush(Color.FromRgb(71, 85, 105)); brush.Freeze();
            // The role label is centred within 1080 units starting at x = 60, leaving 60 on each
            // side, and wraps if too long.
            var txt = new FormattedText(r, De, FlowDirection.LeftToRight, typ, 64, brush, 1.0)
                { MaxTextWidth = 1080, TextAlignment = TextAlignment.Center };
            dc.DrawText(txt, new Point(60, 500));
            var sub = new FormattedText("Beispielfoto", De, FlowDirection.LeftToRight, typ, 34, rahmen, 1.0)
                { MaxTextWidth = 1080, TextAlignment = TextAlignment.Center };
            // Offsetting by the measured text height keeps the subtitle 12 units below the label
            // even when the label wraps.
            dc.DrawText(sub, new Point(60, 500 + txt.Height + 12));
        }
        // The visual is rendered into a 96-dpi Pbgra32 bitmap, which BildRechner.AlsJpeg encodes
        // with the argument 80.
        var rtb = new RenderTargetBitmap(1200, 900, 96, 96, PixelFormats.Pbgra32);
        rtb.Render(dv);
        return BildRechner.AlsJpeg(rtb, 80);
    }));
}
