/*
 * Draws three kinds of sample photos as WPF vector scenes: an accessory set chosen by an enum
 * value, a garden hedge before or after cutting, and a hand-drawn site sketch on grid paper. Each
 * public method passes a drawing lambda, a number and the seed to Rendern, runs that through
 * Bilder.Sta.Run, and returns the resulting BitmapSource. In the accessory and hedge scenes, a
 * Random seeded from saat supplies all variation. The same arguments therefore repeat the same
 * picture only while the order and count of random draws stay unchanged. The small point helpers
 * build perspective from a vanishing point and a ground plane.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Musterfotos für Screenshots und Tests: per Hand geometrische Szenen, mit fester Saat reproduzierbar.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>
    /// The typefaces are static readonly, so each is built once and shared by every call. Sans,
    /// SansFett and Schlicht use the same family and differ only in weight.
    /// </summary>
    private static readonly Typeface Mono = new(new FontFamily("Consolas"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.SemiBold, System.Windows.FontStretches.Normal);
    private static readonly Typeface Sans = new(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.SemiBold, System.Windows.FontStretches.Normal);
    private static readonly Typeface SansFett = new(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Bold, System.Windows.FontStretches.Normal);
    private static readonly Typeface Handschrift = new(new FontFamily("Segoe Print"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);
    private static readonly Typeface Schlicht = new(new FontFamily("Segoe UI"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal);

    /// <summary>
    /// Linear interpolation: t = 0 gives a, t = 1 gives b, and values outside 0..1 extrapolate
    /// along the same line. For a = (0,0), b = (10,20) and t = 0.25 the result is (2.5,5).
    /// </summary>
    internal static Point Zwischen(Point a, Point b, double t) => a + (b - a) * t;

    /// <summary>
    /// Moves a back-plane point outward along the ray from vanishing point vp by multiplying its
    /// distance from vp by 1 + 2.2·t. So t = 0 returns hinten unchanged and t = 1 lands 3.2 times
    /// as far out. Example: vp = (800,400), hinten = (900,400), t = 1 gives (1120,400).
    /// </summary>
    private static Point Perspektivisch(Point hinten, double t, Point vp)
    {
        return vp + (hinten - vp) * (1d + t * 2.2);
    }

    /// <summary>
    /// Uses the same ray scaling with a fixed factor of 3.6, slightly beyond the 3.2 that
    /// Perspektivisch reaches at t = 1.
    /// </summary>
    private static Point Vorgezogen(Point p, Point vp) => vp + (p - vp) * 3.6;
    /// <summary>
    /// Each edge helper first picks a point along one back edge, with quer or hoehe as the fraction
    /// between the two given corners. It then projects that point to depth t, so varying both
    /// parameters traces a grid on that face.
    /// </summary>
    private static Point Unterkante(double quer, double t, Point vp, Point bl, Point br) => Perspektivisch(Zwischen(bl, br, quer), t, vp);
    private static Point Oberkante(double quer, double t, Point vp, Point tl, Point tr) => Perspektivisch(Zwischen(tl, tr, quer), t, vp);
    private static Point LinkeKante(double hoehe, double t, Point vp, Point bl, Point tl) => Perspektivisch(Zwischen(bl, tl, hoehe), t, vp);
    private static Point RechteKante(double hoehe, double t, Point vp, Point br, Point tr) => Perspektivisch(Zwischen(br, tr, hoehe), t, vp);

    /// <summary>
    /// Turns step j of n into a depth t so that Perspektivisch's factor 1 + 2.2·t equals 1 / (1 −
    /// 0.6875·j/n). j = 0 gives 0 and j = n gives 1 (factor 3.2). The halfway step gives about
    /// 0.238 (factor about 1.52), so equal steps bunch toward the back.
    /// </summary>
    internal static double Tiefe(int j, int n) => (1d / (1d - (j * 0.6875) / n) - 1d) / 2.2;

    /// <summary>
    /// Maps ground coordinates to the image by dividing with t = 157 / (157 + y), which shrinks
    /// both the sideways spread around x = 800 and the rise above the baseline 1200. Example: y = 0
    /// gives (800 + 11.8·x, 1200). At y = 157, t = 0.5, so x is scaled by 5.9 and the image y is
    /// 1200 − 1500 = −300. As y grows, points approach (800, −1800).
    /// </summary>
    internal static Point Bodenpunkt(double x, double y)
    {
        var t = 157d / (157d + y);
        return P(800d + x * 11.8 * t, 1200d - (1d - t) * 3000d);
    }

    /// <summary>
    /// The corners (x0,y0), (x1,y0), (x1,y1), (x0,y1) go once around the rectangle, so joining them
    /// in sequence gives an outline that does not cross itself.
    /// </summary>
    internal static Point[] Bodenviereck(double x0, double y0, double x1, double y1) => new[] { Bodenpunkt(x0, y0), Bodenpunkt(x1, y0), Bodenpunkt(x1, y1), Bodenpunkt(x0, y1) };

    /// <summary>
    /// Draws a 26-wide vertical bar centred on x from von to bis, then a 44-wide collar starting 70
    /// below von, then a rounded griff-coloured handle reaching from 6 left of x to 64 right of it.
    /// bis must not lie above von, because WPF's Rect rejects a negative height.
    /// </summary>
    private static void Kupferrohr(double x, double von, double bis, System.Windows.Media.Color griff, DrawingContext dc, Brush kupfer)
    {
        dc.DrawRectangle(kupfer, null, new Rect(x - 13, von, 26, bis - von));
        dc.DrawRectangle(Verlauf(Rgb(184, 138, 60), Rgb(226, 190, 106), 0), null, new Rect(x - 22, von + 70, 44, 54));
        dc.DrawRoundedRectangle(Pinsel(griff), null, new Rect(x - 6, von + 62, 70, 20), 6, 6);
    }

    /// <summary>
    /// Turns a reading v between 0 and max into an angle in radians over a 270° sweep. v = 0 gives
    /// 225°, v = max/2 gives 90°, and v = max gives −45°.
    /// </summary>
    private static double Zeigerwinkel(double v, double max) => (225d - v / max * 270d) * Math.PI / 180d;

    /// <summary>
    /// Musterfoto eines Zubehörsatzes nach <paramref name="set"/>; mit <paramref name="unvollstaendig"/> fehlt ein Teil.
    /// </summary>
    public static BitmapSource Zubehoer(Zubehoerset set, int saat, bool unvollstaendig = false)
    {
        return Bilder.Sta.Run(() => Rendern(dc =>
        {
            // A fresh Random per call keeps the picture reproducible. Every later draw depends on
            // how many values earlier steps took, so adding a draw here shifts everything after
            // it.
            var rng = new Random(saat);
            // fach is passed by ref to each Kofferfach call, so whatever Kofferfach changes in it
            // carries over to the next slot.
            var fach = new Fachkontext { dc = dc };
            switch (set)
            {
                // The Fahrzeug background is a dark gradient with 14-wide darker stripes every 60
                // px from x = 20, drawn without any random draws.
                case Zubehoerset.Fahrzeug:
                    dc.DrawRectangle(Verlauf(Rgb(90, 94, 98), Rgb(66, 70, 74), 90), null, new Rect(0, 0, Breite, Hoehe));
                    for (var x = 20d; x < Breite; x += 60)
                        dc.DrawRectangle(Pinsel(54, 58, 62), null, new Rect(x, 0, 14, Hoehe));
                    break;
                // Every other set gets a brown gradient crossed by 40 translucent streaks. Each
                // streak takes three draws (height, thickness 2–5, end offset ±15), so this
                // background uses 120 values before the objects.
                default:
                    dc.DrawRectangle(Verlauf(Rgb(200, 162, 116), Rgb(170, 132, 88), 30), null, new Rect(0, 0, Breite, Hoehe));
                    for (var n = 0; n < 40; n++)
                    {
                        var y = rng.NextDouble() * Hoehe;
                        dc.DrawLine(Stift(Rgb(138, 98, 56, 60), 2 + rng.NextDouble() * 3, true), P(0, y), P(Breite, y + rng.NextDouble() * 30 - 15));
                    }
                    break;
            }

            switch (set)
            {
                case Zubehoerset.Fahrzeug:
                    // farben and nutzung are read with the same index i, so each needs at least
                    // five entries for the loop.
                    var farben = new[] { Rgb(46, 98, 200), Rgb(200, 46, 46), Rgb(46, 154, 78), Rgb(42, 42, 42), Rgb(224, 160, 30) };
                    var nutzung = new[] { "Wohnung", "Wohnung", "Wohnung", "Briefkasten", "Keller" };
                    for (var i = 0; i < 5; i++)
                    {
                        // Items sit 240 apart from x = 260 to 1220 and alternate between y = 330
                        // and 450. Their tilt grows from −12° to +12° in 6° steps, each rotated
                        // about the item's own centre.
                        var x = 260 + i * 240;
                        var y = 330 + (i % 2) * 120;
                        dc.PushTransform(new RotateTransform(-12 + i * 6, x, y));
                        // The translucent black copy is drawn first and offset 4 px right and down
                        // from the coloured head, so it appears as a shadow beneath it.
                        dc.DrawRoundedRectangle(Pinsel(0, 0, 0, 60), null, new Rect(x - 52, y - 52, 112, 112), 40, 40);
                        dc.DrawRoundedRectangle(Pinsel(farben[i]), null, new Rect(x - 56, y - 56, 112, 112), 40, 40);
                        dc.DrawEllipse(Verlauf(Rgb(200, 166, 114), Rgb(110, 92, 60), 90), null, P(x, y - 26), 14, 14);
                        // The closed outline runs down the right side to the tip and back up the
                        // left side, stepping in and out by 8 to 22 px to form a notched edge.
                        var geometry = Vieleck(
                        [
                            P(x - 22, y + 56), P(x + 22, y + 56), P(x + 22, y + 320), P(x + 6, y + 340),
                            P(x - 14, y + 320), P(x - 8, y + 290), P(x - 22, y + 280), P(x - 10, y + 250),
                            P(x - 22, y + 230), P(x - 8, y + 200), P(x - 22, y + 180),
                        ], true);
                        dc.DrawGeometry(Verlauf(Rgb(232, 236, 240), Rgb(154, 160, 166), 0), Stift(Rgb(106, 112, 118), 2, true), geometry);
                        // Popping the rotation before the line and label keeps both upright. The
                        // line runs from just below the unrotated centre to the label's top middle
                        // (X + 85 is half of its 170 width).
                        dc.Pop();
                        // Labels alternate between y = 760 and 800, following the same i % 2
                        // pattern as the items above them.
                        var etiketten = new Rect(x - 70, 760 + (i % 2) * 40, 170, 76);
                        dc.DrawLine(Stift(Rgb(232, 228, 216), 3, true), P(x, y - 20), P(etiketten.X + 85, etiketten.Y));
                        dc.DrawRectangle(Pinsel(242, 234, 210), Stift(Rgb(184, 168, 134), 2, false), etiketten);
                        Text(dc, nutzung[i], etiketten.X + 85, etiketten.Y + 18, 26, Pinsel(42, 46, 52), Handschrift, true);
                    }

                    break;
                // Both case labels share this body: lid and lower shell with a shadow, inner
                // panels inset with Erweitert(…, −26), and a grained lower panel. Only after that
                // does set choose the contents.
                case Zubehoerset.Werkzeugkoffer:
                case Zubehoerset.Messgeraet:
                    var deckel = new Rect(260, 60, 1080, 330);
                    var unterteil = new Rect(260, 400, 1080, 700);
                    Schatten(dc, unterteil, 30, 10, 14, 24);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(74, 80, 86), Rgb(48, 52, 56), 90), null, deckel, 30, 30);
                    dc.DrawRoundedRectangle(Pinsel(42, 44, 46), null, Erweitert(deckel, -26), 16, 16);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(74, 80, 86), Rgb(48, 52, 56), 90), null, unterteil, 30, 30);
                    var polster = Erweitert(unterteil, -26);
                    dc.DrawRoundedRectangle(Pinsel(38, 40, 42), null, polster, 16, 16);
                    Koernung(dc, rng, polster, 2000, Rgb(48, 50, 52), 8, 1.0, 2.0, 200);

                    // Each object comes right after a Kofferfach call with its slot rectangle, and
                    // the object's shapes are drawn after that call.
                    if (set == Zubehoerset.Werkzeugkoffer)
                    {
                        var koffer = new Rect(330, 470, 720, 280);
                        Kofferfach(koffer, ref fach);
                        dc.DrawRoundedRectangle(Verlauf(Rgb(85, 91, 98), Rgb(42, 46, 51), 90), null, new Rect(560, 500, 360, 170), 34, 34);
                        dc.DrawRoundedRectangle(Verlauf(Rgb(206, 186, 144), Rgb(176, 154, 110), 90), null, new Rect(590, 510, 300, 34), 12, 12);
                        dc.DrawRectangle(Verlauf(Rgb(160, 166, 172), Rgb(94, 100, 106), 90), null, new Rect(440, 530, 130, 110));
                        dc.DrawRoundedRectangle(Pinsel(26, 28, 30), null, new Rect(360, 550, 90, 70), 10, 10);
                        dc.DrawLine(Stift(Rgb(34, 36, 38), 50, true), P(950, 560), P(1010, 720));

                        var schneidbalken = new Rect(1080, 470, 210, 120);
                        Kofferfach(schneidbalken, ref fach);
                        dc.DrawLine(Stift(Rgb(30, 32, 34), 40, true), P(1110, 530), P(1260, 530));

                        // There are two long slots at y = 800 and 900; the first object ends in a
                        // triangular tip, the second in a rectangular block. When unvollstaendig
                        // is set, only the first object is skipped, while its slot is still passed
                        // to Kofferfach. Only this branch reads unvollstaendig.
                        foreach (var (y, verrostet) in new[] { (800d, true), (900d, false) })
                        {
                            Kofferfach(new Rect(330, y, 640, 70), ref fach);
                            if (!(verrostet && unvollstaendig))
                            {
                                dc.DrawRectangle(Verlauf(Rgb(200, 206, 212), Rgb(122, 128, 134), 90), null, new Rect(360, y + 20, 520, 30));
                                if (verrostet)
                                    Flaeche(dc, Pinsel(168, 174, 180), null, [P(880, y + 20), P(940, y + 35), P(880, y + 50)]);
                                else
                                    dc.DrawRectangle(Pinsel(168, 174, 180), null, new Rect(880, y + 14, 60, 42));
                            }
                        }

                        // Four slots 64 apart, each 44 wide and 400 tall, hold rods that shorten
                        // by 40 each: 300, 260, 220 and 180 px.
                        var leuchte = new[] { 1020, 1084, 1148, 1212 };
                        for (var i = 0; i < 4; i++)
                        {
                            Kofferfach(new Rect(leuchte[i], 640, 44, 400), ref fach);
                            dc.DrawRectangle(Verlauf(Rgb(200, 206, 212), Rgb(122, 128, 134), 0), null, new Rect(leuchte[i] + 14, 660, 16, 300 - i * 40));
                        }
                    }
                    else
                    {
                        // The Messgeraet contents are a body with a display and round dial, two
                        // looped leads in red and black, a slot with two red plug shapes, and an
                        // instruction card.
                        var holz = new Rect(330, 470, 380, 560);
                        Kofferfach(holz, ref fach);
                        dc.DrawRoundedRectangle(Verlauf(Rgb(80, 86, 92), Rgb(54, 59, 64), 90), null, new Rect(350, 490, 340, 520), 40, 40);
                        dc.DrawRectangle(Verlauf(Rgb(194, 204, 178), Rgb(164, 174, 150), 90), null, new Rect(400, 540, 240, 130));
                        dc.DrawEllipse(Pinsel(30, 34, 38), Stift(Rgb(106, 112, 118), 3, true), P(520, 820), 90, 90);
                        // Each lead slot starts 30 above y and is 100 tall. The loop is an ellipse
                        // 440 wide centred at x = 1020, 20 below y, and the thick short stroke
                        // from 800 to 880 at the same height is its end.
                        foreach (var (farbe, y) in new[] { (Rgb(192, 34, 34), 520d), (Rgb(26, 26, 26), 640d) })
                        {
                            Kofferfach(new Rect(760, y - 30, 520, 100), ref fach);
                            dc.DrawEllipse(null, Stift(farbe, 14, true), P(1020, y + 20), 220, 34);
                            dc.DrawLine(Stift(farbe, 26, true), P(800, y + 20), P(880, y + 20));
                        }

                        Kofferfach(new Rect(760, 790, 240, 120), ref fach);
                        foreach (var x in new[] { 800, 900 })
                            Flaeche(dc, Pinsel(192, 34, 34), null, [P(x, 820), P(x + 70, 840), P(x + 70, 880), P(x, 900)]);

                        dc.DrawRectangle(Pinsel(248, 248, 244), Stift(Rgb(192, 192, 188), 2, false), new Rect(1030, 790, 250, 230));
                        Text(dc, "Anleitung", 1050, 810, 30, System.Windows.Media.Brushes.Black, SansFett);
                        Text(dc, "(Muster)", 1050, 850, 26, System.Windows.Media.Brushes.Black, Sans);
                    }

                    break;
                // Any other set draws a red triangle outline, a pale box with a green rectangle
                // and white cross, an orange block with two pale bands, and a dark block with a
                // disk and rings. Both cross bars centre on (880, 340), the middle of the green
                // rectangle: the vertical bar is 865–895 by 280–400 and the horizontal bar is
                // 840–920 by 325–355.
                default:
                    Flaeche(dc, null, Stift(Rgb(208, 30, 30), 34, true), [P(360, 260), P(560, 600), P(160, 600)]);
                    Schatten(dc, new Rect(700, 220, 360, 240), 16, 10, 14, 24);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(244, 244, 242), Rgb(216, 218, 216), 90), null, new Rect(700, 220, 360, 240), 16, 16);
                    dc.DrawRectangle(Pinsel(46, 142, 74), null, new Rect(830, 260, 100, 160));
                    dc.DrawRectangle(Pinsel(255, 255, 255), null, new Rect(865, 280, 30, 120));
                    dc.DrawRectangle(Pinsel(255, 255, 255), null, new Rect(840, 325, 80, 30));
                    dc.DrawRoundedRectangle(Verlauf(Rgb(242, 122, 30), Rgb(208, 90, 16), 90), null, new Rect(200, 720, 420, 300), 20, 20);
                    foreach (var y in new[] { 790d, 900d })
                        dc.DrawRectangle(Pinsel(224, 228, 232), null, new Rect(200, y, 420, 34));
                    dc.DrawRoundedRectangle(Pinsel(30, 32, 34), null, new Rect(760, 640, 320, 220), 20, 20);
                    dc.DrawEllipse(Pinsel(58, 62, 66), null, P(920, 750), 60, 60);
                    // Each ring moves 8 px down and shrinks by 6 horizontally and 4 vertically, so
                    // the five strokes overlap into one thick stack.
                    for (var ring = 0; ring < 5; ring++)
                        dc.DrawEllipse(null, Stift(Rgb(30, 32, 34), 20, true), P(1300, 520 + ring * 8), 160 - ring * 6, 110 - ring * 4);
                    break;
            }
            // Vignette is called last, so whatever it draws lies over every object, labels
            // included.
            Vignette(dc, 60);
        }, 7, saat));
    }

    /// <summary>
    /// Gartenszene mit Hecke, wahlweise frisch geschnitten, um <paramref name="versatz"/> seitlich verschoben.
    /// </summary>
    public static BitmapSource Hecke(bool geschnitten, int saat, double versatz = 0)
    {
        return Bilder.Sta.Run(() => Rendern(dc =>
        {
            // The cut and uncut variants draw different amounts before the leaves: the wavy top
            // takes 61 values and the flat top none. So the same seed gives different leaf
            // patterns in the two variants.
            var rng = new Random(saat);
            // Everything up to the final matching Pop is shifted by versatz. The vignette comes
            // after that Pop and stays fixed. The shapes also reach left to x = −400.
            dc.PushTransform(new TranslateTransform(versatz, 0));
            dc.DrawRectangle(Verlauf(Rgb(168, 200, 228), Rgb(228, 238, 244), 90), null, new Rect(-400, 0, 2400, 420));
            dc.DrawRectangle(Verlauf(Rgb(228, 216, 194), Rgb(208, 196, 174), 0), null, new Rect(-400, 40, 900, 400));
            dc.DrawRectangle(Verlauf(Rgb(138, 60, 38), Rgb(106, 44, 28), 90), null, new Rect(-400, 0, 900, 50));
            dc.DrawRectangle(Verlauf(Rgb(86, 102, 118), Rgb(150, 168, 184), 70), null, new Rect(120, 140, 160, 160));
            // Fourteen bushes are placed 100 apart from x = 600. Arguments are evaluated left to
            // right, so each bush draws its colour shift (−14..13), then its x jitter (0..39),
            // then its height jitter (0..79).
            for (var i = 0; i < 14; i++)
                dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(78, 110, 70), rng.Next(-14, 14))), null, P(600 + i * 100 + rng.Next(40), 330 - rng.Next(80)), 90, 120);
            dc.DrawRectangle(Verlauf(Rgb(110, 154, 74), Rgb(78, 126, 52), 90), null, new Rect(-400, 860, 2400, 340));
            Koernung(dc, rng, new Rect(-400, 860, 2400, 340), 6000, Rgb(94, 140, 64), 20, 1.0, 2.4, 200);
            dc.DrawRectangle(Pinsel(176, 172, 164), null, new Rect(-400, 852, 2400, 18));

            // The outline starts and ends at ground height y = 860 on either side, with the top in
            // between.
            var kante = new List<Point> { P(-400, 860) };
            // The cut top is flat at y = 400. The uncut top samples every 40 px from −400 to 2000
            // (61 points) at 340 + 40·sin(x/130) plus up to 50 px of noise, so it wanders between
            // about 300 and 430.
            if (geschnitten)
            {
                kante.Add(P(-400, 400));
                kante.Add(P(2000, 400));
            }
            else
                for (var x = -400.0; x <= 2000; x += 40)
                    kante.Add(P(x, 340 + 40 * Math.Sin(x / 130) + rng.NextDouble() * 50));
            kante.Add(P(2000, 860));
            var hecke = Vieleck(kante, true);
            dc.DrawGeometry(Verlauf(Rgb(78, 122, 54), Rgb(46, 78, 34), 90), null, hecke);
            // The clip keeps the 9000 leaves inside the hedge even though they are scattered over
            // the whole box from y = 300 to 870. The next Pop removes only this clip.
            dc.PushClip(hecke);
            for (var i = 0; i < 9000; i++)
            {
                var x = -400 + rng.NextDouble() * 2400;
                var y = 300 + rng.NextDouble() * 570;
                // Leaves darken with depth: besides a random shift of −26..25, (y − 300)/20 is
                // subtracted and truncated. That gives 14 at y = 580 and 28 at the bottom (570/20
                // = 28.5).
                var helligkeit = rng.Next(-26, 26) - (int)((y - 300) / 20);
                dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(86, 134, 60), helligkeit)), null, P(x, y), 5 + rng.NextDouble() * 5, 3 + rng.NextDouble() * 3);
            }
            // A faint band 40 px tall, still inside the clip, lightens the flat top of the cut
            // hedge.
            if (geschnitten)
                dc.DrawRectangle(Pinsel(255, 255, 224, 40), null, new Rect(-400, 400, 2400, 40));
            dc.Pop();
            // In the uncut variant, 60 shoots rise outside the clip from bases at y 360–400. Each
            // is 90–210 px tall and leans up to 30 px either way.
            if (!geschnitten)
                for (var grashalm = 0; grashalm < 60; grashalm++)
                {
                    var x = -400 + rng.NextDouble() * 2400;
                    var boden = 360 + rng.NextDouble() * 40;
                    var spitze = P(x + rng.NextDouble() * 60 - 30, boden - 90 - rng.NextDouble() * 120);
                    dc.DrawLine(Stift(Rgb(90, 74, 46), 3, true), P(x, boden), spitze);
                    // Leaves sit at 0/6 to 5/6 along each shoot, alternating 7 px right and left,
                    // so none lands on the tip.
                    for (var seg = 0; seg < 6; seg++)
                    {
                        var stelle = P(x + (spitze.X - x) * seg / 6, boden + (spitze.Y - boden) * seg / 6);
                        dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(102, 150, 70), rng.Next(-20, 20))), null, stelle + new Vector(seg % 2 == 0 ? 7 : -7, 0), 7, 4);
                    }
                }
            // The post and sign are drawn after the hedge, so they lie in front of it.
            dc.DrawRectangle(Verlauf(Rgb(58, 62, 66), Rgb(34, 38, 42), 0), null, new Rect(1180, 620, 34, 300));
            dc.DrawRoundedRectangle(Verlauf(Rgb(244, 244, 236), Rgb(200, 200, 192), 90), Stift(Rgb(34, 38, 42), 4, true), new Rect(1150, 560, 94, 80), 10, 10);
            // Cut variant only: 30 clippings are scattered on the lawn between y = 900 and 1100.
            if (geschnitten)
                for (var i = 0; i < 30; i++)
                    dc.DrawEllipse(Pinsel(110, 160, 72), null, P(300 + rng.NextDouble() * 1000, 900 + rng.NextDouble() * 200), 5, 3);
            // This Pop removes the translation from the start; the earlier one removed the clip,
            // so the pushes and pops must stay nested in this order.
            dc.Pop();
            Vignette(dc, 55);
        }, 8, saat));
    }

    /// <summary>Eine schematische Lageskizze auf Rasterpapier.</summary>
    public static BitmapSource Hofskizze(int saat)
    {
        // No Random is created here. saat only goes to Rendern along with 3, and the sketch itself
        // is fixed.
        return Bilder.Sta.Run(() => Rendern(dc =>
        {
            dc.DrawRectangle(Pinsel(251, 250, 245), null, new Rect(0, 0, Breite, Hoehe));
            // The 50 px grid is drawn before any ink, so every line and label lies on top of it.
            var gitter = Stift(Rgb(214, 228, 240), 1.5, false);
            for (var x = 0; x < Breite; x += 50)
                dc.DrawLine(gitter, P(x, 0), P(x, Hoehe));
            for (var y = 0; y < Hoehe; y += 50)
                dc.DrawLine(gitter, P(0, y), P(Breite, y));

            // Lines and labels share one ink colour. The marker circle is filled white to cover
            // the grid beneath it.
            var tinte = Stift(Rgb(31, 41, 55), 5, true);
            var tintenpinsel = Pinsel(31, 41, 55);
            dc.DrawRectangle(null, tinte, new Rect(120, 160, 520, 420));
            Text(dc, "Wohnhaus Nr. 7", 230, 340, 42, tintenpinsel, Handschrift);
            dc.DrawRectangle(null, tinte, new Rect(1040, 160, 360, 300));
            Text(dc, "Garage", 1150, 280, 42, tintenpinsel, Handschrift);
            dc.DrawLine(tinte, P(80, 980), P(1520, 980));
            Text(dc, "Gehweg / Musterstraße", 560, 1000, 40, tintenpinsel, Handschrift);
            dc.DrawEllipse(System.Windows.Media.Brushes.White, tinte, P(760, 520), 28, 28);
            Text(dc, "RS 1", 720, 560, 34, tintenpinsel, Handschrift);

            var rot = Stift(Rgb(185, 28, 28), 6, true);
            // WPF scales dash values by pen thickness, so [3, 2] on a 6 px pen gives 18 px dashes
            // and 12 px gaps. Freeze makes the pen immutable.
            var gestrichelt = new Pen(Pinsel(185, 28, 28), 6) { DashStyle = new System.Windows.Media.DashStyle([3, 2], 0) };
            gestrichelt.Freeze();
            // The dashed path runs from the bottom of the marker circle (760, 520 + 28) to the
            // cross at (980, 820), then straight down to the street line at y = 980.
            dc.DrawLine(gestrichelt, P(760, 548), P(980, 820));
            dc.DrawLine(gestrichelt, P(980, 820), P(980, 980));
            // Two strokes with arms of ±25 around (980, 820) form the cross labelled O-2 to its
            // right.
            dc.DrawLine(rot, P(955, 795), P(1005, 845));
            dc.DrawLine(rot, P(1005, 795), P(955, 845));
            Text(dc, "O-2", 1020, 790, 40, Pinsel(185, 28, 28), Handschrift);

            // Dimension lines are drawing only: the labels are fixed strings and no length is
            // computed from the coordinates. The vertical line spans 470–790 with 20-wide end
            // ticks.
            var mass = Stift(Rgb(55, 65, 81), 3, true);
            dc.DrawLine(mass, P(1040, 470), P(1040, 790));
            dc.DrawLine(mass, P(1030, 470), P(1050, 470));
            dc.DrawLine(mass, P(1030, 790), P(1050, 790));
            Text(dc, "3,20 m", 1060, 600, 34, tintenpinsel, Handschrift);
            dc.DrawLine(mass, P(640, 820), P(950, 820));
            dc.DrawLine(mass, P(640, 810), P(640, 830));
            Text(dc, "1,40 m", 720, 830, 34, tintenpinsel, Handschrift);

            // Norstrich.
            dc.DrawLine(tinte, P(1460, 1040), P(1460, 900));
            // Two barbs from the tip at (1460, 900) back to y = 950 form the arrowhead, and the N
            // is placed above it.
            dc.DrawLine(tinte, P(1460, 900), P(1430, 950));
            dc.DrawLine(tinte, P(1460, 900), P(1490, 950));
            Text(dc, "N", 1446, 850, 40, tintenpinsel, SansFett);

            // The title is placed at the top left, clear of the other drawings.
            Text(dc, "Skizze, nicht maßstäblich (fiktiv)", 60, 40, 36, tintenpinsel, Sans);
        }, 3, saat));
    }
}
