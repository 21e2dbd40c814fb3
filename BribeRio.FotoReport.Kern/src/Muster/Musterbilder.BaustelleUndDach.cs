/*
 * Draws two synthetic sample pictures: a building site at one of four build stages (stufe), and a
 * tiled roof as a wide or close view, with or without storm damage. Each public method hands a
 * drawing lambda to Rendern and runs that through Bilder.Sta.Run. All random variation comes from
 * Random instances seeded with saat, so equal arguments repeat the same random choices. Drawing
 * follows painter's order, so later calls cover earlier ones. The stage blocks are cumulative
 * (stufe >= n), and every PushClip or PushTransform is closed by a matching Pop.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.Pdf.Engine;
using BribeRio.FotoReport.Kern;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Die fiktiven Musterbilder.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>Baustellen-Aufnahme: Baufortschritt in Stufe 0–3, Zufall aus der Saat.</summary>
    public static BitmapSource Baustelle(int stufe, int saat) => Bilder.Sta.Run(() => Rendern(dc =>
    {
        // Every random offset below comes from z in a fixed call order, so adding or reordering a
        // z call shifts all later values.
        var z = new Random(saat);
        dc.DrawRectangle(Verlauf(Rgb(158, 190, 220), Rgb(228, 236, 242)), null, new Rect(0, 0, 1600, 720));
        // Five cloud blobs start 330 apart, and z.Next(80) adds 0–79, so for i = 2 the centre x
        // lies in 810–889 and y in 120–239.
        for (int i = 0; i < 5; i++) dc.DrawEllipse(Fleckfuellung(Rgb(255, 255, 255, 150), Rgb(255, 255, 255, 0)),
            null, P(150 + i * 330 + z.Next(80), 120 + z.Next(120)), 220, 60);
        // Twenty-six bushes, 66 apart along the horizon; z.Next(-14, 14) yields -14 to 13 for the
        // colour shift.
        for (int i = 0; i < 26; i++) dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(78, 106, 70), z.Next(-14, 14))), null,
            P(i * 66 + z.Next(30), 690 - z.Next(40)), 70, 50 + z.Next(30));
        dc.DrawRectangle(Verlauf(Rgb(138, 110, 80), Rgb(106, 82, 58)), null, new Rect(0, 700, 1600, 500));
        // Adds grain across the same ground rectangle, drawing further values from z.
        Koernung(dc, z, new Rect(0, 700, 1600, 500), 3000, Rgb(122, 96, 70), 20, 1, 4, 170);
        var kies = Verlauf(Rgb(180, 180, 174), Rgb(150, 150, 144));
        // A trapezoid slab edge spans 770–800, with the gravel strip below it from 800 to 836.
        Flaeche(dc, Pinsel(168, 168, 162), null, P(360, 770), P(1240, 770), P(1290, 800), P(310, 800));
        dc.DrawRectangle(kies, null, new Rect(310, 800, 980, 36));
        // Stage 0 only shows stakes, 28 px apart from 330 to 1254 (34 stakes), each leaning 4 px
        // left at the top.
        if (stufe == 0)
            for (double x = 330; x < 1280; x += 28)
                dc.DrawLine(Stift(Rgb(90, 62, 42), 4), P(x, 770), P(x - 4, 690));
        var stein = Rgb(230, 226, 214);
        // Draws a wall as 34 px columns: (int)((x1 - x0) / 34) + 1 of them, so 380–1220 gives 25
        // columns, the last starting at 1196. Even columns are light with a grey strip, odd ones
        // brown with an orange strip.
        void Gruppe(double x0, double x1, double oben, double boden)
        {
            for (int i = (int)((x1 - x0) / 34); i >= 0; i--)
            {
                dc.DrawRectangle(Pinsel(i % 2 == 0 ? stein : Rgb(118, 104, 84)), null,
                    new Rect(x0 + i * 34, oben, 30, boden - oben));
                dc.DrawRoundedRectangle(Pinsel(i % 2 == 0 ? Rgb(110, 112, 116) : Rgb(156, 104, 60)), null,
                    new Rect(x0 + i * 34 + 14, oben, 2, boden - oben), 1, 1);
            }
        }
        if (stufe >= 1) // Stufe 1
        {
            // At stage 1 the ground-floor wall reaches only 640, plus a left-hand part up to 580.
            // From stage 2 on it reaches 560.
            double bodenT1 = stufe == 1 ? 640.0 : 560.0;
            Gruppe(380, 1220, bodenT1, 770);
            if (stufe == 1) Gruppe(380, 760, 580, 640);
            // Dark openings start at max(bodenT1 + 10, 620): 650 at stage 1, 620 later. Only the
            // one at 900 reaches down to 770; the others stop 60 px higher, e.g. 770 - 620 - 60 =
            // 90 px tall.
            foreach (var px in new[] { 470.0, 900, 1090 })
                dc.DrawRectangle(Pinsel(Rgb(58, 60, 64)), null,
                    new Rect(px, Math.Max(bodenT1 + 10, 620), 90, 770 - Math.Max(bodenT1 + 10, 620) - (px == 900 ? 0 : 60)));
        }
        if (stufe >= 2) // Stufe 2
        {
            dc.DrawRectangle(kies, null, new Rect(370, 530, 860, 32));
            // Stage 2 builds the upper floor to 430 only on 380–900 and to 480 on the right part.
            // Stage 3 builds the full width up to 340.
            double bodenT2 = stufe == 2 ? 430.0 : 340;
            Gruppe(380, stufe == 2 ? 900 : 1220, bodenT2, 530);
            if (stufe == 2) Gruppe(900, 1220, 480, 530);
            // At stage 2 only the opening at 500 is drawn, its top at 450. Stage 3 draws both,
            // starting at 380.
            foreach (var px in new[] { 500.0, 1000 })
                if (stufe == 3 || px < 900)
                    dc.DrawRectangle(Pinsel(Rgb(58, 60, 64)), null, new Rect(px, Math.Max(bodenT2 + 20, 380), 90, 120));
            // Gerüst
            var zWand = Stift(Rgb(156, 162, 168), 7);
            // Scaffold posts end at 380 at stage 2 and at 300 at stage 3.
            double zDach = stufe == 2 ? 380 : 300;
            foreach (var zx in new[] { 340.0, 560, 780, 1000, 1250 })
                dc.DrawLine(zWand, P(zx, 820), P(zx, zDach));
            // Ledgers are spaced 200 apart from 780 while above zDach: 780 and 580 at stage 2,
            // plus 380 at stage 3.
            for (double zy = 780; zy > zDach; zy -= 200) // waagerechte Riegel mit Belag
            {
                dc.DrawLine(zWand, P(340, zy), P(1250, zy));
                dc.DrawRectangle(Pinsel(Rgb(142, 106, 62)), null, new Rect(340, zy - 14, 910, 14));
            }
            dc.DrawLine(zWand, P(340, 780), P(560, 580)); // Strebennetz
            dc.DrawLine(zWand, P(780, 580), P(1000, 380));
        }
        if (stufe >= 3) // Stufe 3: Dach + beide Giebel
        {
            var holz = Stift(Rgb(154, 106, 58), 14);
            // Without a fill and with the first point repeated, only the slanted gable edge shows
            // as a stroke.
            Flaeche(dc, null, Stift(Rgb(138, 94, 48), 12), P(330, 340), P(430, 150), P(330, 340));
            Flaeche(dc, null, Stift(Rgb(138, 94, 48), 12), P(1270, 340), P(1170, 150), P(1270, 340));
            // Thirteen rafters. Their feet spread over 330–1270 and their tops over 430–1170, so i
            // = 6 runs from (800, 340) to (800, 150).
            for (int i = 0; i <= 12; i++) // Sparren
            {
                double t = i / 12.0;
                dc.DrawLine(holz, P(330 + t * 940, 340), P(430 + t * 740, 150));
            }
            // Purlins at 30 % and 62 % of the roof height: t = 0.30 gives y = 283 from x 360 to
            // 1240.
            foreach (double t in new[] { 0.30, 0.62 }) // Dachschwellen
                dc.DrawLine(Stift(Rgb(176, 130, 78), 7), P(330 + t * 100, 340 - t * 190), P(1270 - t * 100, 340 - t * 190));
            dc.DrawLine(Stift(Rgb(122, 82, 42), 20), P(320, 345), P(1280, 345));
            dc.DrawLine(Stift(Rgb(122, 82, 42), 18), P(425, 150), P(1175, 150));
        }
        // Starting at -40 with a step of 350 gives five panels (-40, 310, 660, 1010, 1360). The
        // first begins off the canvas.
        for (double x = -40; x < 1600; x += 350) // Bauzaun
        {
            dc.DrawRectangle(null, Stift(Rgb(156, 162, 168), 6), new Rect(x, 870, 340, 190));
            for (double t = x + 20; t < x + 340; t += 20) dc.DrawLine(Stift(Rgb(180, 186, 192, 200), 2), P(t, 870), P(t, 1060));
            for (double t = 890; t < 1060; t += 40) dc.DrawLine(Stift(Rgb(180, 186, 192, 200), 2), P(x, t), P(x + 340, t));
            dc.DrawRectangle(Pinsel(Rgb(90, 92, 94)), null, new Rect(x - 30, 1060, 70, 34));
        }
        // The site sign is drawn after the fence, so it covers the mesh.
        dc.DrawRectangle(Pinsel(Rgb(250, 250, 246)), Stift(Rgb(46, 78, 142), 6), new Rect(90, 880, 420, 150));
        Text(dc, "Bauvorhaben (fiktiv)", 110, 892, 34, Pinsel(30, 46, 94), SansFett);
        Text(dc, "Musterstraße 5", 110, 940, 30, Pinsel(30, 46, 94), Sans);
        Text(dc, "Bau Muster GmbH (fiktiv)", 110, 980, 28, Pinsel(30, 46, 94), Sans);
        // The vignette comes last so that it darkens every layer.
        Vignette(dc, 50);
    }, 8, saat));

    /// <summary>Dach: ohne oder mit Sturmschaden, als Gesamtansicht oder Nahaufnahme.</summary>
    public static BitmapSource Dach(bool schaden, bool nah, int saat) => Bilder.Sta.Run(() => Rendern(dc =>
    {
        // zi feeds only the crack, so drawing it does not disturb the sequence of tile colours
        // drawn from z.
        var z = new Random(saat); var zi = new Random(saat * 3 + 1);
        // f runs from 0 to 5. Values 0–3 (two thirds) pass -6 to -3 to Abgewandelt, 4 gives the
        // lighter tile and 5 the darker one.
        Color Ziegel() { int f = z.Next(6); return f < 4 ? Abgewandelt(Rgb(128, 58, 38), -6 + f) : f == 4 ? Rgb(150, 72, 46) : Rgb(96, 46, 32); }
        if (!nah)
        {
            dc.DrawRectangle(Verlauf(Rgb(154, 168, 182), Rgb(216, 222, 228)), null, new Rect(0, 0, 1600, 1100));
            for (int i = 0; i < 6; i++) dc.DrawEllipse(Fleckfuellung(Rgb(244, 246, 248, 140), Rgb(244, 246, 248, 0)),
                null, P(100 + i * 300 + z.Next(60), 90 + z.Next(80)), 240, 70);
            // Wall behind the roof. The roof trapezoid is wider (110–1490) than this wall
            // (200–1400).
            var giebel = new Rect(200, 580, 1200, 520); // Giebelwand
            dc.DrawRectangle(Verlauf(Rgb(230, 222, 206), Rgb(204, 194, 176), 0), null, giebel);
            // Window grid with the slot at (640, 880) left out for the door at 640–790.
            foreach (var (px, py) in new[] { (320.0, 660.0), (640, 660), (960, 660), (320, 880), (960, 880) }) // Fenster
            {
                dc.DrawRectangle(Pinsel(Rgb(244, 244, 242)), null, new Rect(px - 10, py - 10, 170, 160));
                dc.DrawRectangle(Verlauf(Rgb(86, 102, 118), Rgb(150, 168, 184), 70), null, new Rect(px, py, 150, 140));
            }
            dc.DrawRectangle(Verlauf(Rgb(94, 74, 56), Rgb(122, 100, 80), 0), null, new Rect(640, 860, 150, 240)); // Tür
            // Dach bis über die Giebelkanten
            var dach = Vieleck(new[] { P(110, 590), P(1490, 590), P(1390, 230), P(210, 230) }, true);
            dc.DrawGeometry(Pinsel(Rgb(138, 60, 38)), null, dach);
            // This clip stays active until the Pop after the damage block, so the overshooting
            // tile rows, the hole and the loose tiles are all cut to the roof shape.
            dc.PushClip(dach);
            // Rows are 32 px high from 590 upward. Row 11 has y = 238, so its tiles span 206–237,
            // and the clip cuts them at 230.
            for (int reihe = 0; reihe < 12; reihe++) // Reihen, unten beginnend, oberste Reihe am First
            {
                double y = 590 - reihe * 32;
                // Odd rows shift by 26 px, half a tile, to stagger the joints. Each tile draws one
                // colour through Ziegel.
                for (double x = 100 - (reihe % 2) * 26; x < 1500; x += 52)
                {
                    var c = Ziegel();
                    dc.DrawRectangle(Verlauf(Abgewandelt(c, 12), Abgewandelt(c, -16)), null, new Rect(x + 1, y - 32, 50, 31));
                    dc.DrawLine(Stift(Rgb(90, 36, 20, 150), 3), P(x, y - 1), P(x + 52, y - 1));
                }
            }
            if (schaden)
            {
                var loch = Vieleck(new[] { P(610, 300), P(770, 300), P(790, 364), P(700, 396), P(630, 364) }, true);
                dc.DrawGeometry(Pinsel(Rgb(60, 72, 66)), null, loch);
                // The battens are clipped to the hole. The Pop right after removes only this clip,
                // leaving the roof clip in place.
                dc.PushClip(loch);
                for (double y = 300; y < 400; y += 32) // Latten
                    dc.DrawRectangle(Pinsel(Rgb(154, 116, 72)), null, new Rect(600, y + 10, 200, 10));
                dc.Pop();
                foreach (var (sx, sy, w) in new[] { (800.0, 330, 12.0), (590, 380, -9) }) // zwei freie Ziegel am Lochrand
                {
                    // Each rotation turns by w degrees about the tile's own centre and is popped
                    // at once, so it never carries over to the next tile.
                    dc.PushTransform(new RotateTransform(w, sx, sy));
                    dc.DrawRectangle(Pinsel(Ziegel()), Stift(Rgb(90, 36, 20), 2), new Rect(sx - 25, sy - 15, 50, 31));
                    dc.Pop();
                }
            }
            dc.Pop();
            // Ridge, eaves and chimney come after the roof clip is removed, so they may extend
            // past its outline.
            dc.DrawRectangle(Verlauf(Rgb(106, 44, 28), Rgb(142, 64, 42), 90), null, new Rect(200, 214, 1200, 22)); // First
            dc.DrawRectangle(Verlauf(Rgb(156, 162, 168), Rgb(110, 116, 122)), null, new Rect(100, 590, 1400, 22));  // Traufe
            dc.DrawRectangle(Verlauf(Rgb(176, 78, 52), Rgb(138, 58, 38), 0), null, new Rect(1040, 130, 90, 190));    // Schornstein
            dc.DrawRectangle(Verlauf(Rgb(88, 136, 58), Rgb(62, 110, 42)), null, new Rect(0, 1100, 1600, 100));      // Fußwiese
            // Loose tiles lying on the lawn, drawn as irregular quadrilaterals rotated by 20°,
            // -30° and 60°.
            if (schaden) foreach (var (sx, sy, w) in new[] { (520.0, 1138, 20.0), (600, 1150, -30), (700, 1130, 60) }) // freie Ziegel vorn
            {
                dc.PushTransform(new RotateTransform(w, sx, sy));
                Flaeche(dc, Pinsel(Ziegel()), Stift(Rgb(90, 36, 20), 2, true), P(sx - 20, sy - 8), P(sx + 18, sy - 12), P(sx + 24, sy + 6), P(sx - 12, sy + 10));
                dc.Pop();
            }
        }
        else
        {
            // The whole close view is tilted -4° about the centre. The base rectangle reaches from
            // -200 to 1800 so that the rotated corners stay covered until the Pop at the end.
            dc.PushTransform(new RotateTransform(-4, 800, 600));
            dc.DrawRectangle(Pinsel(Rgb(106, 44, 28)), null, new Rect(-200, -200, 2000, 1600)); // Ziegelfeld-Grund
            var loch = new Rect(540, 360, 500, 300);
            // Twenty-two rows of 92 px run from 1400 up to -532, covering the rotated frame.
            for (int reihe = 0; reihe < 22; reihe++)
            {
                double y = 1400 - reihe * 92;
                for (double x = -200 - (reihe % 2) * 70; x < 1800; x += 140)
                {
                    var r = new Rect(x + 2, y - 92, 136, 90);
                    // With damage, a tile whose centre lies in loch is skipped without calling
                    // Ziegel, so every later tile takes a different colour than in the undamaged
                    // picture.
                    if (schaden && loch.Contains(P(r.X + r.Width / 2, r.Y + r.Height / 2))) continue; // Loch
                    var c = Ziegel();
                    dc.DrawRoundedRectangle(Verlauf(Abgewandelt(c, 16), Abgewandelt(c, -18)), null, r, 8, 8);
                    dc.DrawLine(Stift(Rgb(74, 30, 16, 170), 6), P(x, y - 2), P(x + 140, y - 2)); // Fuge
                    dc.DrawLine(Stift(Rgb(255, 224, 208, 50), 4), P(x + 10, y - 86), P(x + 130, y - 86));
                }
            }
            if (schaden)
            {
                var schatten = Vieleck(new[] { P(560, 380), P(1010, 372), P(1040, 600), P(740, 690), P(530, 640) }, true);
                dc.DrawGeometry(Verlauf(Rgb(70, 82, 76), Rgb(54, 64, 58)), null, schatten); // dunkle Unterkonstruktion
                // Battens, rafters and the crack are clipped to the hole. The outline is stroked
                // only after the Pop so that it lies over the tile edges.
                dc.PushClip(schatten);
                for (double y = 360; y < 700; y += 92) // Latten
                    dc.DrawRectangle(Verlauf(Rgb(176, 134, 82), Rgb(138, 100, 56)), null, new Rect(500, y + 44, 600, 30));
                foreach (var x in new[] { 640.0, 900 }) dc.DrawRectangle(Pinsel(Rgb(122, 86, 48)), null, new Rect(x, 360, 34, 340));
                Riss(dc, zi, P(700, 420), P(880, 610), 5, Rgb(26, 32, 28), 1);
                dc.Pop();
                dc.DrawGeometry(null, Stift(Rgb(42, 16, 8, 140), 8, true), schatten);
                // One displaced tile, rotated 14° about (1060, 560), overlaps the right edge of
                // the hole.
                dc.PushTransform(new RotateTransform(14, 1060, 560));
                var z1 = Ziegel();
                dc.DrawRoundedRectangle(Verlauf(Abgewandelt(z1, 16), Abgewandelt(z1, -18)), Stift(Rgb(74, 30, 16), 3), new Rect(1000, 500, 136, 90), 8, 8);
                dc.Pop();
            }
            dc.Pop();
        }
        Vignette(dc, 60);
    }, 7, saat));
}
