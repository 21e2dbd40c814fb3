/*
 * Draws synthetic sample photos of wall-mounted units and handheld devices as BitmapSource images.
 * Each public method passes a drawing callback to Rendern, runs that through Sta.Run, and returns
 * the resulting image. Shapes are painted strictly in call order, so each one covers whatever was
 * drawn before it. The seed saat is the only source of randomness, so equal arguments reproduce
 * the same grain, scratches and cracks. In Handgeraet a single Random is shared by the wood grain
 * and the wear marks, so any change to the number of earlier random draws shifts every later
 * random pattern.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster
{
    public static partial class Musterbilder
    {
        /// <summary>Wandgeraet als Wohnungsstation (Kompaktgeraet mit Segmentanzeige, Bedienknoepfen und Status-LED), als Warmwasserspeicher (zylindrischer Speicher mit Thermometer, optionaler Anzeige und Typenschild) oder als Lueftungsgeraet mit Kanalanschluessen; beim Warmwasserspeicher wird die Stoerung ignoriert.</summary>
        public static BitmapSource Wandgeraet(Wandgeraeteart art, string anzeige, bool stoerung, int saat)
        {
            // Scene coordinates cover 1600 by 1200: the wall fills y 0 to 1090 and a floor strip
            // fills the rest. Pipes and hoses end at y 1090 to meet that floor line.
            return Sta.Run(() => Rendern(dc =>
            {
                var wand = Verlauf(Rgb(234, 231, 224), Rgb(214, 210, 202), 0);
                // The horizontal steel gradient peaks at 30 % of the width to imitate a highlight.
                // It is frozen so that one unmodifiable brush can be shared by every housing drawn
                // below, in all three branches.
                var stahl = new LinearGradientBrush { StartPoint = P(0, 0), EndPoint = P(1, 0) };
                stahl.GradientStops.Add(new GradientStop(Rgb(222, 223, 222), 0));
                stahl.GradientStops.Add(new GradientStop(Rgb(251, 251, 250), 0.30));
                stahl.GradientStops.Add(new GradientStop(Rgb(228, 229, 228), 1));
                stahl.Freeze();
                var kupfer = Verlauf(Rgb(154, 90, 46), Rgb(216, 154, 98), 0);

                dc.DrawRectangle(wand, null, new Rect(0, 0, 1600, 1090));
                // Koernung gets its own Random seeded with saat and is the only random consumer in
                // this method, so the wall texture depends on saat alone.
                Koernung(dc, new Random(saat), new Rect(0, 0, 1600, 1090), 2200, Rgb(224, 220, 212), 6, 1, 2.2, 110);
                dc.DrawRectangle(Verlauf(Rgb(154, 152, 146), Rgb(128, 126, 120), 90), null, new Rect(0, 1090, 1600, 110));

                // Any art value other than Wohnungsstation or Warmwasserspeicher falls through to
                // the ventilation branch.
                if (art == Wandgeraeteart.Wohnungsstation)
                {
                    dc.DrawRectangle(Verlauf(Rgb(244, 244, 242), Rgb(216, 216, 212), 0), null, new Rect(760, 0, 80, 160));
                    // Bands at y 30, 80 and 130 give the duct above the housing three ribs.
                    for (double y = 30; y < 160; y += 50)
                        dc.DrawLine(Stift(Rgb(196, 196, 192), 3), P(760, y), P(840, y));
                    // Five pipes sit 90 px apart, from x 620 to 980. Each runs from y 850, the
                    // housing's bottom edge (150 + 700), down to the floor line.
                    foreach (var (x, farbe) in new[] { (620.0, Rgb(200, 46, 46)), (710.0, Rgb(200, 46, 46)), (800.0, Rgb(232, 192, 30)), (890.0, Rgb(46, 98, 200)), (980.0, Rgb(46, 98, 200)) })
                    {
                        Kupferrohr(x, 850, 1090, farbe, dc, kupfer);
                    }

                    // The shadow uses the housing's rectangle and radius and is drawn first, so
                    // the housing covers all of it except the offset part.
                    Schatten(dc, new Rect(560, 150, 480, 700), 18, versatzY: 14, deckkraft: 24);
                    dc.DrawRoundedRectangle(stahl, Stift(Rgb(200, 200, 196), 2), new Rect(560, 150, 480, 700), 18, 18);
                    // Fiktive Herstellermarke als gedimmte Gravur oben auf der Verkleidung.
                    Text(dc, "Musterwerk (fiktiv)", 596, 186, 26, Pinsel(154, 156, 160), Sans);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(94, 100, 108), Rgb(68, 74, 82), 90), null, new Rect(560, 700, 480, 150), 18, 18);
                    // The plain rectangle over the top 40 px of the dark panel hides that panel's
                    // rounded top corners. Only its bottom corners stay rounded, matching the
                    // housing outline.
                    dc.DrawRectangle(Verlauf(Rgb(94, 100, 108), Rgb(88, 94, 102), 90), null, new Rect(560, 700, 480, 40));

                    dc.DrawRectangle(Pinsel(30, 34, 38), null, new Rect(626, 724, 228, 92));
                    // The display window is inset 8 px on each side of its dark bezel (626 + 8 =
                    // 634, 228 − 16 = 212).
                    dc.DrawRectangle(Verlauf(Rgb(184, 196, 168), Rgb(156, 168, 142), 90), null, new Rect(634, 732, 212, 76));
                    Segmente(dc, anzeige, 650, 744, 52, Pinsel(28, 34, 28), Pinsel(28, 34, 28, 22));

                    for (int i = 0; i < 3; i++)
                    {
                        // Three knobs centred at x 890, 934 and 978 sit to the right of the
                        // display.
                        dc.DrawEllipse(Pinsel(42, 46, 52), Stift(Rgb(122, 128, 136), 2, true), P(890 + i * 44, 770), 15, 15);
                    }

                    // The LED is red when stoerung is set and green otherwise. A radius-26 glow is
                    // drawn from the same colour with fourth components 160 and 0, and then a
                    // radius-7 core is drawn on top.
                    var led = stoerung ? Rgb(240, 48, 48) : Rgb(54, 208, 90);
                    dc.DrawEllipse(Fleckfuellung(Rgb(led.R, led.G, led.B, 160), Rgb(led.R, led.G, led.B, 0)), null, P(1014, 728), 26, 26);
                    dc.DrawEllipse(Pinsel(led), null, P(1014, 728), 7, 7);
                }
                else if (art == Wandgeraeteart.Warmwasserspeicher)
                {
                    // Blue and red pipes start at y 960, inside the housing (110 + 860 = 970), so
                    // the housing drawn later hides their upper ends.
                    Kupferrohr(720, 960, 1090, Rgb(46, 98, 200), dc, kupfer);
                    Kupferrohr(880, 960, 1090, Rgb(200, 46, 46), dc, kupfer);
                    dc.DrawRectangle(Verlauf(Rgb(46, 98, 200), Rgb(106, 146, 224), 0), null, new Rect(700, 1000, 40, 60));
                    dc.DrawRectangle(Verlauf(Rgb(176, 42, 42), Rgb(224, 106, 106), 0), null, new Rect(860, 1000, 40, 60));

                    Flaeche(dc, Pinsel(208, 210, 212), Stift(Rgb(138, 142, 146), 2), P(560, 1010), P(640, 1010), P(612, 1060), P(588, 1060));
                    dc.DrawLine(Stift(Rgb(154, 160, 166), 10, true), P(600, 1010), P(700, 990));

                    // stoerung is never read in this branch, so this unit shows no fault
                    // indicator.
                    Schatten(dc, new Rect(600, 110, 400, 860), 60, versatzY: 14, deckkraft: 24);
                    dc.DrawRoundedRectangle(stahl, Stift(Rgb(200, 200, 196), 2), new Rect(600, 110, 400, 860), 70, 70);
                    dc.DrawEllipse(Pinsel(251, 251, 250), Stift(Rgb(154, 158, 162), 6, true), P(800, 420), 74, 74);
                    // Nine ticks run from 210° down to −30° in 30° steps, forming a 240° scale
                    // with i = 4 at 90°, pointing straight up. The sine is subtracted because
                    // screen y grows downward. For example, i = 0 gives (800 − 66·0.866, 420 +
                    // 66·0.5), which is the lower-left end of the scale.
                    for (int i = 0; i <= 8; i++)
                    {
                        var winkel = (210.0 - i * 30) * Math.PI / 180;
                        dc.DrawLine(Stift(Rgb(48, 52, 56), 3, true), P(800 + Math.Cos(winkel) * 54, 420 - Math.Sin(winkel) * 54), P(800 + Math.Cos(winkel) * 66, 420 - Math.Sin(winkel) * 66));
                    }
                    // The pointer is fixed at 40°, between the 60° and 30° ticks, and it ignores
                    // every parameter.
                    dc.DrawLine(Stift(Rgb(192, 28, 28), 5, true), P(800, 420), P(800 + Math.Cos(40 * Math.PI / 180) * 56, 420 - Math.Sin(40 * Math.PI / 180) * 56));
                    Text(dc, "°C", 784, 440, 26, Pinsel(48, 52, 56), Sans);

                    // An empty anzeige skips the display entirely. A null anzeige throws a
                    // NullReferenceException at Length.
                    if (anzeige.Length > 0)
                    {
                        dc.DrawRectangle(Pinsel(30, 34, 38), null, new Rect(700, 250, 200, 76));
                        dc.DrawRectangle(Verlauf(Rgb(184, 196, 168), Rgb(156, 168, 142), 90), null, new Rect(708, 258, 184, 60));
                        Segmente(dc, anzeige, 722, 266, 44, Pinsel(28, 34, 28), Pinsel(28, 34, 28, 22));
                    }

                    // The type plate text is constant and does not depend on any parameter.
                    dc.DrawRectangle(Pinsel(248, 248, 246), Stift(Rgb(184, 186, 188), 2), new Rect(660, 560, 280, 170));
                    Text(dc, "Musterwerk (fiktiv)", 680, 576, 26, Pinsel(48, 52, 56), SansFett);
                    Text(dc, "Speicher 120 l", 680, 616, 26, Pinsel(48, 52, 56), Sans);
                    Text(dc, "max. 10 bar · 95 °C", 680, 656, 24, Pinsel(48, 52, 56), Sans);
                }
                else
                {
                    // Four duct stubs are centred on the listed x values, each 124 px wide. A
                    // white tag of x − 40 to x + 40 sits at y 200, and its label is positioned at
                    // the same centre x.
                    foreach (var (x, beschriftung) in new[] { (420.0, "AUL"), (640.0, "FOL"), (960.0, "ZUL"), (1180.0, "ABL") })
                    {
                        dc.DrawRectangle(Verlauf(Rgb(154, 160, 166), Rgb(226, 230, 234), 0), null, new Rect(x - 62, 0, 124, 380));
                        // Ribs are drawn at y 40, 100, …, 340, six per duct.
                        for (double y = 40; y < 380; y += 60)
                            dc.DrawLine(Stift(Rgb(138, 144, 150), 3), P(x - 62, y), P(x + 62, y));
                        dc.DrawRectangle(Pinsel(248, 248, 246), null, new Rect(x - 40, 200, 80, 40));
                        Text(dc, beschriftung, x, 202, 28, Pinsel(48, 52, 56), SansFett, true);
                    }

                    // The housing starts at y 360 while the ducts reach y 380. Because the housing
                    // is drawn after the ducts, it covers their ends and the ducts appear to enter
                    // it.
                    Schatten(dc, new Rect(300, 360, 1000, 470), 18, versatzY: 14, deckkraft: 24);
                    dc.DrawRoundedRectangle(stahl, Stift(Rgb(184, 186, 188), 2), new Rect(300, 360, 1000, 470), 10, 10);
                    // Two panels, spanning 330 to 790 and 810 to 1270, fit inside the housing's
                    // 300 to 1300. Each panel gets a circle 30 px in from both its left and right
                    // edges at mid height (y 600).
                    foreach (var feldX in new[] { 330, 810 })
                    {
                        dc.DrawRectangle(null, Stift(Rgb(196, 198, 200), 3), new Rect(feldX, 400, 460, 400));
                        dc.DrawEllipse(Pinsel(80, 86, 92), null, P(feldX + 30, 600), 12, 12);
                        dc.DrawEllipse(Pinsel(80, 86, 92), null, P(feldX + 430, 600), 12, 12);
                    }
                    // This display overlaps the right panel. Its LED, unlike the one on the
                    // Wohnungsstation, has no glow.
                    dc.DrawRectangle(Pinsel(30, 34, 38), null, new Rect(980, 420, 230, 84));
                    dc.DrawRectangle(Verlauf(Rgb(184, 196, 168), Rgb(156, 168, 142), 90), null, new Rect(988, 428, 214, 68));
                    Segmente(dc, anzeige, 1000, 438, 46, Pinsel(28, 34, 28), Pinsel(28, 34, 28, 22));
                    var led = stoerung ? Rgb(240, 48, 48) : Rgb(54, 208, 90);
                    dc.DrawEllipse(Pinsel(led), null, P(1240, 462), 8, 8);
                    Text(dc, "Musterwerk (fiktiv) · Lüftungsgerät", 350, 410, 26, Pinsel(138, 142, 146), Sans);

                    var schlauch = new StreamGeometry();
                    using (var ctx = schlauch.Open())
                    {
                        // The figure is neither filled nor closed, so only the 18 px stroke shows.
                        // That stroke runs from the housing bottom (y 830) to the floor line.
                        ctx.BeginFigure(P(1240, 830), false, false);
                        ctx.BezierTo(P(1250, 950), P(1160, 980), P(1180, 1090), true, true);
                    }
                    schlauch.Freeze();
                    dc.DrawGeometry(null, Stift(Rgb(232, 236, 238, 230), 18, true), schlauch);
                }

                // The vignette is drawn last so that it darkens every element beneath it.
                Vignette(dc, 60);
            }, 7, saat));
        }

        /// <summary>
        /// Draws a handheld device in front of a perforated wall above a wooden surface. art
        /// chooses between two device layouts, and zustand optionally adds a crack or wear marks,
        /// placed relative to the housing rectangle geh.
        /// </summary>
        public static BitmapSource Handgeraet(Handgeraeteart art, Geraetezustand zustand, int saat)
        {
            return Sta.Run(() => Rendern(dc =>
            {
                // This one Random serves the wood grain first (three draws for each of 40 lines)
                // and then the wear marks, so the wear pattern depends on how many draws come
                // before it.
                var rnd = new Random(saat);
                dc.DrawRectangle(Verlauf(Rgb(156, 160, 162), Rgb(134, 138, 140), 90), null, new Rect(0, 0, 1600, 540));
                // Holes sit every 40 px starting at 20, which gives 40 columns (x up to 1580) and
                // 13 rows (y up to 500).
                for (double x = 20; x < 1600; x += 40)
                    for (double y = 20; y < 540; y += 40)
                        dc.DrawEllipse(Pinsel(74, 78, 80), null, P(x, y), 5, 5);
                dc.DrawRectangle(Verlauf(Rgb(201, 162, 112), Rgb(168, 128, 82), 90), null, new Rect(0, 540, 1600, 660));
                for (int i = 0; i < 40; i++)
                {
                    double y = 560 + rnd.NextDouble() * 640;
                    // Each grain line starts at a random height between 560 and 1200. It ends
                    // between 15 px above and 15 px below that height, with a random width of 2 to
                    // 5.
                    dc.DrawLine(Stift(Rgb(138, 98, 56, 70), 2 + rnd.NextDouble() * 3, true), P(0, y), P(1600, y + rnd.NextDouble() * 30 - 15));
                }
                dc.DrawRectangle(Pinsel(110, 80, 46), null, new Rect(0, 540, 1600, 10));

                var deckel = Verlauf(Rgb(85, 91, 98), Rgb(42, 46, 51), 90);
                var plombenlack = Verlauf(Rgb(206, 186, 144), Rgb(176, 154, 110), 90);
                var graphit = Verlauf(Rgb(48, 50, 54), Rgb(24, 26, 28), 90);
                // geh is assigned in both branches, which C# definite assignment requires, because
                // the zustand switch places its damage from it.
                Rect geh;

                // Any art other than Sprengschlepper uses the second, upright layout.
                if (art == Handgeraeteart.Sprengschlepper)
                {
                    dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 90), Rgb(0, 0, 0, 0)), null, P(780, 960), 620, 70);
                    var schlauchpfad = new StreamGeometry();
                    using (var ctx = schlauchpfad.Open())
                    {
                        ctx.BeginFigure(P(1060, 650), false, false);
                        ctx.BezierTo(P(1200, 600), P(1290, 640), P(1290, 760), true, true);
                        ctx.LineTo(P(1260, 900), true, true);
                        ctx.BezierTo(P(1220, 930), P(1120, 910), P(1060, 880), true, true);
                    }
                    schlauchpfad.Freeze();
                    // The 74 px stroke along the unfilled path draws the thick hose loop on the
                    // right of the housing.
                    dc.DrawGeometry(null, Stift(graphit, 74, true), schlauchpfad);
                    dc.DrawRectangle(Pinsel(18, 20, 22), null, new Rect(1150, 690, 34, 70));

                    var ausleger = new StreamGeometry();
                    using (var ctx = ausleger.Open())
                    {
                        ctx.BeginFigure(P(1250, 920), false, false);
                        ctx.BezierTo(P(1300, 1040), P(1420, 1000), P(1600, 1080), true, true);
                    }
                    ausleger.Freeze();
                    dc.DrawGeometry(null, Stift(Rgb(20, 22, 24), 20, true), ausleger);
                    dc.DrawLine(Stift(graphit, 58, true), P(480, 800), P(440, 1010));

                    // The housing here spans x 560 to 1080 and y 600 to 840.
                    geh = new Rect(560, 600, 520, 240);
                    dc.DrawRoundedRectangle(deckel, null, geh, 44, 44);
                    dc.DrawRoundedRectangle(plombenlack, null, new Rect(600, 612, 440, 44), 14, 14);
                    Text(dc, "MUSTERWERK", 640, 614, 30, Pinsel(42, 46, 51), SansFett);
                    // Seven slots lie 24 px apart, from x 880 to 1024.
                    for (int i = 0; i < 7; i++)
                        dc.DrawLine(Stift(Rgb(22, 24, 26), 7, true), P(880 + i * 24, 700), P(880 + i * 24, 790));

                    dc.DrawEllipse(Verlauf(Rgb(106, 112, 120), Rgb(58, 64, 70), 90), Stift(Rgb(24, 26, 28), 3, true), P(720, 740), 46, 46);
                    // The marker runs from the knob centre straight up, 38 px, inside the 46 px
                    // radius.
                    dc.DrawLine(Stift(Rgb(232, 234, 236), 6, true), P(720, 740), P(720, 702));
                    dc.DrawRectangle(Verlauf(Rgb(160, 166, 172), Rgb(94, 100, 106), 90), null, new Rect(410, 640, 170, 160));
                    dc.DrawRoundedRectangle(graphit, null, new Rect(296, 670, 126, 100), 12, 12);
                    for (double x = 306; x < 416; x += 16)
                        dc.DrawLine(Stift(Rgb(58, 60, 64), 4), P(x, 674), P(x, 766));
                    dc.DrawRectangle(Verlauf(Rgb(208, 212, 216), Rgb(138, 144, 150), 90), null, new Rect(60, 706, 240, 28));
                    // Each stroke rises 18 px to the right across the 28 px high bar, giving
                    // diagonal hatching every 26 px.
                    for (double x = 70; x < 290; x += 26)
                        dc.DrawLine(Stift(Rgb(106, 112, 118), 4), P(x, 734), P(x + 18, 706));
                }
                else
                {
                    dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 90), Rgb(0, 0, 0, 0)), null, P(760, 1000), 480, 60);
                    Flaeche(dc, graphit, null, P(820, 660), P(980, 660), P(960, 900), P(800, 900));
                    dc.DrawRectangle(Pinsel(18, 20, 22), null, new Rect(780, 680, 40, 76));
                    dc.DrawRoundedRectangle(deckel, null, new Rect(700, 880, 380, 120), 16, 16);
                    dc.DrawRectangle(plombenlack, null, new Rect(700, 900, 380, 24));
                    for (int i = 0; i < 3; i++)
                        dc.DrawEllipse(Pinsel(60, 208, 98), null, P(980 + i * 26, 960), 7, 7);

                    // The housing here spans x 560 to 1040 and y 500 to 670.
                    geh = new Rect(560, 500, 480, 170);
                    dc.DrawRoundedRectangle(deckel, null, geh, 50, 50);
                    dc.DrawRoundedRectangle(plombenlack, null, new Rect(600, 510, 400, 40), 14, 14);
                    Text(dc, "MUSTERWERK", 640, 510, 28, Pinsel(42, 46, 51), SansFett);
                    for (int i = 0; i < 6; i++)
                        dc.DrawLine(Stift(Rgb(22, 24, 26), 6, true), P(900 + i * 22, 580), P(900 + i * 22, 640));
                    dc.DrawRoundedRectangle(graphit, null, new Rect(430, 530, 140, 110), 14, 14);
                    for (double x = 440; x < 566; x += 18)
                        dc.DrawLine(Stift(Rgb(58, 60, 64), 4), P(x, 534), P(x, 636));
                    dc.DrawRectangle(Verlauf(Rgb(208, 212, 216), Rgb(138, 144, 150), 90), null, new Rect(330, 572, 104, 26));
                }

                // A zustand without a case here, including any value other than the three listed,
                // adds no wear.
                switch (zustand)
                {
                    case Geraetezustand.Beschaedigt:
                        // The crack runs from 45 % of the width near the top to 58 % near the
                        // bottom. For the first layout this is from (794, 606) to about (862,
                        // 820).
                        Riss(dc, rnd, P(geh.X + geh.Width * 0.45, geh.Y + 6), P(geh.X + geh.Width * 0.58, geh.Bottom - 20), 5, Rgb(12, 14, 16));
                        // The light triangle at the bottom-right corner suggests a chipped edge.
                        Flaeche(dc, Pinsel(142, 148, 154), null, P(geh.Right - 40, geh.Bottom - 6), P(geh.Right - 4, geh.Bottom - 60), P(geh.Right, geh.Bottom - 4));
                        break;
                    case Geraetezustand.Undicht:
                    case Geraetezustand.Gebraucht:
                        // There are 26 scratches, each starting inside geh and 20 to 70 px long
                        // with up to ±8 px vertical drift. Scratches starting near the right edge
                        // can run past it.
                        for (int i = 0; i < 26; i++)
                        {
                            double x = geh.X + rnd.NextDouble() * geh.Width;
                            double y = geh.Y + rnd.NextDouble() * geh.Height;
                            dc.DrawLine(Stift(Rgb(176, 182, 188, 170), 1.5 + rnd.NextDouble() * 1.5, true), P(x, y), P(x + 20 + rnd.NextDouble() * 50, y + rnd.NextDouble() * 16 - 8));
                        }
                        // The grain is applied over the area that Erweitert derives from geh and
                        // 20, using the same shared rnd.
                        Koernung(dc, rnd, Erweitert(geh, 20), 500, Rgb(200, 192, 174), 16, 1, 2.6, 150);
                        break;
                }

                // The vignette is drawn last, like in Wandgeraet, but with a value of 70 instead
                // of 60.
                Vignette(dc, 70);
            }, 7, saat));
        }
    }
}
