/*
 * Draws a seeded illustration of an interior wall corner (two walls, a plank floor, skirting
 * boards and a socket) and paints one wall finding over it, all as vector drawing inside the
 * Rendern callback run through Sta.Run. The random details follow from saat through two separate
 * generators, one for the plaster grain and one for the finding's irregular shapes. With nah, a
 * twofold zoom centred on the finding wraps every stage up to the vignette. With zollstock, a
 * folding rule is added near the finding. Each push onto the drawing context is popped before the
 * next stage begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Bestandsaufnahme-Musterbilder: gezeichnete Illustrationen aus reiner WPF-Geometrie.
/// Die Saat legt die Zufallsdetails fest; Zollstock und Nahansicht schalten die
/// passende Zutat an bzw. holen den Befund heran. Gezeichnet wird auf dem STA-Thread.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>Eine Innenwand in warmem Lichteinfall, der Befund aufgemalt.</summary>
    public static BitmapSource Innenwand(Wandbefund befund, int saat, bool zollstock = false, bool nah = false)
        => Bilder.Sta.Run(() => Musterbilder.Rendern(dc =>
        {
            // rnd feeds only the wall grain and kleckser feeds only the finding. Because the
            // streams are separate, the 2600 grain draws never shift the finding's shapes. For
            // example, saat 3 gives kleckser the seed 44.
            var rnd = new Random(saat);
            var kleckser = new Random(saat * 13 + 5);
            // Befund-Blickpunkt: Zentrum der Nahansicht.
            var blick = befund switch
            {
                Wandbefund.Feuchtefleck or Wandbefund.FeuchteAbgetrocknet => P(520, 330),
                Wandbefund.Putzschaden => P(830, 620),
                Wandbefund.Wasserrand => P(980, 950),
                Wandbefund.Duebelloecher => P(860, 480),
                _ => P(920, 440)
            };
            // Scaling by 2 about blick keeps blick fixed and doubles distances from it. With
            // Putzschaden, blick is (830, 620), so (880, 620) is drawn at (930, 620). The matching
            // Pop is the one under the same flag near the end.
            if (nah)
                dc.PushTransform(new ScaleTransform(2, 2, blick.X, blick.Y));
            // Neutralhintergrund außerhalb des Raums
            dc.DrawRectangle(Pinsel(243, 242, 239), null, new Rect(-600, -600, 2800, 2400));

            // Linke Wand (steigt nach links oben) — kühler im Schatten
            Flaeche(dc, Verlauf(Rgb(204, 199, 189), Rgb(191, 186, 176), 0),
                null, P(-600, -100), P(300, 120), P(300, 1012), P(-600, 1330));
            // Rechte Wand (steigt nach rechts oben)
            Flaeche(dc, Verlauf(Rgb(238, 235, 229), Rgb(216, 212, 204), 0),
                null, P(300, 120), P(2200, 88), P(2200, 1044), P(300, 1012));
            // warmes Putzkorn
            Koernung(dc, rnd, new Rect(300, 100, 1900, 930), 2600,
                Rgb(228, 224, 216), 7, 1.0, 2.4, deckkraft: 110);

            // Raumkanten
            dc.DrawLine(Stift(Rgb(180, 175, 165), 3), P(300, 120), P(300, 1012));
            // The two ceiling edges use a lighter, thinner pen than the vertical corner edge.
            dc.DrawLine(Stift(Rgb(210, 207, 200), 2), P(300, 120), P(2200, 88));
            dc.DrawLine(Stift(Rgb(210, 207, 200), 2), P(300, 120), P(-600, -100));

            // Boden mit Perspektivdielen
            Flaeche(dc, Verlauf(Rgb(188, 147, 96), Rgb(154, 114, 69), 90),
                null, P(-600, 1330), P(300, 1046), P(2200, 1078), P(2200, 1900), P(-600, 1900));
            // Floor boards get spacing that grows with i, so the lines spread apart toward the
            // viewer. For i = 1, t is 1063.6 and for i = 13, t is 1524.4. Each line runs from t +
            // 300 − 8i at the left to t + 36 at the right.
            for (var i = 1; i < 14; i++)
            {
                double t = 1046 + i * 16 + i * i * 1.6;
                dc.DrawLine(Stift(Rgb(122, 86, 48, 110), 2), P(-600, t + 300 - i * 8), P(2200, t + 36));
            }
            // Sockelleiste
            Flaeche(dc, Pinsel(247, 246, 242), Stift(Rgb(214, 212, 205), 1), P(300, 1012), P(2200, 1044), P(2200, 1078), P(300, 1046));
            // Sockelleiste links
            Flaeche(dc, Pinsel(225, 223, 216), null, P(-600, 1296), P(300, 1012), P(300, 1046), P(-600, 1330));
            // Steckdose
            Steckdose(dc, P(1250, 880), 92, 0, false);

            // A finding value not listed below draws nothing here, and the focal point falls back
            // to (920, 440).
            switch (befund)
            {
                case Wandbefund.Riss:
                    Riss(dc, kleckser, P(870, 118), P(990, 760), 3.5, Rgb(90, 84, 74), 2);
                    break;
                case Wandbefund.RissMitGipsmarke:
                    Riss(dc, kleckser, P(870, 118), P(990, 760), 3.5, Rgb(90, 84, 74), 2);
                    // The gauge mark is rotated by −12° about its own centre. The darker rectangle
                    // sits 6 px right and below the mark, so it reads as a shadow. The Pop ends
                    // this rotation before the text, which TextGedreht rotates itself.
                    dc.PushTransform(new RotateTransform(-12, 935, 445));
                    dc.DrawRectangle(Pinsel(0, 0, 0, 35), null, new Rect(868, 428, 150, 46));
                    dc.DrawRectangle(Verlauf(Rgb(247, 246, 241), Rgb(230, 228, 221), 90),
                        Stift(Rgb(199, 195, 185), 1.5), new Rect(862, 422, 150, 46));
                    dc.Pop();
                    var gips = Pinsel(78, 80, 85, 230);
                    TextGedreht(dc, "GM 1", 1030, 378, 30, gips, Handschrift, -8);
                    TextGedreht(dc, "01.12.26", 1030, 418, 30, gips, Handschrift, -8);
                    break;
                case Wandbefund.Feuchtefleck or Wandbefund.FeuchteAbgetrocknet:
                    // Both damp findings share one shape, and frisch only raises the alpha of fill
                    // and outline. The fill alphas are 95 and 45 when fresh and 22 and 10 when
                    // dried.
                    bool frisch = befund == Wandbefund.Feuchtefleck;
                    var form = Klecks(kleckser, 500, 300, 240, 175, null, 0.2);
                    var innen = Fleckfuellung(Rgb(154, 134, 96, frisch ? (byte)95 : (byte)22), Rgb(181, 158, 114, frisch ? (byte)45 : (byte)10));
                    // The clip keeps the blot and the dots inside the wall rectangle from x 300 to
                    // 2200 and y 118 to 1018.
                    dc.PushClip(new RectangleGeometry(new Rect(300, 118, 1900, 900)));
                    dc.DrawGeometry(innen, Stift(Rgb(138, 114, 76, frisch ? (byte)150 : (byte)70), 5, rund: true),
                        Vieleck(form, true));
                    // The inner ring is the same outline pulled 72 % toward (500, 300), so (740,
                    // 300) becomes (672.8, 300).
                    dc.DrawGeometry(null, Stift(Rgb(138, 114, 76, frisch ? (byte)70 : (byte)30), 3, rund: true),
                        Vieleck(form.Select(p => P(500 + (p.X - 500) * 0.72, 300 + (p.Y - 300) * 0.72)).ToArray(), true));
                    // The 90 dark speckles of a fresh damp patch cluster near the corner, with x
                    // between 306 and 456 and y between 124 and 294.
                    if (frisch)
                        for (int i = 0; i < 90; i++)
                            dc.DrawEllipse(Pinsel(46, 44, 38, (byte)(80 + kleckser.Next(90))), null,
                                P(306 + kleckser.NextDouble() * 150, 124 + kleckser.NextDouble() * 170),
                                1 + kleckser.NextDouble() * 2.6, 1 + kleckser.NextDouble() * 2.2);
                    dc.Pop();
                    break;
                case Wandbefund.Putzschaden:
                    var loch = new List<Point>();
                    for (int i = 0; i < 22; i++)
                    {
                        // There are 22 points evenly spaced by angle, each with a radius of 120 to
                        // 170. That radius is stretched 1.4 horizontally and 0.85 vertically,
                        // giving an irregular flat hole around (830, 620).
                        double a = i * Math.PI * 2 / 22, r = 120 + kleckser.NextDouble() * 50;
                        loch.Add(P(830 + Math.Cos(a) * r * 1.4, 620 + Math.Sin(a) * r * 0.85));
                    }
                    var fg = Vieleck(loch, true);
                    dc.DrawGeometry(Pinsel(142, 88, 68), null, fg);
                    // Inside the hole clip, courses are 34 px high. Vertical joints shift by 60 on
                    // every other course, giving an offset brick bond, and grain is added before
                    // the clip is popped.
                    dc.PushClip(fg);
                    for (int i = 0; i < 10; i++)
                    {
                        double y = 480 + i * 34;
                        dc.DrawLine(Stift(Rgb(201, 194, 180), 7), P(600, y), P(1080, y));
                        for (double x = 560 + (i % 2) * 60; x < 1100; x += 120)
                            dc.DrawLine(Stift(Rgb(201, 194, 180), 6), P(x, y), P(x, y + 34));
                    }
                    Koernung(dc, kleckser, new Rect(620, 480, 440, 300), 500, Rgb(154, 98, 76), 20, 1, 3.0, deckkraft: 200);
                    dc.Pop();
                    // A wide translucent dark edge goes down first, and then a thin light rim is
                    // drawn over it along the same outline.
                    dc.DrawGeometry(null, Stift(Rgb(0, 0, 0, 70), 9, rund: true), fg);
                    dc.DrawGeometry(null, Stift(Rgb(250, 248, 242), 4, rund: true), fg);
                    // Fourteen debris chips lie on the floor just below the skirting, with y from
                    // 1056 to 1106. Each chip is a quadrilateral scaled by s, which runs from 8 to
                    // 26.
                    for (int i = 0; i < 14; i++)
                    {
                        double x = 700 + kleckser.NextDouble() * 320, y = 1056 + kleckser.NextDouble() * 50;
                        double s = 8 + kleckser.NextDouble() * 18;
                        Flaeche(dc, Pinsel(232, 229, 222), Stift(Rgb(156, 152, 142), 1),
                            P(x, y), P(x + s, y - s * 0.4), P(x + s * 1.3, y + s * 0.3), P(x + s * 0.3, y + s * 0.5));
                    }
                    break;
                case Wandbefund.Duebelloecher:
                    // The five dowel holes sit at fixed positions and use no randomness.
                    foreach (var (xx, yy) in new[] { (640.0, 420.0), (712.0, 421.0), (1040.0, 380.0), (1112.0, 382.0), (820.0, 640.0) })
                    {
                        dc.DrawEllipse(Pinsel(201, 196, 185, 140), null, P(xx, yy), 13, 11);
                        dc.DrawEllipse(Pinsel(58, 53, 46), null, P(xx, yy), 5.5, 5.5);
                    }
                    break;
                case Wandbefund.Wasserrand:
                    // The polygon starts at the skirting's top-left corner and follows a wavy line
                    // sampled every 30 px, so the last sample is at x 2190. The line rises about
                    // 0.016 per px minus noise and a sine wobble, and it closes at (2200, 1044).
                    var lappen = new List<Point> { P(300, 1012) };
                    for (double x = 300; x <= 2200; x += 30)
                        lappen.Add(P(x, 958 + (x - 300) * 0.016 - kleckser.NextDouble() * 10 - 6 * Math.Sin(x / 60)));
                    lappen.Add(P(2200, 1044));
                    dc.DrawGeometry(Verlauf(Rgb(140, 122, 92, 40), Rgb(110, 94, 68, 90), 90), null, Vieleck(lappen, true));
                    dc.DrawGeometry(null, Stift(Rgb(122, 99, 64, 170), 3.5, rund: true),
                        Vieleck(lappen.Skip(1).Take(lappen.Count - 2).ToArray(), false));
                    break;
            }

            // The rule is placed according to the finding. Wasserrand uses 1110, 1059 with −90 and
            // 40. The damp findings use 380, 640, and all other findings use 720, 830, each with
            // 100 as the last argument. The cast to Action gives the conditional a type so it can
            // be invoked at once.
            if (zollstock)
                (befund == Wandbefund.Wasserrand
                    ? (Action)(() => Zollstock(dc, 1110, 1059, -90, 0, 40))
                    : () => Zollstock(dc, befund is Wandbefund.Feuchtefleck or Wandbefund.FeuchteAbgetrocknet ? 380 : 720,
                        befund is Wandbefund.Feuchtefleck or Wandbefund.FeuchteAbgetrocknet ? 640 : 830, 0, 0, 100))();
            // This is guarded by the same flag as the push, so pushes and pops stay balanced and
            // the vignette is drawn unscaled over the whole frame.
            if (nah)
                dc.Pop();
            Vignette(dc, 55);
        }, 6, saat));
}
