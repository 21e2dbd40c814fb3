/*
 * Draws synthetic vehicle photos on a 1600×1200 canvas, each produced through Bilder.Sta.Run and
 * Rendern. Fahrzeugdetail picks one of three scenes from the view value. Kleintransporter draws a
 * van front with a licence plate and returns the bitmap together with the plate's area as
 * fractions of the canvas. Every Random is seeded from saat, so the same seed reproduces the same
 * image. Because random values are taken in a fixed order, inserting or reordering any call that
 * takes values from rnd changes every later shape.
 */
using System;
using System.Windows;
using System.Windows.Media;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using WpfBitmap = System.Windows.Media.Imaging.BitmapSource;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Musterbilder
{
    /// <summary>
    /// Returns one of three scenes: the Uebersicht layout, the KratzerTuer close-up, or a grained
    /// surface with scratches and a crack for any other view. A vignette is applied last in every
    /// case.
    /// </summary>
    public static System.Windows.Media.Imaging.BitmapSource Fahrzeugdetail(Fahrzeugansicht ansicht, int saat)
    {
        return Bilder.Sta.Run(() => Rendern(dc =>
        {
            // In this branch, only the Koernung call at the grain step takes values from rnd. The
            // other two branches take values inside their loops.
            var rnd = new Random(saat);
            if (ansicht == Fahrzeugansicht.Uebersicht)
            {
                dc.DrawRectangle(Verlauf(Rgb(42, 44, 48, 255), Rgb(26, 28, 30, 255), 90), null,
                    new Rect(0, 0, 1600, 1200));
                Flaeche(dc, Verlauf(Rgb(196, 210, 220, 255), Rgb(142, 156, 168, 255), 90), null, P(380, 0), P(1600, 0), P(1600, 200), P(560, 250));
                Flaeche(dc, Pinsel(255, 255, 255, 40), null, P(900, 0), P(1100, 0), P(800, 230), P(640, 240));
                Flaeche(dc, Verlauf(Rgb(58, 60, 64, 255), Rgb(34, 36, 40, 255), 90), null, P(260, 260), P(1600, 190), P(1600, 500), P(260, 560));
                foreach (var rx in new[] { 1260.0, 1420.0 })
                    dc.DrawRoundedRectangle(Pinsel(20, 22, 24, 255), Stift(Rgb(90, 94, 100, 255), 3, true), new Rect(rx, 290, 120, 60), 10, 10);
                dc.DrawRoundedRectangle(Pinsel(16, 18, 20, 255), Stift(Rgb(74, 78, 84, 255), 3, true), new Rect(760, 250, 400, 160), 30, 30);
                foreach (var nx in new[] { 870.0, 1050.0 })
                {
                    dc.DrawEllipse(Pinsel(26, 28, 32, 255), Stift(Rgb(200, 204, 208, 255), 3, true), P(nx, 330), 62, 62);
                    // Draws nine ticks evenly spaced over 270°. At i=0 the angle is 225°, and at
                    // i=8 it is 225−270 = −45°. The sine is subtracted because screen y grows
                    // downward. Ticks run from radius 50 to 58, inside the 62-radius dial.
                    for (var i = 0; i <= 8; i++)
                    {
                        double angle = (225 - i * 33.75) * Math.PI / 180.0;
                        dc.DrawLine(Stift(Rgb(224, 228, 232, 255), 2, true),
                            P(nx + (Math.Cos(angle) * 50), 330 - (Math.Sin(angle) * 50)),
                            P(nx + (Math.Cos(angle) * 58), 330 - (Math.Sin(angle) * 58)));
                    }
                    // Each needle runs from the dial centre to 36 px left and 32 px down.
                    dc.DrawLine(Stift(Rgb(232, 58, 42, 255), 4, true), P(nx, 330), P(nx - 36, 362));
                }
                dc.DrawRectangle(Verlauf(Rgb(42, 44, 48, 255), Rgb(30, 32, 34, 255), 90), null, new Rect(1180, 500, 420, 520));
                dc.DrawLine(Stift(Rgb(48, 50, 54, 255), 34, true), P(1380, 820), P(1360, 660));
                dc.DrawEllipse(Verlauf(Rgb(74, 78, 84, 255), Rgb(34, 36, 40, 255), 90), null, P(1358, 650), 40, 40);
                // The 58-px stroke is centred on the 250×200 ellipse outline, so it forms a thick
                // ring rather than a filled disc.
                dc.DrawEllipse(null, Stift(Rgb(14, 16, 18, 255), 58, true), P(960, 500), 250, 200);
                dc.DrawEllipse(null, Stift(Rgb(58, 62, 68, 160), 8, true), P(955, 492), 262, 210);
                // Three spokes run from the hub centre down, left and right. The hub ellipse drawn
                // next covers where they meet.
                foreach (var end in new[] { P(960, 700), P(712, 520), P(1208, 520) })
                    dc.DrawLine(Stift(Rgb(30, 32, 36, 255), 44, true), P(960, 500), end);
                dc.DrawEllipse(Verlauf(Rgb(58, 62, 68, 255), Rgb(30, 32, 36, 255), 90), null, P(960, 500), 78, 72);
                var lackHell = Verlauf(Rgb(80, 84, 90, 255), Rgb(50, 54, 58, 255), 0);
                dc.DrawRoundedRectangle(lackHell, null, new Rect(250, 120, 200, 150), 40, 40);
                // lackHell uses angle 0, giving a horizontal gradient. The two darker strips that
                // follow overlap the panel's left and right edges to shade them.
                Flaeche(dc, lackHell, null, P(220, 300), P(540, 290), P(600, 820), P(170, 860));
                Flaeche(dc, Pinsel(38, 40, 44, 255), null, P(220, 300), P(260, 300), P(220, 860), P(170, 860));
                Flaeche(dc, Pinsel(38, 40, 44, 255), null, P(500, 292), P(540, 290), P(600, 820), P(560, 824));
                Koernung(dc, rnd, new Rect(170, 120, 440, 740), 1800, Rgb(68, 72, 78, 255), 10, 1, 2, 170);
                Flaeche(dc, Verlauf(Rgb(74, 78, 84, 255), Rgb(44, 48, 52, 255), 90), null,
                    P(140, 840), P(720, 800), P(780, 960), P(100, 1010));
                // Later shapes paint over earlier ones, so these floor and edge bands sit on top
                // of everything drawn before them.
                dc.DrawRectangle(Pinsel(16, 16, 18, 255), null, new Rect(0, 1010, 1600, 190));
                dc.DrawRectangle(Verlauf(Rgb(138, 142, 148, 255), Rgb(74, 78, 84, 255), 90), null, new Rect(0, 1070, 1600, 60));
                dc.DrawRectangle(Verlauf(Rgb(244, 246, 246, 255), Rgb(200, 204, 204, 255), 0), null, new Rect(0, 0, 110, 1200));
                dc.DrawRectangle(Pinsel(26, 26, 28, 255), null, new Rect(100, 0, 22, 1200));
            }
            else
            {
                // Any view other than Uebersicht and KratzerTuer takes the dark-gradient path.
                bool tuer = ansicht == Fahrzeugansicht.KratzerTuer;
                dc.DrawRectangle(tuer ? Verlauf(Rgb(244, 246, 246, 255), Rgb(214, 218, 220, 255), 70) : Verlauf(Rgb(74, 78, 82, 255), Rgb(48, 52, 56, 255), 90), null, new Rect(0, 0, 1600, 1200));
                if (tuer)
                {
                    dc.DrawLine(Stift(Rgb(184, 190, 194, 255), 6, false), P(0, 380), P(1600, 360));
                    dc.DrawLine(Stift(Rgb(255, 255, 255, 255), 4, false), P(0, 388), P(1600, 368));
                    dc.DrawEllipse(Fleckfuellung(Rgb(255, 255, 255, 120), Rgb(255, 255, 255, 0)), null, P(1200, 200), 500, 120);
                    dc.DrawEllipse(Fleckfuellung(Rgb(96, 102, 106, 60), Rgb(96, 102, 106, 0)), null, P(860, 560), 90, 50);
                    // Draws six roughly parallel scratches. Each starts at y = 520 + 9·i plus up
                    // to 4 px of jitter, so i=0 starts in [520, 524) and i=5 in [565, 569). Each
                    // drops 30 px to its end. Only the third line (i == 2) is 4 px wide; the
                    // others are 1.5 px.
                    for (var i = 0; i < 6; i++)
                    {
                        double y = 520 + (i * 9) + (rnd.NextDouble() * 4);
                        dc.DrawLine(Stift(Rgb(138, 144, 150, 200), i == 2 ? 4 : 1.5, true),
                            P(560 + (rnd.NextDouble() * 40), y), P(1120 + (rnd.NextDouble() * 60), y + 30));
                    }
                    // This darker line is drawn after the loop so it lies over the lighter
                    // scratches.
                    dc.DrawLine(Stift(Rgb(90, 96, 102, 255), 5, true), P(700, 541), P(980, 562));
                    Zollstock(dc, 520, 700, 0, 0, 60, 13);
                }
                else
                {
                    // The grain covers the whole canvas here and takes values from rnd before the
                    // scratch loop does.
                    Koernung(dc, rnd, new Rect(0, 0, 1600, 1200), 6000, Rgb(62, 66, 70, 255), 10, 1, 2, 180);
                    dc.DrawRectangle(Verlauf(Rgb(200, 34, 34, 255), Rgb(138, 16, 16, 255), 90), null,
                        new Rect(1200, 0, 400, 260));
                    dc.DrawRectangle(Verlauf(Rgb(240, 242, 242, 255), Rgb(208, 212, 212, 255), 90), null,
                        new Rect(0, 0, 1200, 220));
                    dc.DrawLine(Stift(Rgb(34, 36, 38, 255), 12, false), P(0, 230), P(1600, 230));
                    foreach (var cx in new[] { 420.0, 980.0 })
                        dc.DrawEllipse(Pinsel(46, 50, 54, 255), Stift(Rgb(30, 32, 34, 255), 3, true), P(cx, 520), 26, 26);
                    // Draws fourteen scratches. Each starts in x 180–440 and y 600–820, runs
                    // 120–280 px to the right, and rises by up to 30 px. Five values are taken
                    // from rnd per scratch.
                    for (var i = 0; i < 14; i++)
                    {
                        double x = 180 + (rnd.NextDouble() * 260);
                        double y = 600 + (rnd.NextDouble() * 220);
                        dc.DrawLine(Stift(Rgb(176, 180, 184, 190), 2 + (rnd.NextDouble() * 3), true),
                            P(x, y), P(x + 120 + (rnd.NextDouble() * 160), y - 30 + (rnd.NextDouble() * 30)));
                    }
                    // Risspunkte is called after the scratch loop, so its random values depend on
                    // all values drawn before it.
                    Linienzug(dc, Stift(Rgb(16, 18, 20, 255), 4, true),
                        Risspunkte(rnd, P(300, 620), P(420, 760), 12));
                }
            }
            Vignette(dc, 70);
        }, 7, saat));
    }

    /// <summary>
    /// Rechteck holds the plate area padded by 2 px on each side. Its components are left, top,
    /// width and height divided by 1600 and 1200, so they are fractions of the canvas.
    /// </summary>
    public static (WpfBitmap Bild, Rechteck Schild) Kleintransporter(string kennzeichen, bool kratzer, int saat)
    {
        return Bilder.Sta.Run(() =>
        {
            // The plate text is laid out before rendering so the plate width can be sized to fit
            // it.
            var schrift = Satz(kennzeichen, 40, System.Windows.Media.Brushes.Black, SansFett);
            // The width adds a 34-px blue band, a 12-px gap and 14 px of right padding to the
            // rounded-up text width. For example, a text width of 200.3 gives 201 + 60 = 261.
            double fw = Math.Ceiling(schrift.Width) + 34 + 12 + 14;
            // Centres the plate horizontally on x = 800. A width of 261 gives X = 669.5, and the
            // plate is 62 px tall at y = 800.
            var schild = new Rect(800 - (fw / 2), 800, fw, 62);
            var bild = Rendern(dc =>
            {
                var rnd = new Random(saat);
                dc.DrawRectangle(Verlauf(Rgb(184, 200, 214, 255), Rgb(226, 232, 236, 255), 90), null,
                    new Rect(0, 0, 1600, 420));
                dc.DrawRectangle(Verlauf(Rgb(200, 190, 174, 255), Rgb(176, 166, 150, 255), 90), null,
                    new Rect(0, 160, 1600, 300));
                // The loop places windows at x = 40, 260, …, 1580, which is eight in total. The
                // last one extends past the right edge.
                for (double x = 40; x < 1600; x += 220)
                    dc.DrawRectangle(Pinsel(107, 122, 140, 255), null, new Rect(x, 220, 120, 110));
                dc.DrawRectangle(Verlauf(Rgb(110, 114, 118, 255), Rgb(82, 86, 90, 255), 90), null, new Rect(0, 460, 1600, 740));
                Koernung(dc, rnd, new Rect(0, 460, 1600, 740), 3000, Rgb(96, 100, 104, 255), 12, 1, 3, 150);
                // The rx < 800 test makes the left marking splay left and the right one splay
                // right toward the bottom edge.
                foreach (var rx in new[] { 200.0, 1400.0 })
                    Flaeche(dc, Pinsel(236, 236, 232, 255), null,
                        P(rx - 10, 460), P(rx + 10, 460), P(rx + (rx < 800 ? -140 : 160), 1200), P(rx + (rx < 800 ? -170 : 130), 1200));
                dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 150), Rgb(0, 0, 0, 0)), null, P(800, 1050), 560, 70);
                foreach (var rx in new[] { 420.0, 1180.0 })
                    dc.DrawRoundedRectangle(Pinsel(22, 24, 26, 255), null, new Rect(rx - 80, 940, 160, 140), 30, 30);
                var lack = Verlauf(Rgb(250, 250, 250, 255), Rgb(216, 220, 222, 255), 0);
                dc.DrawRoundedRectangle(lack, Stift(Rgb(176, 182, 186, 255), 3, false), new Rect(360, 170, 880, 820), 60, 60);
                dc.DrawLine(Stift(Rgb(154, 160, 164, 255), 4, false), P(800, 190), P(800, 880));
                foreach (var rx in new[] { 420.0, 820.0 })
                {
                    dc.DrawRoundedRectangle(Verlauf(Rgb(42, 48, 54, 255), Rgb(74, 86, 96, 255), 70), null, new Rect(rx, 230, 360, 240), 20, 20);
                    Flaeche(dc, Pinsel(255, 255, 255, 40), null, P(rx + 40, 470), P(rx + 240, 230), P(rx + 300, 230), P(rx + 100, 470));
                }
                foreach (var rx in new[] { 362.0, 1190.0 })
                    dc.DrawRoundedRectangle(Verlauf(Rgb(208, 34, 34, 255), Rgb(138, 16, 16, 255), 0), null, new Rect(rx, 560, 48, 270), 12, 12);
                dc.DrawRectangle(Pinsel(192, 26, 26, 255), null, new Rect(740, 182, 120, 18));
                dc.DrawRectangle(Pinsel(154, 160, 164, 255), null, new Rect(700, 620, 60, 18));
                dc.DrawRectangle(Pinsel(154, 160, 164, 255), null, new Rect(840, 620, 60, 18));
                Text(dc, "Fuhrpark Muster (fiktiv)", 800, 520, 40, Pinsel(30, 58, 106, 255), SansFett, true);
                dc.DrawRoundedRectangle(Verlauf(Rgb(74, 78, 82, 255), Rgb(42, 46, 50, 255), 90), null, new Rect(330, 890, 940, 110), 24, 24);
                // rnd is read here only when kratzer is true. Those values come after the ones
                // used by Koernung.
                if (kratzer)
                    for (var i = 0; i < 9; i++)
                    {
                        // Nine scratches start at y = 920 + 7·i plus up to 4 px of jitter, each
                        // dropping 18 px across the bumper's left end.
                        double y = 920 + (i * 7) + (rnd.NextDouble() * 4);
                        dc.DrawLine(Stift(Rgb(176, 180, 184, 200), 1.5 + (rnd.NextDouble() * 2.5), true),
                            P(350 + (rnd.NextDouble() * 20), y), P(520 + (rnd.NextDouble() * 60), y + 18));
                    }
                // The plate is drawn last so it covers the bumper.
                dc.DrawRectangle(System.Windows.Media.Brushes.White, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 3), schild);
                // The 34-px band matches the 34 added to fw, which keeps the text clear of it.
                dc.DrawRectangle(Pinsel(29, 78, 216, 255), null, new Rect(schild.X, schild.Y, 34, schild.Height));
                // The text starts after the band and a 12-px gap. It is centred vertically with
                // (62 − text height) / 2.
                dc.DrawText(schrift, P(schild.X + 34 + 12, schild.Y + ((schild.Height - schrift.Height) / 2)));
            }, 7, saat);
            // Continuing the 261-px example gives left (669.5 − 2) / 1600 ≈ 0.417, top 798 / 1200
            // = 0.665, width 265 / 1600 and height 66 / 1200 = 0.055.
            return (bild, new Rechteck((schild.X - 2) / 1600, (schild.Y - 2) / 1200,
                (schild.Width + 4) / 1600, (schild.Height + 4) / 1200));
        });
    }
}
