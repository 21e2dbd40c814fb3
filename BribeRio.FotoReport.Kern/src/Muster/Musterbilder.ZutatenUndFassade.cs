/*
 * Draws parts of synthetic scene photos with a WPF DrawingContext: jittered polylines, a folding
 * ruler, a seven-segment readout, a fake barcode, rotated text, a wall socket, and a complete
 * facade scene with an optional damage finding. Fassade seeds one Random from saat for the wall,
 * door, window, pipe and paving. It derives a second seed for the damage and a third, inside
 * Graffiti, for the spray tag, so a given saat always reproduces the same picture. Segmente lays
 * out characters and asks Segment for one polygon per segment. The helpers that rotate push and
 * pop their own transform, so they leave the context's transform as they found it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Musterbilder
{
    /// <summary>Linienzug mit mehreren zufälligen Zwischenpunkten – nie eine ideale Gerade.</summary>
    private static Point[] Risspunkte(Random z, Point von, Point bis, double schritt)
    {
        var vektor = bis - von;
        // The number of sections follows from length / schritt but is at least two, so there is
        // always an interior point to jitter; e.g. 100 px with schritt 30 gives (int)3.33 = 3
        // sections and 4 points.
        int schnitte = Math.Max(2, (int)(vektor.Length / schritt));
        // Turning the direction by 90° gives the sideways axis; normalizing makes versatz a
        // distance in pixels.
        var senkrecht = new Vector(-vektor.Y, vektor.X);
        senkrecht.Normalize();
        var punkte = new Point[schnitte + 1];
        for (int i = 0; i <= schnitte; i++)
        {
            // The endpoints get no offset, so the line starts and ends exactly at von and bis;
            // interior points move at most ±0.45·schritt sideways.
            double versatz = (i == 0 || i == schnitte) ? 0 : (z.NextDouble() - 0.5) * schritt * 0.9;
            punkte[i] = von + vektor * ((double)i / schnitte) + senkrecht * versatz;
        }
        return punkte;
    }

    /// <summary>Gelber Zollstock als Messmittel im Bild.</summary>
    private static void Zollstock(DrawingContext dc, double x, double y, double winkel, int vonCm = 0, int bisCm = 100, double pxProCm = 10)
    {
        // The thickness grows with the scale but never drops below 11 px; at the default 10 px/cm
        // it is 18 px.
        double dicke = Math.Max(11d, pxProCm * 1.8);
        // The default 0–100 cm at 10 px/cm gives a body 1000 px long.
        double laenge = (bisCm - vonCm) * pxProCm;
        // Everything below is drawn along +x and rotated around (x, y); the Pop at the end must
        // stay paired with this push.
        dc.PushTransform(new RotateTransform(winkel, x, y));
        // The shadow is offset by (3, 5) and drawn first so the ruler body covers all but its
        // edge.
        dc.DrawRectangle(Pinsel(0, 0, 0, 55), null, new Rect(x + 3, y + 5, laenge, dicke));
        dc.DrawRectangle(Verlauf(Rgb(248, 216, 74), Rgb(224, 178, 30), 90), Stift(Rgb(140, 98, 10), 1.2), new Rect(x, y, laenge, dicke));
        var strich = Stift(Rgb(26, 26, 26), Math.Max(1d, pxProCm * 0.12));
        var fein = Stift(Rgb(26, 26, 26), Math.Max(0.6d, pxProCm * 0.05));
        // Every centimetre is numbered only at 13 px/cm or more; below that only the multiples of
        // ten are labelled.
        bool beschriften = pxProCm >= 13d;
        for (int cm = vonCm; cm <= bisCm; cm++)
        {
            double px = x + (cm - vonCm) * pxProCm;
            // Tick lengths are 42 % of the thickness for tens, 30 % for fives and 18 % for the
            // rest.
            double hoehe = cm % 10 == 0 ? dicke * 0.42 : cm % 5 == 0 ? dicke * 0.3 : dicke * 0.18;
            dc.DrawLine(strich, P(px, y), P(px, y + hoehe));
            // Millimetre ticks appear from 9 px/cm up and are skipped after the last centimetre,
            // which has no following interval.
            if (pxProCm >= 9 && cm < bisCm)
                for (int mm = 1; mm < 10; mm++)
                    dc.DrawLine(fein, P(px + mm * pxProCm / 10, y), P(px + mm * pxProCm / 10, y + dicke * (mm == 5 ? 0.14 : 0.09)));
            // The two end marks stay unlabelled; tens are printed in red.
            if (cm > vonCm && cm < bisCm && (beschriften || cm % 10 == 0))
                Text(dc, cm.ToString(System.Globalization.CultureInfo.InvariantCulture), px, y + dicke * 0.40, dicke * 0.44, cm % 10 == 0 ? Pinsel(185, 28, 28) : Pinsel(26, 26, 26), SansFett, true);
            // A hinge line and rivet every 20 cm; cm % 40 puts the rivet alternately left and
            // right of the joint.
            if (cm % 20 == 0 && cm > vonCm && cm < bisCm)
            {
                dc.DrawLine(Stift(Rgb(140, 98, 10), 1.4), P(px, y), P(px, y + dicke));
                dc.DrawEllipse(Pinsel(184, 188, 192), Stift(Rgb(107, 112, 117), 1), P(px + (cm % 40 == 0 ? -dicke * 0.30 : dicke * 0.30), y + dicke * 0.78), dicke * 0.10, dicke * 0.10);
            }
        }
        dc.Pop();
    }

    /// <summary>Siebensegmentanzeige; liefert die belegte Breite.</summary>
    private static double Segmente(DrawingContext dc, string text, double x, double y, double h, Brush an, Brush? aus = null)
    {
        // b is the digit width, t the stroke, schraeg the extra gap and vor the pen position; for
        // h = 40 each character advances 20 + 8 = 28 px.
        double b = h * 0.5, t = h * 0.12, schraeg = h * 0.2, neigung = 0.09, vor = x;
        foreach (char zeichen in text)
        {
            // Decimal separators take no width: the square sits half a gap left of the pen, on the
            // baseline after the previous digit.
            if (zeichen == ',' || zeichen == '.')
            {
                dc.DrawRectangle(an, null, new Rect(vor - schraeg * 0.5 - t * 0.5, y + h - t, t, t));
                continue;
            }
            // A space advances 60 % of a digit.
            if (zeichen == ' ') { vor += (b + schraeg) * 0.6; continue; }
            // Segment letters follow the layout in Segment: a top, g middle, d bottom, f and b
            // upper left and right, e and c lower left and right. Unknown characters map to "", so
            // they still take a full advance but light nothing.
            string aktiv = zeichen switch
            {
                '0' => "abcdef", '1' => "bc", '2' => "abdeg", '3' => "abcdg", '4' => "bcfg", '5' => "acdfg", '6' => "acdefg",
                '7' => "abc", '8' => "abcdefg", '9' => "abcdfg", '-' => "g",
                'E' => "adefg", 'F' => "aefg", 'r' => "eg", 'o' => "cdeg", 'P' => "abefg", 'L' => "def", 'H' => "bcefg", 'C' => "adef", 'A' => "abcefg",
                'b' => "cdefg", 'd' => "bcdeg", 'n' => "ceg", 'U' => "bcdef", 't' => "defg",
                _ => "",
            };
            foreach (char seite in "abcdefg")
            {
                bool leuchtet = aktiv.Contains(seite);
                // With aus null, unlit segments are skipped; otherwise they are drawn as dim
                // ghosts.
                if (leuchtet || aus is not null)
                    dc.DrawGeometry(leuchtet ? an : aus, null, Segment(seite, vor, y, b, h, t, neigung));
            }
            vor += b + schraeg;
        }
        // Returns the used width; e.g. "12,5" at h = 40 gives three advances, 84 px, because the
        // comma adds nothing.
        return vor - x;
    }

    private static Geometry Segment(char s, double x0, double y0, double w, double h, double t, double neigung)
    {
        // r shortens each segment at both ends, leaving a small gap where neighbouring segments
        // meet.
        double r = t * 0.2, mitte = h / 2;
        var n = new Segmentform { t = t, x0 = x0, h = h, neigung = neigung, y0 = y0 };
        // Horizontal segments go through Breit with an x range and a centre y; vertical ones
        // through Schmal with a centre x and a y range. Any letter not listed falls through to c,
        // the lower right one.
        Point[] ecken = s switch
        {
            'a' => n.Breit(t / 2 + r, w - t / 2 - r, t / 2),
            'g' => n.Breit(t / 2 + r, w - t / 2 - r, mitte),
            'd' => n.Breit(t / 2 + r, w - t / 2 - r, h - t / 2),
            'f' => n.Schmal(t / 2, t / 2 + r, mitte - r),
            'b' => n.Schmal(w - t / 2, t / 2 + r, mitte - r),
            'e' => n.Schmal(t / 2, mitte + r, h - t / 2 - r),
            _ => n.Schmal(w - t / 2, mitte + r, h - t / 2 - r),
        };
        // The local corner points pass through n.WandlePunkt, which received the origin and slant
        // above, before Vieleck builds the polygon.
        return Vieleck(ecken.Select(n.WandlePunkt).ToArray());
    }

    /// <summary>Strichcode ohne Lesbarkeitsabsicht.</summary>
    private static void Strichcode(DrawingContext dc, Rect r, Random z, Brush farbe)
    {
        // Bars are 2–8 px wide and gaps 2–6 px, both in even steps; the loop stops before a bar
        // would cross r.Right, so an area narrower than the drawn bar stays empty.
        double x = r.X;
        while (true)
        {
            double breite = 2 + z.Next(0, 4) * 2;
            if (x + breite > r.Right) break;
            dc.DrawRectangle(farbe, null, new Rect(x, r.Y, breite, r.Height));
            x += breite + 2 + z.Next(0, 3) * 2;
        }
    }

    /// <summary>
    /// Builds text with German culture formatting; Sans is used when no typeface is given, and the
    /// pixels-per-dip value is fixed at 1.0.
    /// </summary>
    private static FormattedText Satz(string text, double groesse, Brush farbe, Typeface? schrift = null)
        => new FormattedText(text, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight,
                             schrift ?? Sans, groesse, farbe, 1.0);

    private static void TextGedreht(DrawingContext dc, string text, double x, double y, double groesse, Brush farbe, Typeface schrift, double winkel)
    {
        // The rotation centre is the same (x, y) handed to Text, so the text pivots around its
        // anchor.
        dc.PushTransform(new RotateTransform(winkel, x, y));
        Text(dc, text, x, y, groesse, farbe, schrift);
        dc.Pop();
    }

    /// <summary>Steckdose von vorn, wahlweise schief oder mit losem Rahmen.</summary>
    private static void Steckdose(DrawingContext dc, Point mitte, double groesse, double schief = 0, bool lose = false)
    {
        // Tilts the whole socket by schief degrees around its centre.
        dc.PushTransform(new RotateTransform(schief, mitte.X, mitte.Y));
        var rahmen = new Rect(mitte.X - groesse / 2, mitte.Y - groesse / 2, groesse, groesse);
        // The loose frame shows as a dark strip shifted right and up, peeking out above the plate.
        if (lose)
            dc.DrawRectangle(Pinsel(58, 52, 44), null, new Rect(rahmen.X + 6, rahmen.Y - 6, groesse * 0.9, groesse * 0.16));
        dc.DrawRoundedRectangle(Pinsel(0, 0, 0, 40), null, new Rect(rahmen.X + 4, rahmen.Y + 6, groesse, groesse), groesse * 0.1, groesse * 0.1);
        dc.DrawRoundedRectangle(Verlauf(Rgb(251, 251, 248), Rgb(228, 227, 222), 90), Stift(Rgb(201, 199, 192), 1.5), rahmen, groesse * 0.1, groesse * 0.1);
        // For groesse 200, the recess has radius 66 and the two holes sit 20 px left and right of
        // centre with radius 7.
        dc.DrawEllipse(Verlauf(Rgb(230, 229, 224), Rgb(246, 245, 241), 90), Stift(Rgb(196, 194, 186), 1.5), mitte, groesse * 0.33, groesse * 0.33);
        dc.DrawEllipse(Pinsel(43, 43, 43), null, P(mitte.X - groesse * 0.10, mitte.Y), groesse * 0.035, groesse * 0.035);
        dc.DrawEllipse(Pinsel(43, 43, 43), null, P(mitte.X + groesse * 0.10, mitte.Y), groesse * 0.035, groesse * 0.035);
        // Grey tabs sit at the top and bottom rim of the recess.
        dc.DrawRectangle(Pinsel(184, 188, 192), null, new Rect(mitte.X - groesse * 0.04, mitte.Y - groesse * 0.33, groesse * 0.08, groesse * 0.07));
        dc.DrawRectangle(Pinsel(184, 188, 192), null, new Rect(mitte.X - groesse * 0.04, mitte.Y + groesse * 0.26, groesse * 0.08, groesse * 0.07));
        dc.Pop();
    }

    /// <summary>
    /// The canvas is 1600 px wide: wall down to y 930, pavement strip 930–1020, cobbles 1020–1200.
    /// </summary>
    public static BitmapSource Fassade(Fassadenbefund befund, int saat, bool bodenmarkierung = false)
        => Bilder.Sta.Run(() => Rendern(dc =>
        {
            // The base scene draws from z in a fixed order; adding or reordering calls changes
            // every later random value and thus the whole picture for a given saat.
            var z = new Random(saat);
            dc.DrawRectangle(Verlauf(Rgb(233, 226, 213), Rgb(207, 198, 182), 70), null, new Rect(0, 0, 1600, 930));
            Koernung(dc, z, new Rect(0, 0, 1600, 930), 3400, Rgb(218, 210, 196), 15, 1, 3, 140);
            var tuer = new Rect(160, 140, 400, 470);
            dc.DrawRectangle(Pinsel(200, 191, 174), null, Erweitert(tuer, 26));
            dc.DrawRectangle(Pinsel(242, 242, 240), Stift(Rgb(181, 181, 176), 2), tuer);
            // Two leaves with 20 px margins and a 20 px gap: (400 − 60) / 2 = 170 px each.
            var schenkel = (tuer.Width - 60) / 2;
            for (int i = 0; i < 2; i++)
            {
                var blatt = new Rect(tuer.X + 20 + i * (schenkel + 20), tuer.Y + 20, schenkel, tuer.Height - 40);
                dc.DrawRectangle(Verlauf(Rgb(76, 93, 109), Rgb(152, 172, 189), 65), null, blatt);
                // A translucent white polygon across each leaf acts as a glass reflection.
                Flaeche(dc, Pinsel(255, 255, 255, 38), null, P(blatt.X, blatt.Y + blatt.Height * 0.6), P(blatt.X + blatt.Width * 0.75, blatt.Y), P(blatt.Right, blatt.Y), P(blatt.Right, blatt.Y + blatt.Height * 0.1), P(blatt.X, blatt.Y + blatt.Height * 0.9));
            }
            dc.DrawRectangle(Verlauf(Rgb(166, 170, 174), Rgb(120, 124, 128), 90), null, new Rect(tuer.X - 40, tuer.Bottom + 24, tuer.Width + 80, 22));
            dc.DrawRectangle(Pinsel(0, 0, 0, 45), null, new Rect(tuer.X - 40, tuer.Bottom + 46, tuer.Width + 80, 10));
            // The reveal grows only upward and sideways, so the window reaches the pavement line
            // at 930.
            var fenster = new Rect(1130, 300, 250, 630);
            dc.DrawRectangle(Pinsel(200, 191, 174), null, new Rect(fenster.X - 24, fenster.Y - 24, fenster.Width + 48, fenster.Height + 24));
            dc.DrawRectangle(Verlauf(Rgb(78, 63, 49), Rgb(110, 91, 72), 0), null, fenster);
            for (int i = 1; i < 6; i++)
                dc.DrawLine(Stift(Rgb(62, 49, 38), 2), P(fenster.X + i * fenster.Width / 6, fenster.Y + 40), P(fenster.X + i * fenster.Width / 6, fenster.Bottom - 40));
            dc.DrawRectangle(Pinsel(201, 204, 207), null, new Rect(fenster.X + 24, fenster.Y + 300, 16, 90));
            dc.DrawRectangle(Verlauf(Rgb(126, 134, 141), Rgb(201, 207, 212), 0), null, new Rect(1480, 0, 46, 1010));
            // Brackets at y 110, 380 and 650; 920 is past the limit.
            for (double y = 110; y < 900; y += 270)
                dc.DrawRectangle(Pinsel(95, 102, 108), null, new Rect(1470, y, 66, 14));
            dc.DrawRectangle(Verlauf(Rgb(158, 154, 146), Rgb(132, 128, 120), 90), null, new Rect(0, 930, 1600, 90));
            Koernung(dc, z, new Rect(0, 930, 1600, 90), 900, Rgb(146, 142, 134), 16, 1, 2.6, 160);
            dc.DrawLine(Stift(Rgb(106, 102, 94), 4), P(0, 930), P(1600, 930));
            dc.DrawRectangle(Verlauf(Rgb(180, 178, 172), Rgb(150, 148, 142), 90), null, new Rect(1090, 930, 330, 90));
            dc.DrawRectangle(Pinsel(128, 126, 122), null, new Rect(0, 1020, 1600, 180));
            // Row bounds give heights 30, 38, 48 and 64 px; stones are 3.2 times as wide, e.g. 96
            // px in the first row.
            double[] gaenge = [1020, 1050, 1088, 1136, 1200];
            for (int r = 0; r < gaenge.Length - 1; r++)
            {
                double hoehe = gaenge[r + 1] - gaenge[r], breite = hoehe * 3.2;
                // Odd rows start half a stone earlier, plus up to 20 px of random shift, so joints
                // are staggered and the left edge is covered.
                for (double x = -(r % 2) * breite / 2 - z.NextDouble() * 20; x < 1600; x += breite)
                    dc.DrawRectangle(Pinsel(Abgewandelt(Rgb(154, 152, 147), z.Next(-10, 11))), null, new Rect(x + 2, gaenge[r] + 2, breite - 4, hoehe - 4));
            }
            // The damage uses its own generator, so the damage drawing does not shift the base
            // scene's random sequence.
            var bz = new Random(saat * 17 + 3);
            switch (befund)
            {
                case Fassadenbefund.Graffiti:
                    Graffiti(dc, saat, 255);
                    break;
                // The cleaned state adds a faint light patch and the same tag as the Graffiti
                // case, since Graffiti reseeds from saat, only at alpha 22 as a residue.
                case Fassadenbefund.Gereinigt:
                    var rand = new RadialGradientBrush(Rgb(255, 255, 255, 36), Rgb(255, 255, 255, 0)) { RadiusX = 0.55, RadiusY = 0.55 };
                    rand.Freeze();
                    dc.DrawRectangle(rand, null, new Rect(590, 260, 500, 680));
                    Graffiti(dc, saat, 22);
                    break;
                case Fassadenbefund.Riss:
                {
                    // The crack runs from just right of and below the door step, (586, 660), down
                    // to (870, 925).
                    var oben = P(tuer.Right + 26, tuer.Bottom + 50);
                    Riss(dc, bz, oben, P(870, 925), 4, Rgb(74, 66, 56), 3);
                    break;
                }
                case Fassadenbefund.Sockelfeuchte:
                {
                    // A polygon from the base line at 930 up to a wavy top near y 810 (±45 from
                    // the sine, minus up to 30) and back down at x 1600; the top has 41 points, 40
                    // px apart.
                    var welle = new List<Point> { P(0, 930) };
                    for (double x = 0; x <= 1600; x += 40)
                        welle.Add(P(x, 810 - 45 * Math.Sin(x / 95 + saat) - bz.NextDouble() * 30));
                    welle.Add(P(1600, 930));
                    dc.DrawGeometry(Verlauf(Rgb(110, 94, 72, 40), Rgb(90, 76, 58, 120), 90), null, Vieleck(welle));
                    // Four light specks scatter around each wave point; the two base-line corners
                    // are skipped by the index range.
                    for (int i = 1; i < welle.Count - 1; i++)
                        for (int s = 0; s < 4; s++)
                            dc.DrawEllipse(Pinsel(251, 250, 244, 170), null, welle[i] + new Vector(bz.NextDouble() * 40 - 20, bz.NextDouble() * 26 - 6), 1.5 + bz.NextDouble() * 3, 1.5 + bz.NextDouble() * 2.5);
                    break;
                }
            }
            if (bodenmarkierung)
            {
                // The pink X, arrow and K are drawn on the cobbles after the damage, so they lie
                // on top.
                var pink = Stift(Rgb(236, 60, 138, 230), 16, true);
                dc.DrawLine(pink, P(700, 1080), P(780, 1150));
                dc.DrawLine(pink, P(780, 1080), P(700, 1150));
                dc.DrawLine(pink, P(820, 1115), P(960, 1115));
                dc.DrawLine(pink, P(960, 1115), P(925, 1092));
                dc.DrawLine(pink, P(960, 1115), P(925, 1138));
                Text(dc, "K", 985, 1068, 70, Pinsel(236, 60, 138, 230), SansFett);
            }
            // The vignette comes last so it darkens the marking as well.
            Vignette(dc, 60);
        }, 7, saat));

    /// <summary>Mehrlagige Sprühraupe in mehreren Farben.</summary>
    private static void Graffiti(DrawingContext dc, int saat, byte deckkraft)
    {
        // A seed derived only from saat makes the tag identical wherever Graffiti is called with
        // the same saat, whatever the opacity.
        var z = new Random(saat * 31 + 7);
        Color[] farben = [Rgb(44, 79, 160), Rgb(176, 40, 46), Rgb(62, 142, 74), Rgb(123, 63, 158)];
        for (int ebene = 0; ebene < 3; ebene++)
        {
            double x = 640 + z.NextDouble() * 60;
            // Three strokes stacked 180 px apart from about y 380; the third is black and thinner.
            double y = 380 + ebene * 180 + z.NextDouble() * 40;
            var farbe = ebene == 2 ? Rgb(24, 24, 28) : farben[z.Next(farben.Length)];
            var tropfen = new List<Point>();
            var weg = new StreamGeometry();
            using (var c = weg.Open())
            {
                c.BeginFigure(P(x, y), false, false);
                double letzteX = x, letzteY = y;
                // 5 to 7 Bézier steps, each moving 40–85 px right, with x capped at 1050.
                int stufen = 5 + z.Next(3);
                for (int i = 0; i < stufen; i++)
                {
                    double nx = Math.Min(1050, letzteX + 40 + z.NextDouble() * 45);
                    double ny = y + (z.NextDouble() - 0.5) * (ebene == 2 ? 70 : 130);
                    c.BezierTo(P(letzteX - 30 + z.NextDouble() * 90, letzteY - 150 + z.NextDouble() * 200), P(nx - 60 + z.NextDouble() * 90, ny - 50 + z.NextDouble() * 200), P(nx, ny), true, true);
                    // About 45 % of the step ends get a drip.
                    if (z.NextDouble() < 0.45) tropfen.Add(P(nx, ny));
                    letzteX = nx; letzteY = ny;
                }
                // Two short slanted dashes above the stroke, placed between the start and the last
                // end point.
                for (int i = 0; i < 2; i++)
                {
                    double nx = x + 30 + z.NextDouble() * (letzteX - x - 60);
                    c.BeginFigure(P(nx - 40, y - 20 - z.NextDouble() * 40), false, false);
                    c.LineTo(P(nx + 40, y - 40 - z.NextDouble() * 40), true, true);
                }
                // Only the first layer gets an underline swoosh.
                if (ebene == 0)
                {
                    c.BeginFigure(P(x - 20, y + 95), false, false);
                    c.BezierTo(P(x + 120, y + 140), P(letzteX - 120, y + 60), P(letzteX + 20, y + 85), true, true);
                }
            }
            // Frozen once the context is closed, before it is drawn.
            weg.Freeze();
            double breite = ebene == 2 ? 9 : 22;
            // The two coloured layers first get a dark outline 10 px wider and are then painted
            // over it; the black layer is drawn once at 9 px.
            if (ebene < 2)
                dc.DrawGeometry(null, Stift(Rgb(22, 22, 26, deckkraft), breite + 10, true), weg);
            dc.DrawGeometry(null, Stift(Rgb(farbe.R, farbe.G, farbe.B, deckkraft), breite, true), weg);
            // Each drip runs 30–100 px straight down, at least 3 px wide (4.84 px for the 22 px
            // strokes).
            foreach (var t in tropfen)
                dc.DrawLine(Stift(Rgb(farbe.R, farbe.G, farbe.B, deckkraft), Math.Max(3, breite * 0.22), true), t, t + new Vector(0, 30 + z.NextDouble() * 70));
        }
    }
}
