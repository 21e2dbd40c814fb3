/*
 * Draws fictitious photo-like sample images (a shipping box, a tool holder, an inventory label, a
 * spray marking on rough ground, a site sketch and a rating plate) as vector drawings, each
 * through Sta.Run around Rendern, which gets a drawing callback, a number and the seed saat. Each
 * callback paints in strict back-to-front order: a background fill first, and every later call
 * covers what came before. Where randomness is used, a System.Random seeded with saat drives it,
 * so the same seed draws the same bars and dots. The lower half holds drawing helpers for colors,
 * frozen brushes and pens, polygon outlines, grain, vignette, shadows, cracks and blob outlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Musterbilder, von Hand als Vektorzeichnung erzeugt.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>
    /// The box is built from three faces sharing corner points: the front (330..1090 × 420..980), a
    /// parallelogram lid rising 160 px to y=260, and a darker right face. Both polygons start at
    /// the front corners, so the faces meet without gaps.
    /// </summary>
    public static BitmapSource Karton(bool beschaedigt, int saat) => Sta.Run(() => Rendern(dc =>
    {
        dc.DrawRectangle(Pinsel(217, 219, 221), null,
            new Rect(0, 0, Breite, Hoehe));
        // Dunklere Tischfläche im unteren Bildteil.
        dc.DrawRectangle(Pinsel(184, 187, 190), null,
            new Rect(0, 900, Breite, Hoehe - 900));

        // Der Karton in Schrägansicht: rechte Seite etwas dunkler.
        SolidColorBrush seite = Pinsel(196, 149, 94),
                        deckel = Pinsel(216, 173, 120),
                        kante = Pinsel(166, 120, 69);

        dc.DrawRectangle(seite, null, new Rect(330, 420, 760, 560));

        StreamGeometry oben = new();
        using (StreamGeometryContext g = oben.Open())
        {
            g.BeginFigure(P(330, 420), true, true);
            g.LineTo(P(530, 260), true, true);
            g.LineTo(P(1290, 260), true, true);
            g.LineTo(P(1090, 420), true, true);
        }
        oben.Freeze();
        dc.DrawGeometry(deckel, null, oben);

        StreamGeometry rechteSeite = new();
        using (StreamGeometryContext g = rechteSeite.Open())
        {
            g.BeginFigure(P(1090, 420), true, true);
            g.LineTo(P(1290, 260), true, true);
            g.LineTo(P(1290, 800), true, true);
            g.LineTo(P(1090, 980), true, true);
        }
        rechteSeite.Freeze();
        dc.DrawGeometry(kante, null, rechteSeite);

        // Packzettel (bewusst fiktiv).
        dc.DrawRectangle(Pinsel(217, 199, 154, 200), null,
            new Rect(330, 600, 760, 70));
        dc.DrawRectangle(Brushes.White, new Pen(Pinsel(156, 163, 175), 2),
            new Rect(420, 720, 330, 190));
        Text(dc, "Lieferschein (fiktiv)", 440, 735, 28, Brushes.Black, SansFett);
        Text(dc, "LS-0000-MUSTER", 440, 780, 26, Brushes.Black, Mono);
        Text(dc, "5 × Werkzeughalter WH-1", 440, 822, 26, Brushes.Black, Mono);

        // The damage polygon starts at (1090,420), the corner shared by the front, lid and right
        // face. It is drawn after all faces, so it sits on top of that edge.
        if (beschaedigt)
        {
            // Kantenschaden rechts oben: ein dunkel gesplitterter Bruch.
            StreamGeometry schaden = new();
            using (StreamGeometryContext g = schaden.Open())
            {
                g.BeginFigure(P(1090, 420), true, true);
                g.LineTo(P(1170, 360), true, true);
                g.LineTo(P(1150, 540), true, true);
                g.LineTo(P(1010, 520), true, true);
            }
            schaden.Freeze();
            dc.DrawGeometry(Pinsel(124, 85, 44), new Pen(Pinsel(90, 60, 30), 5), schaden);
            Pen splitter = new(Pinsel(90, 60, 30), 6);
            splitter.Freeze();
            dc.DrawLine(splitter, P(1010, 520), P(940, 470));
            dc.DrawLine(splitter, P(1150, 540), P(1190, 640));
        }
    }, 9, saat));

    /// <summary>
    /// The clamping head at (800,570) is exactly the body's center: 380+840/2 = 800 and 360+420/2 =
    /// 570. The 220-px extension starts at x=1220, the body's right edge.
    /// </summary>
    public static BitmapSource Werkzeughalter(bool bruch, int saat) => Sta.Run(() => Rendern(dc =>
    {
        dc.DrawRectangle(Pinsel(236, 235, 231), null,
            new Rect(0, 0, Breite, Hoehe));

        // Ein rechteckiger Metallkörper mit rundem Spannkopf.
        LinearGradientBrush metall = new LinearGradientBrush(
            Rgb(142, 149, 156), Rgb(201, 206, 211), 30);
        metall.Freeze();
        dc.DrawRectangle(metall, new Pen(Pinsel(91, 99, 107), 6),
            new Rect(380, 360, 840, 420));
        dc.DrawEllipse(Pinsel(59, 64, 70), new Pen(Pinsel(91, 99, 107), 6),
            P(800, 570), 120, 120);
        dc.DrawRectangle(metall, new Pen(Pinsel(91, 99, 107), 6),
            new Rect(1220, 480, 220, 180));

        Text(dc, "WH-1", 420, 380, 40, Pinsel(42, 46, 51), SansFett);

        // The break line is an open, unfilled figure (BeginFigure with false, false), so only the
        // pen draws it. The following rectangle, in the background color (236,235,231), then
        // paints over the body's top right corner from x=1160 to 1220.
        if (bruch)
        {
            // Schaft quer gebrochen: Bruchfläche mit gezahnter Kante.
            StreamGeometry bruchkante = new();
            using (StreamGeometryContext g = bruchkante.Open())
            {
                g.BeginFigure(P(920, 360), false, false);
                g.LineTo(P(950, 430), true, true);
                g.LineTo(P(930, 470), true, true);
                g.LineTo(P(975, 540), true, true);
                g.LineTo(P(955, 600), true, true);
            }
            bruchkante.Freeze();
            dc.DrawGeometry(null, new Pen(Pinsel(31, 35, 39), 7), bruchkante);
            dc.DrawRectangle(Pinsel(236, 235, 231), null,
                new Rect(1160, 360, 60, 50));
        }
    }, 7, saat));

    /// <summary>
    /// nummer is printed as given in large bold type. The saat seed both drives the bar pattern and
    /// is passed on to Rendern.
    /// </summary>
    public static BitmapSource Inventaretikett(string nummer, int saat) => Sta.Run(() => Rendern(dc =>
    {
        LinearGradientBrush grund = new LinearGradientBrush(
            Rgb(107, 114, 128), Rgb(156, 163, 175), 35);
        grund.Freeze();
        dc.DrawRectangle(grund, null, new Rect(0, 0, Breite, Hoehe));
        dc.DrawRectangle(Pinsel(75, 85, 99), null,
            new Rect(0, 980, Breite, 220));

        Rect zettel = new Rect(380, 330, 840, 460);
        // Shadow first: the same rectangle shifted by (8,10) in black at alpha 60, then the white
        // label over it, so only a thin dark rim shows.
        dc.DrawRectangle(Pinsel(0, 0, 0, 60), null,
            new Rect(zettel.X + 8, zettel.Y + 10, zettel.Width, zettel.Height));
        dc.DrawRectangle(Brushes.White, new Pen(Pinsel(209, 213, 219), 3), zettel);

        Text(dc, "Inventar · Musterbetrieb (fiktiv)",
            zettel.X + 40, zettel.Y + 30, 34, Pinsel(55, 65, 81), Sans);
        Text(dc, nummer, zettel.X + 40, zettel.Y + 84, 72, Pinsel(17, 24, 39), SansFett);

        // Strichcode: kein echter, nur schwarze Striche nach Saat.
        System.Random z = new System.Random(saat);
        double x = zettel.X + 40;
        // Bars run from x=420 while x < 1160 (zettel.Right − 60). The widest bar is 12 px, so the
        // last bar ends before the label's right edge at 1220.
        while (x < zettel.Right - 60)
        {
            // Bar width is 3 + {0..3}×3, giving 3, 6, 9 or 12 px. The gap after it is 4 +
            // {0..2}×3, giving 4, 7 or 10 px.
            double breite = 3 + z.Next(0, 4) * 3;
            dc.DrawRectangle(Pinsel(17, 24, 39), null,
                new Rect(x, zettel.Y + 210, breite, 170));
            x += breite + 4 + z.Next(0, 3) * 3;
        }

        Text(dc, "Prüfung fällig 03/2027", zettel.X + 40, zettel.Y + 396, 30,
            Pinsel(55, 65, 81), Sans);
    }, 6, saat));

    public static BitmapSource Spruehmarkierung(int saat) => Sta.Run(() => Rendern(dc =>
    {
        dc.DrawRectangle(Pinsel(88, 91, 96), null,
            new Rect(0, 0, Breite, Hoehe));

        // Raue Fläche: viele graue Tupfer.
        System.Random z = new System.Random(saat);
        // 1400 dots with each channel drawn from base+0..59 (for example red 69..128), placed
        // uniformly over the image. Radii are 2..8 px horizontally and 2..7 px vertically.
        for (int i = 0; i < 1400; i++)
        {
            dc.DrawEllipse(Pinsel((byte)(69 + z.Next(60)), (byte)(71 + z.Next(60)),
                    (byte)(75 + z.Next(60))), null,
                P(z.NextDouble() * Breite, z.NextDouble() * Hoehe),
                2 + z.NextDouble() * 6, 2 + z.NextDouble() * 5);
        }

        // Gut lesbare Kreuzmarkierung (rot-rosa auf dunklem Grau).
        Pen pinsel = new Pen(Pinsel(244, 63, 142, 235), 26)
        { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        pinsel.Freeze();
        // Two 200×200 diagonals cross at (800,520). The three strokes below form an
        // upward-pointing arrow: a shaft from y=1000 to 760 and two barbs down to y=840.
        dc.DrawLine(pinsel, P(700, 420), P(900, 620));
        dc.DrawLine(pinsel, P(900, 420), P(700, 620));
        dc.DrawLine(pinsel, P(800, 760), P(800, 1000));
        dc.DrawLine(pinsel, P(800, 760), P(740, 840));
        dc.DrawLine(pinsel, P(800, 760), P(860, 840));

        Text(dc, "K", 960, 440, 150, Pinsel(244, 63, 142, 235), SansFett);

        // Maßstab (10 cm), kräftig auf dunklem Grund.
        dc.PushTransform(new RotateTransform(-8, 300, 900));
        dc.DrawRectangle(Pinsel(250, 204, 21), new Pen(Pinsel(146, 64, 14), 2),
            new Rect(150, 880, 1000, 60));
        // Eleven ticks, 100 px apart, from x=150 to 1150. Ticks 0, 5 and 10 reach down 45 px; the
        // others reach 25 px.
        for (int teil = 0; teil <= 10; teil++)
        {
            dc.DrawLine(new Pen(Pinsel(17, 24, 39), 3),
                P(150 + teil * 100, 880),
                P(150 + teil * 100, teil % 5 == 0 ? 925 : 905));
        }
        dc.Pop();
    }, 9, saat));

    public static BitmapSource Lageskizze(int saat) => Sta.Run(() => Rendern(dc =>
    {
        // Schreibunterlage: helles Papier mit Rastermarkierung.
        dc.DrawRectangle(Pinsel(251, 250, 245), null,
            new Rect(0, 0, Breite, Hoehe));
        Pen raster = new Pen(Pinsel(214, 228, 240), 1.5);
        raster.Freeze();
        // Light grid every 50 px across the whole image, drawn before everything else so the
        // sketch lies on top.
        for (int x = 0; x < Breite; x += 50)
            dc.DrawLine(raster, P(x, 0), P(x, Hoehe));
        for (int y = 0; y < Hoehe; y += 50)
            dc.DrawLine(raster, P(0, y), P(Breite, y));

        Pen geb = new Pen(Pinsel(31, 41, 55), 5)
        { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
        geb.Freeze();
        Pen mauer = new Pen(Pinsel(55, 65, 81), 3)
        { DashStyle = new DashStyle(new[] { 6.0, 4.0 }, 0) };
        mauer.Freeze();

        // Straße (Achse), oben und unten.
        dc.DrawLine(geb, P(80, 520), P(1520, 470));
        dc.DrawLine(geb, P(80, 760), P(1520, 720));
        dc.DrawLine(mauer, P(80, 640), P(1520, 596));

        // Gebäude als Rechtecke.
        (double x, double y, double b, double h)[] gebaeude =
        {
            (160, 140, 360, 300),
            (640, 160, 300, 260),
            (1060, 120, 380, 280),
            (300, 860, 420, 240),
        };
        // Buildings are outlines only: the null brush leaves the grid visible inside.
        foreach (var g in gebaeude)
            dc.DrawRectangle(null, geb, new Rect(g.x, g.y, g.b, g.h));

        SolidColorBrush schwarz = Pinsel(31, 41, 55);
        Text(dc, "Nr. 1", 300, 270, 40, schwarz, Sans);
        Text(dc, "Nr. 3", 740, 270, 40, schwarz, Sans);
        Text(dc, "Musterstraße", 620, 655, 44, schwarz, Sans);

        // Gerät (eingekreist) und Entfernung.
        foreach (var g in new[] { (380.0, 630.0, "S 4"), (980.0, 610.0, "S 5") })
        {
            // The white fill hides the grid under each device circle. The label is set 30 px left
            // and 34 px below the center.
            dc.DrawEllipse(Brushes.White, geb, P(g.Item1, g.Item2), 26, 26);
            Text(dc, g.Item3, g.Item1 - 30, g.Item2 + 34, 34, schwarz, Sans);
        }
        // Dashed red distance line from the center of S 5 to (1240,360).
        dc.DrawLine(new Pen(Pinsel(185, 28, 28), 6)
            { DashStyle = new DashStyle(new[] { 3.0, 2.0 }, 0) },
            P(980, 610), P(1240, 360));

        // Norden unten rechts.
        dc.DrawLine(geb, P(1460, 1040), P(1460, 900));
        dc.DrawLine(geb, P(1460, 900), P(1430, 950));
        dc.DrawLine(geb, P(1460, 900), P(1490, 950));
        Text(dc, "N", 1446, 850, 40, schwarz, SansFett);

        Text(dc, "Skizze, nicht maßstäblich (fiktiv)", 60, 40, 36, schwarz, Sans);
    }, 3, saat));

    public static BitmapSource Typenschild(int saat) => Sta.Run(() => Rendern(dc =>
    {
        dc.DrawRectangle(Pinsel(75, 85, 99), null,
            new Rect(0, 0, Breite, Hoehe));
        LinearGradientBrush blech = new LinearGradientBrush(
            Rgb(201, 205, 209), Rgb(231, 233, 235), 20);
        blech.Freeze();
        // The plate spans 260..1340 × 260..940. The rivets below sit 40 px inside each corner.
        dc.DrawRectangle(blech, new Pen(Pinsel(107, 114, 128), 6),
            new Rect(260, 260, 1080, 680));

        // Nieten in den Ecken.
        foreach (var ecke in new[] { (300.0, 300.0), (1300.0, 300.0),
                                     (300.0, 900.0), (1300.0, 900.0) })
        {
            dc.DrawEllipse(Pinsel(156, 163, 175), new Pen(Pinsel(107, 114, 128), 3),
                P(ecke.Item1, ecke.Item2), 16, 16);
        }

        SolidColorBrush schwarz = Pinsel(31, 41, 55);
        Text(dc, "MUSTERWERK (fiktiv)", 360, 330, 62, schwarz, SansFett);
        Text(dc, "Typ  FR-100", 360, 450, 52, schwarz, Mono);
        Text(dc, "SN   0000-TEST-0042", 360, 530, 52, schwarz, Mono);
        Text(dc, "230 V ~ 50 Hz   1,2 kW", 360, 610, 52, schwarz, Mono);
        Text(dc, "Baujahr 2026   IP54", 360, 690, 52, schwarz, Mono);
    }, 6, saat));

    // ------------------------------------------------------------------
    // Zeichengerüst
    // ------------------------------------------------------------------

    static Color Rgb(byte r, byte g, byte b, byte a = 255) =>
        Color.FromArgb(a, r, g, b);

    /// <summary>
    /// Shorthand for a WPF Point, used for all coordinates in this class.
    /// </summary>
    static Point P(double x, double y) => new Point(x, y);

    /// <summary>
    /// Freezing makes the brush read-only, so it can be used from threads other than the one that
    /// created it.
    /// </summary>
    static SolidColorBrush Pinsel(Color c)
    {
        SolidColorBrush b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }

    static LinearGradientBrush Verlauf(Color von, Color bis, double winkel = 90)
    {
        LinearGradientBrush g = new LinearGradientBrush(von, bis, winkel);
        g.Freeze();
        return g;
    }

    /// <summary>
    /// With rund, caps and joins are rounded so thick polylines have no spikes at corners. The pen
    /// is frozen like the brushes.
    /// </summary>
    static Pen Stift(Brush farbe, double dicke, bool rund = true)
    {
        Pen p = new Pen(farbe, dicke);
        if (rund)
        {
            p.StartLineCap = PenLineCap.Round;
            p.EndLineCap = PenLineCap.Round;
            p.LineJoin = PenLineJoin.Round;
        }
        p.Freeze();
        return p;
    }

    static Pen Stift(Color farbe, double dicke, bool rund = true) =>
        Stift(Pinsel(farbe), dicke, rund);

    /// <summary>Vieleckzug, wahlweise geschlossen.</summary>
    static Geometry Vieleck(IReadOnlyList<Point> punkte, bool geschlossen = true)
    {
        // At least one point is required, since punkte[0] opens the figure. geschlossen sets both
        // filled and closed, so an open path is also unfilled.
        StreamGeometry g = new StreamGeometry();
        using (StreamGeometryContext c = g.Open())
        {
            c.BeginFigure(punkte[0], geschlossen, geschlossen);
            for (int i = 1; i < punkte.Count; i++)
                c.LineTo(punkte[i], true, true);
        }
        g.Freeze();
        return g;
    }

    static void Flaeche(DrawingContext dc, Brush fuellung, Pen rand, params Point[] punkte)
    {
        dc.DrawGeometry(fuellung, rand, Vieleck(punkte));
    }

    static void Linienzug(DrawingContext dc, Pen stift, params Point[] punkte)
    {
        dc.DrawGeometry(null, stift, Vieleck(punkte, false));
    }

    /// <summary>
    /// Grows the rectangle by d on every side: (10,10,100,50) with d=5 becomes (5,5,110,60). A
    /// negative d shrinks it, and a d below −Width/2 makes the width negative, which Rect rejects.
    /// </summary>
    static Rect Erweitert(Rect r, double d) =>
        new Rect(r.X - d, r.Y - d, r.Width + 2 * d, r.Height + 2 * d);

    /// <summary>
    /// Limits a shifted channel to byte range, e.g. 250+20 → 255 and 10−30 → 0.
    /// </summary>
    static byte Klemme(int v) => (byte)Math.Clamp(v, 0, 255);

    /// <summary>
    /// Shifts R, G and B by the same d, clamped per channel. Alpha becomes a if given and otherwise
    /// keeps c.A.
    /// </summary>
    static Color Abgewandelt(Color c, int d, byte? a = null) =>
        Rgb(Klemme(c.R + d), Klemme(c.G + d), Klemme(c.B + d), a ?? c.A);

    /// <summary>Feine Körnung – macht aus glatten Flächen Fotooberflächen.</summary>
    static void Koernung(DrawingContext dc, Random z, Rect bereich, int anzahl,
        Color grund, int spreizung, double rMin, double rMax, byte deckkraft = 255)
    {
        for (int i = 0; i < anzahl; i++)
        {
            // Next(−spreizung, spreizung+1) gives a shift from −spreizung to +spreizung inclusive,
            // e.g. −12..12 for 12. A negative spreizung makes the lower bound exceed the upper,
            // and Random.Next throws.
            Color c = Abgewandelt(grund, z.Next(-spreizung, spreizung + 1), deckkraft);
            // The horizontal radius lies in [rMin, rMax). The vertical radius is 0.6..1.1 of it,
            // so dots come out slightly elliptical.
            double r = rMin + z.NextDouble() * (rMax - rMin);
            dc.DrawEllipse(Pinsel(c), null,
                P(bereich.X + z.NextDouble() * bereich.Width,
                  bereich.Y + z.NextDouble() * bereich.Height),
                r, r * (0.6 + z.NextDouble() * 0.5));
        }
    }

    /// <summary>Dunkle Randabschattung wie bei einer Kamera.</summary>
    static void Vignette(DrawingContext dc, byte staerke = 70)
    {
        // Radii of 0.78 are relative to the image box. The edge midpoints lie at 0.5/0.78 ≈ 0.64
        // of the gradient, just past the 0.62 stop, so they darken only slightly. The corners lie
        // at about 0.91, so they never reach the full alpha staerke.
        RadialGradientBrush b = new RadialGradientBrush
        {
            Center = P(0.5, 0.5),
            GradientOrigin = P(0.5, 0.5),
            RadiusX = 0.78, RadiusY = 0.78,
        };
        b.GradientStops.Add(new GradientStop(Rgb(0, 0, 0, 0), 0.62));
        b.GradientStops.Add(new GradientStop(Rgb(0, 0, 0, staerke), 1.0));
        b.Freeze();
        dc.DrawRectangle(b, null, new Rect(0, 0, Breite, Hoehe));
    }

    static void Schatten(DrawingContext dc, Rect r, double radius = 18,
        double versatzX = 10, double versatzY = 14, byte deckkraft = 24)
    {
        // Four rounded rectangles, each 4 px larger on every side with a 4 px larger radius. Their
        // translucent layers overlap, so the middle stacks all four (4 × deckkraft) and the rim
        // only one, giving a soft edge.
        for (int i = 0; i < 4; i++)
        {
            dc.DrawRoundedRectangle(Pinsel(0, 0, 0, deckkraft), null,
                new Rect(r.X + versatzX - i * 4, r.Y + versatzY - i * 4,
                    r.Width + i * 8, r.Height + i * 8),
                radius + i * 4, radius + i * 4);
        }
    }

    /// <summary>
    /// Haarriss: eine gezackte Linie mit dunklem Kern und hellerem Grat,
    /// dazu einige seitliche Äste.
    /// </summary>
    static void Riss(DrawingContext dc, Random z, Point von, Point bis, double dicke,
        Color farbe, int aeste = 2)
    {
        // The highlight is drawn first, shifted by (1.6,1.6), in white at alpha 80 and 0.7 of the
        // thickness. The dark core then covers it except for a thin bright seam.
        Point[] weg = Risspunkte(z, von, bis, 22);
        // Splitterlichter erst, danach der saubere dunkle Kern darüber.
        Linienzug(dc, Stift(Rgb(255, 255, 255, 80), dicke * 0.7),
            Enumerable.ToArray(weg.Select(p => p + new Vector(1.6, 1.6))));
        Linienzug(dc, Stift(farbe, dicke), weg);

        // The crack direction is normalized, so it only sets orientation. With von equal to bis
        // its length is zero and Normalize yields NaN.
        Vector richtung = bis - von;
        richtung.Normalize();
        for (int i = 0; i < aeste; i++)
        {
            // Branches start in the middle half of the path: with 20 points, Next(5,15) picks
            // index 5..14. Math.Max keeps the upper bound above the lower for short paths; with 2
            // points it gives Next(0,1), i.e. index 0.
            Point aB = weg[z.Next(weg.Length / 4, Math.Max(weg.Length / 4 + 1,
                weg.Length * 3 / 4))];
            // The perpendicular (−y,x) is flipped to either side at random. The branch end lies
            // 40..100 px forward and 30..90 px sideways from its start.
            Vector seite = new Vector(-richtung.Y, richtung.X)
                * (z.Next(2) == 0 ? -1 : 1);
            Point aEnde = aB + richtung * (40 + z.NextDouble() * 60)
                + seite * (30 + z.NextDouble() * 60);
            Linienzug(dc, Stift(farbe, dicke * 0.55), Risspunkte(z, aB, aEnde, 14));
        }
    }

    /// <summary>
    /// Unregelmäßiger Fleckumriss aus weichen Sinusschwingungen; die Punkte
    /// gehen auf Wunsch noch durch eine Abbildung.
    /// </summary>
    static Point[] Klecks(Random z, double mx, double my, double rx, double ry,
        Func<double, double, Point> abbildung = null, double unruhe = 0.22, int n = 72)
    {
        // Random phases of 0..6.3, about one full turn, so each call rotates the three wobbles
        // differently.
        double p1 = z.NextDouble() * 6.3, p2 = z.NextDouble() * 6.3,
               p3 = z.NextDouble() * 6.3;
        // Amplitudes are s1 in [0.5u, u), s2 in [0, 0.6u) and s3 in [0, 0.35u). Their sum stays
        // below 1.95u, so with the default 0.22 the scale keeps within about 0.57..1.43 and the
        // outline never folds through the center.
        double s1 = unruhe * (0.5 + z.NextDouble() * 0.5),
               s2 = unruhe * 0.6 * z.NextDouble(),
               s3 = unruhe * 0.35 * z.NextDouble();
        Point[] ring = new Point[n];
        for (int i = 0; i < n; i++)
        {
            // n points evenly around the ellipse: with n=72 they are 5° apart. Harmonics 2, 3 and
            // 5 give the outline its lobes.
            double winkel = i * Math.PI * 2 / n;
            double skala = 1.0
                + s1 * Math.Sin(2 * winkel + p1)
                + s2 * Math.Sin(3 * winkel + p2)
                + s3 * Math.Sin(5 * winkel + p3);
            double x = mx + Math.Cos(winkel) * rx * skala;
            double y = my + Math.Sin(winkel) * ry * skala;
            // Each point can be remapped, for example into another coordinate frame, before it is
            // stored. The ring is returned open; closing happens when it is drawn with Vieleck.
            ring[i] = abbildung != null ? abbildung(x, y) : P(x, y);
        }
        return ring;
    }

    /// <summary>Weiche radiale Füllung – für Tintenkleckse und Flecken.</summary>
    static RadialGradientBrush Fleckfuellung(Color innen, Color aussen)
    {
        // A radius of 0.55 instead of the default 0.5 puts the edge midpoints at 0.91 of the
        // gradient. Corners fall beyond 1.0 and are padded with the outer color.
        RadialGradientBrush b = new RadialGradientBrush(innen, aussen)
        {
            RadiusX = 0.55, RadiusY = 0.55
        };
        b.Freeze();
        return b;
    }
}
