/*
 * Draws a lit room in central perspective as a bitmap, with its own motif for each Raumart. Every
 * random read shown here comes from one Random seeded with saat and is taken in drawing order, so
 * adding a read earlier shifts all later values. Layers are painted back to front: the top face,
 * the two side walls and the back wall, then the floor and its pattern under a clip, then the
 * room's furniture, and last the vignette. Positions inside the room come from local helpers that
 * bind the vanishing point and the back-wall corners, so callers pass only fractions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;


/// <summary>
/// Gezeichnete Musterbilder.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>Ein Raum in Zentralperspektive, beleuchtet — ein eigenes Motiv je Art des Raumes.</summary>
    public static BitmapSource Raum(Raumart art, int saat) => Sta.Run(() => Rendern(dc =>
    {
        // One generator for the whole drawing. The Wohnraum planks, the puddle edge and the puddle
        // glints all read from it in that order.
        var zufall = new Random(saat);
        // The vanishing point (800, 520) is the centre of the back wall. 800 is the midpoint of
        // 450 and 1150, and 520 is the midpoint of 230 and 810.
        var vp = P(800, 520);
        // The back wall is 700 wide and 580 high. Every wall and floor quad below starts from
        // these four corners.
        var TL = P(450, 230); var TR = P(1150, 230); var BL = P(450, 810); var BR = P(1150, 810);
        // These local functions capture vp and the corners, so the code below passes only
        // fractions. In the loops below, the second argument of the surface helpers runs from 0 to
        // 1.
        Point Vorn(Point p) => Vorgezogen(p, vp);
        Point Vorgerueckt(Point p, double t) => Perspektivisch(p, t, vp);
        Point AmBoden(double quer, double t) => Unterkante(quer, t, vp, BL, BR);
        Point AnDecke(double quer, double t) => Oberkante(quer, t, vp, TL, TR);
        Point AnLinkerWand(double hoehe, double t) => LinkeKante(hoehe, t, vp, BL, TL);
        Point AnRechterWand(double hoehe, double t) => RechteKante(hoehe, t, vp, BR, TR);
        // Keller and KellerNass share this flag for wall colour, texture, floor, furniture and
        // vignette strength.
        var keller = art == Raumart.Keller || art == Raumart.KellerNass;
        var holz = art == Raumart.Staenderwerk || art == Raumart.Trockenbau;
        // The chain is tested in order: Bad, then Buero, then keller, then holz. Every other art
        // falls through to the last colour.
        var wand = art == Raumart.Bad ? Rgb(232, 234, 234) : art == Raumart.Buero ? Rgb(230, 230, 226) : keller ? Rgb(214, 212, 206) : holz ? Rgb(185, 182, 176) : Rgb(239, 235, 227);
        var sockel = keller || holz ? Rgb(196, 194, 189) : Rgb(246, 245, 242);
        // The top face, from the back edge to the projected front corners.
        Flaeche(dc, Pinsel(sockel), null, TL, TR, Vorn(TR), Vorn(TL));
        Flaeche(dc, Verlauf(Abgewandelt(wand, -30), Abgewandelt(wand, -14), 0), null, TL, BL, Vorn(BL), Vorn(TL));
        Flaeche(dc, Verlauf(Abgewandelt(wand, -6), Abgewandelt(wand, -22), 0), null, TR, BR, Vorn(BR), Vorn(TR));
        // The back wall is drawn after the side walls. Its rectangle therefore covers their inner
        // edges.
        dc.DrawRectangle(Verlauf(wand, Abgewandelt(wand, -10), 90), null, new Rect(TL, BR));
        // The texture reaches y = 830, past the back wall's lower edge at 810. The floor drawn
        // next covers that overlap.
        if (keller || holz) Koernung(dc, zufall, new Rect(0, 0, 1600, 830), 2600, Abgewandelt(wand, -8), 10, 1, 3, 90);

        // The floor quad is built once. It is filled, then used as the clip at the next step and
        // again for the puddle.
        var boden = Vieleck([BL, BR, Vorn(BR), Vorn(BL)], true);
        // Keller, Staenderwerk, Trockenbau and any other art share the last colour.
        var bodenFarbe = art == Raumart.Wohnraum ? Rgb(181, 140, 90) : art == Raumart.Kueche ? Rgb(201, 198, 191)
            : art == Raumart.Bad ? Rgb(110, 112, 114) : art == Raumart.Buero ? Rgb(94, 106, 120) : Rgb(156, 154, 149);
        dc.DrawGeometry(Verlauf(Abgewandelt(bodenFarbe, -12), Abgewandelt(bodenFarbe, 10), 90), null, boden);
        // Every floor pattern below may run past the quad. The clip trims it, and the matching Pop
        // follows the pattern branches.
        dc.PushClip(boden);
        if (art == Raumart.Wohnraum)
        {
            // 15 board joints at quer 0, 1/14 … 1.
            for (var i = 0; i <= 14; i++) dc.DrawLine(Stift(Rgb(124, 88, 49, 150), 2), AmBoden(i / 14.0, 0), AmBoden(i / 14.0, 1));
            // Each of the 14 boards gets 4 cross joints at a random depth. That makes 56 reads
            // from zufall, and they shift every later random value.
            for (var i = 0; i < 14; i++) for (var k = 0; k < 4; k++)
                {
                    var kurve = zufall.NextDouble();
                    dc.DrawLine(Stift(Rgb(124, 88, 49, 130), 1.5), AmBoden(i / 14.0, kurve), AmBoden((i + 1) / 14.0, kurve));
                }
        }
        else if (art == Raumart.Kueche || art == Raumart.Bad)
        {
            // Fliesen: ein Raster über den ganzen Boden.
            for (var i = 0; i <= 10; i++)
                dc.DrawLine(Stift(Rgb(138, 134, 126, 200), 2), AmBoden(i / 10.0, 0), AmBoden(i / 10.0, 1));
            // The 13 cross lines run from quer −0.2 to 1.2, so the clip cuts them exactly at the
            // floor edges.
            for (var i = 0; i <= 12; i++)
                dc.DrawLine(Stift(Rgb(138, 134, 126, 200), 2), AmBoden(-0.2, Tiefe(i, 12)), AmBoden(1.2, Tiefe(i, 12)));
        }
        else if (art == Raumart.Buero)
        {
            // The speckle covers y 800 to 1200 on the whole width. Only the part inside the floor
            // clip remains.
            Koernung(dc, zufall, new Rect(0, 800, 1600, 400), 5000, bodenFarbe, 12, 1, 2.2, 160);
            for (var i = 0; i <= 8; i++) dc.DrawLine(Stift(Rgb(78, 88, 100, 120), 1.5), AmBoden(i / 8.0, 0), AmBoden(i / 8.0, 1));
        }
        else
            Koernung(dc, zufall, new Rect(0, 800, 1600, 400), 3000, bodenFarbe, 14, 1, 3, 150);
        // Pairs with the PushClip above. The furniture below is drawn unclipped.
        dc.Pop();

        // Ein Motiv, das auf genau diesen Raum passt — nicht ein Fenster-Rechteck für alle.
        if (art is Raumart.Wohnraum or Raumart.Buero)
        {
            // Buero gets a wide window with three panes, Wohnraum a narrower one with two.
            var fenster = art == Raumart.Buero
                ? new Rect(520, 300, 560, 300)
                : new Rect(640, 300, 320, 290);
            // A frame 14 wider on each side, drawn first so the glass covers its middle.
            dc.DrawRectangle(Pinsel(250, 250, 248), Stift(Rgb(200, 198, 192), 2), Erweitert(fenster, 14));
            dc.DrawRectangle(Verlauf(Rgb(168, 198, 224), Rgb(226, 236, 242), 90), null, fenster);
            // Die Aussicht: ein grüner Streifen unten im Fenster.
            dc.DrawRectangle(Pinsel(156, 176, 140), null, new Rect(fenster.X, fenster.Bottom - 70, fenster.Width, 70));
            // Mullions are 14 wide and centred on the pane borders. For Wohnraum the single
            // mullion sits at 640 + 320/2 − 7 = 793, spanning 793 to 807. For Buero the two
            // mullions sit near x 699.7 and 886.3.
            for (var i = 1; i < (art == Raumart.Buero ? 3 : 2); i++)
                dc.DrawRectangle(Pinsel(250, 250, 248), null,
                    new Rect(fenster.X + i * fenster.Width / (art == Raumart.Buero ? 3 : 2) - 7, fenster.Y, 14, fenster.Height));
            // The sill lies 14 below the glass, since the frame margin is 14, and juts 24 out on
            // each side. For Wohnraum that gives y 604 and a width of 368.
            dc.DrawRectangle(Pinsel(218, 216, 210), null, new Rect(fenster.X - 24, fenster.Bottom + 14, fenster.Width + 48, 12));
            if (art == Raumart.Wohnraum)
            {
                // A panel below the window. Ribs start at 662 and are spaced 16 apart while x <
                // 944, which gives 18 ribs.
                var bild = new Rect(650, 650, 300, 100);
                dc.DrawRectangle(Pinsel(244, 244, 242), Stift(Rgb(201, 199, 193), 1.5), bild);
                for (double x = bild.X + 12; x < bild.Right - 6; x += 16)
                    dc.DrawLine(Stift(Rgb(210, 208, 202), 2), P(x, bild.Y + 6), P(x, bild.Bottom - 6));
                // Eine hängende Leuchte in der Raummitte.
                dc.DrawLine(Stift(Rgb(58, 54, 48), 2), P(800, 0), P(800, 120));
                // The shade is a trapezoid hanging from the cord, which ends at y 120. It is 60
                // wide at the top and 120 wide at the bottom.
                Flaeche(dc, Pinsel(238, 234, 224), Stift(Rgb(200, 194, 182), 1.5),
                    P(740, 160), P(860, 160), P(830, 120), P(770, 120));
            }
            else
                // Ein Tisch vor der Stirnwand.
                dc.DrawRectangle(Pinsel(242, 242, 240), Stift(Rgb(204, 204, 200), 1.5), new Rect(450, 690, 700, 46));
            // Stays inside the Wohnraum/Buero branch, so only Buero gets the ceiling grid.
            if (art == Raumart.Buero)
            {
                // The ceiling gets 7 lengthwise and 7 cross lines. The cross lines overshoot to
                // −0.2 and 1.2 with no clip.
                for (var i = 0; i <= 6; i++) dc.DrawLine(Stift(Rgb(181, 181, 176), 1.5), AnDecke(i / 6.0, 0), AnDecke(i / 6.0, 1));
                for (var i = 0; i <= 6; i++) dc.DrawLine(Stift(Rgb(181, 181, 176), 1.5), AnDecke(-0.2, Tiefe(i, 6)), AnDecke(1.2, Tiefe(i, 6)));
                // The bright cell spans quer 2/6 to 4/6 between depth steps 2 and 3 of the same
                // grid.
                Flaeche(dc, Pinsel(255, 255, 246), null,
                    AnDecke(2.0 / 6, Tiefe(2, 6)), AnDecke(4.0 / 6, Tiefe(2, 6)), AnDecke(4.0 / 6, Tiefe(3, 6)), AnDecke(2.0 / 6, Tiefe(3, 6)));
            }
            // Eine Tür an der linken Wand.
            Flaeche(dc, Pinsel(251, 251, 249), Stift(Rgb(191, 188, 180), 2),
                AnLinkerWand(0, 0.06), AnLinkerWand(0, 0.26), AnLinkerWand(0.82, 0.26), AnLinkerWand(0.82, 0.06));
            // The inset leaf sits 0.03 inside the frame at every edge.
            Flaeche(dc, Pinsel(239, 238, 234), null,
                AnLinkerWand(0.03, 0.09), AnLinkerWand(0.03, 0.23), AnLinkerWand(0.79, 0.23), AnLinkerWand(0.79, 0.09));
            // The knob is a 7×9 ellipse near the frame edge at depth 0.21.
            dc.DrawEllipse(Pinsel(156, 160, 164), null, AnLinkerWand(0.4, 0.21), 7, 9);
        }
        else if (art == Raumart.Kueche)
        {
            // The backsplash spans the back wall from 430 to 600. A 35-pixel grid gives 20
            // vertical and 5 horizontal joints.
            dc.DrawRectangle(Pinsel(242, 240, 234), null, new Rect(450, 430, 700, 170));
            for (var x = 450.0; x < 1150; x += 35) dc.DrawLine(Stift(Rgb(214, 210, 200), 1.5), P(x, 430), P(x, 600));
            for (var y = 430.0; y < 600; y += 35) dc.DrawLine(Stift(Rgb(214, 210, 200), 1.5), P(450, y), P(1150, y));
            // Ober- und Unterschränke mit Griffen.
            for (var x = 452.0; x < 1148; x += 140)
            {
                // Cabinets start at 452 and are spaced 140 apart while x < 1148, which gives 5
                // units, each 136 wide. The lower row reaches y 810, the floor line of the back
                // wall.
                dc.DrawRectangle(Verlauf(Rgb(222, 226, 228), Rgb(200, 204, 207), 90), Stift(Rgb(168, 172, 175), 1.5), new Rect(x, 250, 136, 175));
                dc.DrawRectangle(Verlauf(Rgb(222, 226, 228), Rgb(200, 204, 207), 90), Stift(Rgb(168, 172, 175), 1.5), new Rect(x, 616, 136, 194));
                dc.DrawRectangle(Pinsel(107, 112, 117), null, new Rect(x + 40, 630, 56, 6));
            }
            // The worktop is 4 wider than the back wall on each side. It is drawn after the
            // cabinets, so it covers their seam.
            dc.DrawRectangle(Verlauf(Rgb(74, 74, 72), Rgb(46, 46, 44), 90), null, new Rect(446, 598, 708, 20));
            dc.DrawRectangle(Verlauf(Rgb(184, 188, 192), Rgb(142, 146, 150), 90), null, new Rect(720, 600, 170, 12));
            dc.DrawLine(Stift(Rgb(154, 158, 162), 7, true), P(805, 598), P(805, 540));
            dc.DrawLine(Stift(Rgb(154, 158, 162), 7, true), P(805, 540), P(840, 540));
            // Ein Fenster an der rechten Wand.
            Flaeche(dc, Verlauf(Rgb(168, 198, 224), Rgb(226, 236, 242), 90), Stift(Rgb(244, 244, 242), 10),
                AnRechterWand(0.42, 0.10), AnRechterWand(0.42, 0.36), AnRechterWand(0.88, 0.36), AnRechterWand(0.88, 0.10));
        }
        else if (art == Raumart.Bad)
        {
            // Fliesen an allen drei sichtbaren Wänden.
            for (var i = 1; i < 16; i++)
            {
                // 15 rows in steps of 1/16. On the back wall each row is placed directly at 810 −
                // tl × 580, which matches the wall's height.
                var tl = i / 16.0;
                dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), AnLinkerWand(tl, 0), AnLinkerWand(tl, 1));
                dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), AnRechterWand(tl, 0), AnRechterWand(tl, 1));
                dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), P(450, 810 - tl * 580), P(1150, 810 - tl * 580));
            }
            // Columns are spaced 36 apart from 450. The last one at 1134 is followed by 1170,
            // which is past the edge, so 20 columns.
            for (double x = 450; x <= 1150; x += 36) dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), P(x, 230), P(x, 810));
            for (var i = 1; i < 10; i++)
            {
                dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), AnLinkerWand(0, Tiefe(i, 10)), AnLinkerWand(1, Tiefe(i, 10)));
                dc.DrawLine(Stift(Rgb(198, 201, 202), 1.5), AnRechterWand(0, Tiefe(i, 10)), AnRechterWand(1, Tiefe(i, 10)));
            }
            // Waschtisch an der Stirn, darüber der Spiegel.
            dc.DrawRectangle(Verlauf(Rgb(251, 251, 250), Rgb(226, 227, 227), 90), Stift(Rgb(192, 195, 196), 2), new Rect(450, 660, 700, 150));
            // A 16-high top strip overlaps the basin body from 652 to 668.
            dc.DrawRectangle(Pinsel(255, 255, 255), null, new Rect(450, 652, 700, 16));
            dc.DrawRectangle(Verlauf(Rgb(220, 230, 236), Rgb(244, 246, 248), 90), Stift(Rgb(208, 212, 214), 6), new Rect(700, 290, 200, 130));
            // Duschwand als Glas an der rechten Wand.
            Flaeche(dc, Verlauf(Rgb(196, 210, 218), Rgb(238, 242, 244), 0), Stift(Rgb(184, 190, 194), 3),
                AnRechterWand(0.62, 0.30), AnRechterWand(0.62, 0.48), AnRechterWand(0.92, 0.48), AnRechterWand(0.92, 0.30));
            // An opaque panel between the right wall's base and height 0.50, at the same depths as
            // the glass.
            Flaeche(dc, Pinsel(244, 244, 242), Stift(Rgb(192, 194, 194), 2),
                AnRechterWand(0.10, 0.30), AnRechterWand(0.10, 0.48), AnRechterWand(0.50, 0.48), AnRechterWand(0.50, 0.30));
            // 7 vertical strokes at heights 0.15 to 0.45 of the right back edge, each projected
            // from depth 0.30 to 0.48.
            for (var i = 1; i < 8; i++)
                dc.DrawLine(Stift(Rgb(210, 212, 212), 4),
                    Vorgerueckt(Zwischen(BR, TR, 0.10 + i * 0.05), 0.30), Vorgerueckt(Zwischen(BR, TR, 0.10 + i * 0.05), 0.48));
        }
        else if (keller)
        {
            // Rohre unter der Decke.
            for (var i = 0; i < 3; i++)
            {
                // Three runs at heights 0.93, 0.88 and 0.83. They widen by 2 per step, and the
                // first one gets its own colour.
                var zeile = 0.93 - i * 0.05;
                dc.DrawLine(Stift(i == 0 ? Rgb(184, 106, 58) : Rgb(156, 162, 168), 12 + i * 2), AnLinkerWand(zeile, 0), AnLinkerWand(zeile, 1));
            }
            Flaeche(dc, Pinsel(142, 146, 150), Stift(Rgb(110, 114, 118), 2),
                AnLinkerWand(0, 0.12), AnLinkerWand(0, 0.30), AnLinkerWand(0.80, 0.30), AnLinkerWand(0.80, 0.12));
            // Ein Regal an der rechten Wand.
            for (var i = 0; i < 4; i++)
            {
                // Uprights at 0.15, 0.37, 0.59 and 0.81, each 0.025 wide. The two boards drawn
                // after them span 0 to 0.95.
                var x = 0.15 + i * 0.22;
                Flaeche(dc, Pinsel(184, 156, 116), null, AnRechterWand(x, 0.05), AnRechterWand(x, 0.40), AnRechterWand(x + 0.025, 0.40), AnRechterWand(x + 0.025, 0.05));
            }
            dc.DrawLine(Stift(Rgb(110, 114, 118), 8), AnRechterWand(0, 0.05), AnRechterWand(0.95, 0.05));
            dc.DrawLine(Stift(Rgb(110, 114, 118), 10), AnRechterWand(0, 0.40), AnRechterWand(0.95, 0.40));
            // A floor point halfway across at depth 0.42. It carries a 46×18 ellipse with five
            // strokes at offsets −28 to 28.
            var lampe = AmBoden(0.5, 0.42);
            dc.DrawEllipse(Pinsel(106, 108, 110), Stift(Rgb(168, 172, 176), 4), lampe, 46, 18);
            for (var i = -2; i <= 2; i++) dc.DrawLine(Stift(Rgb(58, 60, 62), 3), lampe + new Vector(i * 14, -12), lampe + new Vector(i * 14, 12));
            // Die Leuchte mit ihrem Lichtschein.
            dc.DrawLine(Stift(Rgb(58, 54, 48), 2), P(800, 130), P(800, 200));
            var licht = new RadialGradientBrush(Rgb(255, 244, 208, 150), Rgb(255, 244, 208, 0));
            // Frozen because the same brush is drawn twice in the wet variant: once around the
            // lamp and once as the reflection on the floor.
            licht.Freeze();
            dc.DrawEllipse(licht, null, P(800, 214), 120, 90);
            dc.DrawEllipse(Pinsel(255, 251, 234), null, P(800, 214), 18, 22);
            if (art == Raumart.KellerNass)
            {
                // Eine Pfütze, die flach am Boden liegt.
                var pfuetze = new List<Point>();
                // 21 edge points. The depth varies between about 0.07 and 0.23 through the sine
                // plus up to 0.03 of random jitter.
                for (var i = 0; i <= 20; i++)
                    pfuetze.Add(AmBoden(i / 20.0, 0.12 + 0.05 * Math.Sin(i * 0.8) + zufall.NextDouble() * 0.03));
                // Two points far outside the floor close the polygon toward the front. The clip
                // pushed next keeps only the part that lies on the floor.
                pfuetze.Add(AmBoden(1.4, 1.2));
                pfuetze.Add(AmBoden(-0.4, 1.2));
                dc.PushClip(boden);
                dc.DrawGeometry(Verlauf(Rgb(82, 98, 106, 120), Rgb(62, 76, 84, 175), 90), null, Vieleck(pfuetze, true));
                dc.DrawEllipse(licht, null, P(800, 1010), 140, 50);
                // 14 glints at random floor positions, each 60 to 140 long. Every glint reads
                // zufall three times.
                for (var i = 0; i < 14; i++)
                {
                    var punkt = AmBoden(0.1 + zufall.NextDouble() * 0.8, 0.25 + zufall.NextDouble() * 0.6);
                    dc.DrawLine(Stift(Rgb(232, 238, 240, 110), 3, true), punkt, punkt + new Vector(60 + zufall.NextDouble() * 80, 0));
                }
                // Ends the second floor clip, so the damp marks below are not clipped to the
                // floor.
                dc.Pop();
                // Feuchteränder an beiden Wänden und am Sockel der Stirnwand.
                Flaeche(dc, Pinsel(74, 62, 48, 60), null, AnLinkerWand(0, 0), AnLinkerWand(0.05, 0), AnLinkerWand(0.05, 1), AnLinkerWand(0, 1));
                Flaeche(dc, Pinsel(74, 62, 48, 60), null, AnRechterWand(0, 0), AnRechterWand(0.05, 0), AnRechterWand(0.05, 1), AnRechterWand(0, 1));
                // The last 29 pixels above the back wall's lower edge at 810.
                dc.DrawRectangle(Pinsel(74, 62, 48, 60), null, new Rect(450, 781, 700, 29));
            }
        }
        else if (art == Raumart.Staenderwerk)
        {
            // Rähm, Schwelle und Ständer.
            dc.DrawRectangle(Verlauf(Rgb(201, 205, 208), Rgb(156, 160, 164), 0), null, new Rect(450, 236, 700, 14));
            // The bottom rail sits at 792 to 806. The studs fit between the two rails, from 248 to
            // 794.
            dc.DrawRectangle(Verlauf(Rgb(201, 205, 208), Rgb(156, 160, 164), 0), null, new Rect(450, 792, 700, 14));
            // Spaced 116 apart from 470. The next start after 1050 would be 1166, so 6 studs.
            for (double x = 470; x < 1150; x += 116)
            {
                dc.DrawRectangle(Verlauf(Rgb(218, 222, 225), Rgb(154, 158, 162), 0), null, new Rect(x, 248, 22, 546));
                dc.DrawLine(Stift(Rgb(244, 246, 247), 2), P(x + 4, 250), P(x + 4, 792));
            }
            dc.DrawLine(Stift(Rgb(106, 110, 114), 6), P(450, 330), P(1150, 330));
        }
        else if (art == Raumart.Trockenbau)
        {
            // Platten mit gespachtelten Fugen und Schraubenraster.
            dc.DrawRectangle(Pinsel(216, 220, 214), null, new Rect(450, 230, 700, 580));
            // Joints at 740 and 1030. The next would be 1320, which is past the wall.
            for (double x = 740; x < 1150; x += 290) dc.DrawRectangle(Pinsel(240, 240, 236), null, new Rect(x - 14, 230, 28, 580));
            // 12 columns (470 to 1108) by 8 rows (260 to 750) give 96 screw dots.
            for (var x = 470.0; x < 1150; x += 58)
                for (var y = 260.0; y < 800; y += 70) dc.DrawEllipse(Pinsel(244, 244, 240), null, P(x, y), 4, 4);
            dc.DrawRectangle(Pinsel(240, 240, 236), null, new Rect(450, 500, 700, 22));
        }

        // Eine Vignette, im Keller dunkler.
        Vignette(dc, keller ? (byte)110 : (byte)70);
    }, 7, saat));
}
