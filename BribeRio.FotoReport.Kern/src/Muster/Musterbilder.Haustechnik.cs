/*
 * Draws procedural demo photos of building-services scenes: a meter cabinet with two meters, a
 * water meter shaft, a distribution board in several states, and an installation wall with pipes.
 * Each public method passes a drawing lambda to Rendern and runs that call through Sta.Run,
 * together with a number and saat. Every lambda seeds its own Random from saat and draws in
 * painter's order, with later calls covering earlier ones: background and grain first, then the
 * scene geometry, and Vignette last over everything. Besides the numbers of its layout, each
 * lambda varies only with its parameters and with its Random.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster
{
    /// <summary>
    /// Prozedurale Demo-Fotos im Stil echter iPhone-Aufnahmen:
    /// 1600x1200, Vollbild-Verlauf + Bildkorn + Vignette, perspektivische Geometrie, über
    /// <see cref="Sta"/> auf einem STA-Thread gerendert. Keine echten Firmenlogos.
    /// </summary>
    public static partial class Musterbilder
    {
        // ------------------------------------------------------------------
        public static BitmapSource Zaehlerschrank(string nummerLinks, string standLinks, string nummerRechts, string standRechts, int saat)
            => Sta.Run(() => Rendern(dc =>
            {
                // z is the only random source in this lambda and is seeded from saat.
                var z = new Random(saat);
                // The background rectangle spans the full 1600x1200 frame, so nothing in the image
                // is left undrawn.
                dc.DrawRectangle(Verlauf(Rgb(200, 198, 192), Rgb(176, 174, 168), 0), null, new Rect(0, 0, 1600, 1200));
                Koernung(dc, z, new Rect(0, 0, 1600, 1200), 3000, Rgb(188, 186, 180), 12, 1, 3, 120);

                // The shadow is drawn before the cabinet body with the same rectangle, so the body
                // covers all of it except what Schatten places outside that rectangle.
                Schatten(dc, new Rect(180, 60, 1240, 1080), 6, 10, 14, 24);
                dc.DrawRectangle(Verlauf(Rgb(212, 214, 210), Rgb(184, 186, 182), 90), Stift(Rgb(138, 140, 136), 3), new Rect(180, 60, 1240, 1080));
                dc.DrawRectangle(Pinsel(236, 236, 232), null, new Rect(220, 100, 1160, 1000));

                // Two meters share one layout, shifted only by x0 (300 and 860); their 440-wide
                // housings span 300–740 and 860–1300, and each label strip starts 20 px left of
                // its housing.
                foreach (var (x0, nummer, stand, bezeichnung) in new[] { (300.0, nummerLinks, standLinks, "Zähler 1"), (860.0, nummerRechts, standRechts, "Zähler 2") })
                {
                    dc.DrawRectangle(Pinsel(255, 255, 255), Stift(Rgb(176, 178, 174), 2), new Rect(x0 - 20, 120, 480, 46));
                    Text(dc, bezeichnung, x0, 124, 32, Pinsel(48, 52, 58), Handschrift, false);
                    // The housing rectangle is kept because the shadow, the rounded body and the
                    // offsets of all later parts derive from it.
                    var gehaeuse = new Rect(x0, 190, 440, 540);
                    Schatten(dc, gehaeuse, 10, 6, 8, 24);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(250, 250, 248), Rgb(226, 226, 222), 90), Stift(Rgb(184, 186, 182), 2), gehaeuse, 10, 10);
                    var anzeige = new Rect(x0 + 50, 250, 340, 96);
                    // The dark rectangle is drawn first and widened by 8, so that the lighter
                    // display drawn next over it leaves a dark frame around it.
                    dc.DrawRectangle(Pinsel(38, 40, 42), null, Erweitert(anzeige, 8));
                    dc.DrawRectangle(Verlauf(Rgb(192, 202, 176), Rgb(166, 176, 152), 90), null, anzeige);
                    // The digits start 14 px right of and 18 px below the display's top-left
                    // corner; the "kWh" unit then sits 70 px left of the right edge and 34 px
                    // above the bottom edge.
                    Segmente(dc, stand, anzeige.X + 14, anzeige.Y + 18, 58, Pinsel(26, 32, 26), null);
                    Text(dc, "kWh", anzeige.Right - 70, anzeige.Bottom - 34, 24, Pinsel(26, 32, 26), SansFett, false);
                    dc.DrawEllipse(Pinsel(176, 16, 16), null, P(x0 + 70, 390), 9, 9);
                    dc.DrawEllipse(Pinsel(48, 50, 52), Stift(Rgb(144, 148, 152), 4, true), P(x0 + 360, 400), 36, 36);
                    Text(dc, "Musterwerk (fiktiv)", x0 + 40, 450, 26, Pinsel(64, 68, 72), SansFett, false);
                    Text(dc, "Nr. " + nummer, x0 + 40, 492, 30, Pinsel(32, 36, 40), Mono, false);
                    Text(dc, "230/400 V  10(60) A", x0 + 40, 536, 24, Pinsel(64, 68, 72), Sans, false);
                    // The grey block covers the lower 120 px of the housing (y 610–730), which
                    // ends exactly at the housing's bottom edge of 190 + 540.
                    dc.DrawRectangle(Verlauf(Rgb(156, 158, 154), Rgb(132, 134, 130), 90), null, new Rect(x0, 610, 440, 120));
                    dc.DrawEllipse(Pinsel(46, 98, 200), null, P(x0 + 220, 670), 14, 14);
                }

                // Six boxes at a pitch of 160 px, starting at x 330: the last one spans 1130–1250,
                // inside the inner panel (220–1380).
                for (int i = 0; i < 6; i++)
                {
                    var k = new Rect(330 + i * 160, 800, 120, 150);
                    dc.DrawRectangle(Verlauf(Rgb(154, 156, 152), Rgb(110, 112, 108), 90), Stift(Rgb(80, 82, 78), 2), k);
                    dc.DrawEllipse(Pinsel(216, 192, 64), Stift(Rgb(80, 82, 78), 3, true), P(k.X + 60, k.Y + 75), 34, 34);
                }
                // Five 22-px vertical strokes at x 380, 600, 820, 1040 and 1260; i % 2 makes them
                // alternate dark, grey, dark, grey, dark.
                for (int i = 0; i < 5; i++)
                    dc.DrawLine(Stift(i % 2 == 0 ? Rgb(26, 26, 26) : Rgb(110, 112, 108), 22), P(380 + i * 220, 950), P(380 + i * 220, 1100));
                // The vignette comes last so that it darkens the finished scene as a whole.
                Vignette(dc, 80);
            }, 7, saat));

        // ------------------------------------------------------------------
        public static BitmapSource Wasserzaehlerschacht(string nummer, int saat)
            => Sta.Run(() => Rendern(dc =>
            {
                var z = new Random(saat);
                // Unlike the other scenes the background here is flat, and the grain uses the same
                // colour as the fill.
                dc.DrawRectangle(Pinsel(142, 140, 134), null, new Rect(0, 0, 1600, 1200));
                // Both Koernung calls draw from the same z, so the second call continues the
                // sequence left by the first, and changing the first call can alter what the
                // second produces.
                Koernung(dc, z, new Rect(0, 0, 1600, 1200), 2500, Rgb(142, 140, 134), 16, 1, 3.5, 160);

                // The h points are the outer corners of the shaft opening and the d points the
                // corners of the smaller floor; each wall below is the trapezoid between one outer
                // edge and the matching floor edge.
                var h1 = P(150, 90); var h2 = P(1450, 90); var h3 = P(1450, 1110); var h4 = P(150, 1110);
                var d1 = P(440, 320); var d2 = P(1160, 320); var d3 = P(1160, 880); var d4 = P(440, 880);
                // Schachtwände
                Flaeche(dc, Verlauf(Rgb(138, 136, 130), Rgb(86, 84, 78), 90), null, h1, h2, d2, d1);
                // The right and left walls use horizontal gradients while the top and bottom walls
                // use vertical ones, so each wall darkens in its own direction.
                Flaeche(dc, Verlauf(Rgb(110, 108, 102), Rgb(72, 70, 64), 0), null, h2, h3, d3, d2);
                Flaeche(dc, Verlauf(Rgb(78, 76, 70), Rgb(114, 112, 106), 90), null, d4, d3, h3, h4);
                Flaeche(dc, Verlauf(Rgb(82, 80, 74), Rgb(122, 120, 114), 0), null, h1, d1, d4, h4);
                // Schachtsohle
                dc.DrawRectangle(Pinsel(74, 70, 62), null, new Rect(d1, d3));
                // The floor grain is confined to the same rectangle as the floor fill, from d1 to
                // d3.
                Koernung(dc, z, new Rect(d1, d3), 1400, Rgb(122, 116, 104), 26, 2, 7, 230);

                // vier Bügel, nach hinten kürzer/kleiner
                for (int i = 0; i < 4; i++)
                {
                    // t = 0.12, 0.34, 0.56, 0.78 places the rungs along the top wall from y 90
                    // towards d1.Y 320: y = 90 + 230·t gives about 117.6, 168.2, 218.8 and 269.4.
                    double t = 0.12 + i * 0.22;
                    double y = 90 + (d1.Y - 90) * t;
                    // The half-width a (80, 66, 52, 38), the arm height r (26, 22, 18, 14) and the
                    // pen width (12, 10, 8, 6) shrink with i, so rungs nearer the floor look
                    // further away.
                    double a = 80 - i * 14, r = 26 - i * 4;
                    var pen = Stift(Rgb(138, 90, 50), 12 - i * 2, true);
                    // Each rung is an open U: down the left arm, across at y, and up the right
                    // arm, centred on x 800.
                    Linienzug(dc, pen, P(800 - a, y - r), P(800 - a, y), P(800 + a, y), P(800 + a, y - r));
                }

                // zwei Wanddurchführungen
                foreach (var (cx, w) in new[] { (424.0, 32.0), (1144.0, 32.0) })
                {
                    // The feedthroughs at x 424–456 and 1144–1176 straddle the pipe's ends at 430
                    // and 1170 and reach a little above and below its 560–630 band.
                    dc.DrawRectangle(Pinsel(58, 56, 52), null, new Rect(cx, 548, w, 94));
                }
                // Rohrleitung mit zwei Absperrschiebern
                dc.DrawRectangle(Verlauf(Rgb(30, 70, 134), Rgb(58, 110, 192), 90), null, new Rect(430, 560, 740, 70));
                // Valves sit at x 560 and 1040, symmetric about the meter's centre at 800; each
                // gets a body, a handwheel at y 520 and a stem joining the two.
                foreach (double sx in new[] { 560.0, 1040 })
                {
                    dc.DrawRectangle(Verlauf(Rgb(184, 138, 60), Rgb(226, 190, 106), 90), null, new Rect(sx - 40, 545, 80, 100));
                    dc.DrawEllipse(Pinsel(46, 98, 200), Stift(Rgb(26, 58, 122), 3, true), P(sx, 520), 44, 22);
                    dc.DrawLine(Stift(Rgb(106, 112, 118), 8), P(sx, 520), P(sx, 545));
                }
                // Messing-Wasserzähler in der Rohrmitte
                dc.DrawRectangle(Verlauf(Rgb(184, 138, 60), Rgb(226, 190, 106), 90), null, new Rect(670, 530, 260, 130));
                // The meter body, dial and counter window all centre on x 800, and the red part at
                // 822–864 covers the right end of the black window drawn just before it.
                dc.DrawEllipse(Verlauf(Rgb(44, 88, 154), Rgb(26, 52, 96), 90), null, P(800, 550), 130, 96);
                dc.DrawEllipse(Pinsel(244, 244, 240), null, P(800, 550), 106, 76);
                dc.DrawRectangle(Pinsel(20, 20, 22), null, new Rect(736, 516, 128, 28));
                dc.DrawRectangle(Pinsel(176, 24, 24), null, new Rect(822, 516, 42, 28));
                Text(dc, nummer, 800, 566, 20, Pinsel(48, 52, 58), Mono, true);

                // This scene uses a vignette value of 120, higher than the 80 of the meter
                // cabinet.
                Vignette(dc, 120);
            }, 8, saat));

        // ------------------------------------------------------------------
        public static BitmapSource Schaltschrank(Schaltschrankbild bild, int saat)
            => Sta.Run(() => Rendern(dc =>
            {
                var z = new Random(saat);
                dc.DrawRectangle(Verlauf(Rgb(232, 229, 222), Rgb(212, 208, 200), 0), null, new Rect(0, 0, 1600, 1200));
                Koernung(dc, z, new Rect(0, 0, 1600, 1200), 2000, Rgb(222, 218, 210), 6, 1, 2.2, 110);
                // Three short strips above the cabinet (x 520, 600 and 1040, height 90) reach from
                // the top edge of the image down to just past the cabinet's top at y 80.
                foreach (double cx in new[] { 520.0, 600, 1040 })
                    dc.DrawRectangle(Verlauf(Rgb(154, 156, 154), Rgb(200, 202, 200), 0), null, new Rect(cx, 0, 30, 90));

                var gehaeuse = new Rect(380, 80, 840, 1040);
                Schatten(dc, gehaeuse, 6, 10, 14, 24);
                dc.DrawRectangle(Verlauf(Rgb(222, 223, 219), Rgb(198, 200, 196), 90), Stift(Rgb(154, 156, 152), 3), gehaeuse);

                // UVWerkstatt draws a closed door with a label and a warning sign; every other
                // value of the enum takes the else branch, with the door open and the breaker rows
                // visible.
                if (bild == Schaltschrankbild.UVWerkstatt)
                {
                    dc.DrawRectangle(null, Stift(Rgb(168, 170, 166), 3), Erweitert(gehaeuse, -24));
                    dc.DrawRectangle(Pinsel(250, 250, 248), Stift(Rgb(138, 140, 136), 2), new Rect(620, 150, 360, 70));
                    Text(dc, "UV Werkstatt", 800, 160, 40, Pinsel(32, 36, 40), SansFett, true);
                    // The triangle is drawn first and the seven-point bolt over it, so the bolt
                    // stays visible.
                    Flaeche(dc, Pinsel(242, 196, 30), Stift(Rgb(26, 26, 26), 8, true), P(800, 300), P(900, 470), P(700, 470));
                    Flaeche(dc, Pinsel(26, 26, 26), null, P(812, 340), P(780, 410), P(806, 410), P(786, 452), P(830, 386), P(804, 386), P(826, 340));
                    dc.DrawRoundedRectangle(Pinsel(34, 36, 38), null, new Rect(1130, 520, 36, 160), 10, 10);
                }
                else
                {
                    // The open door is a quadrilateral hinged at the cabinet's right edge (x
                    // 1220), whose far edge (1440) is taller, for a perspective effect.
                    Flaeche(dc, Verlauf(Rgb(192, 194, 190), Rgb(168, 170, 166), 0), Stift(Rgb(138, 140, 136), 3), P(1220, 80), P(1440, 30), P(1440, 1170), P(1220, 1120));
                    Flaeche(dc, Pinsel(242, 242, 238), null, P(1270, 200), P(1400, 172), P(1400, 520), P(1270, 540));
                    // Eight ruled lines on the door sheet, each rising 24 px over its 110-px
                    // length, run at a pitch of 36 px from y 230.
                    for (int i = 0; i < 8; i++) dc.DrawLine(Stift(Rgb(154, 156, 160), 2), P(1280, 230 + i * 36), P(1390, 206 + i * 36));

                    dc.DrawRectangle(Pinsel(240, 240, 236), null, Erweitert(gehaeuse, -20));
                    var montiert = bild == Schaltschrankbild.NeuMontiert;
                    // The label table has four rows of eight slots; an empty string leaves a gap
                    // unless the slot is wide.
                    var beschriftung = new[]
                    {
                        new[] { "FI 1", "", "", "Licht", "Steckd.", "Steckd.", "Bad", "Flur" },
                        new[] { "FI 2", "", "", "Küche", "Herd", "Herd", "Herd", "Spülm." },
                        new[] { "Werkst.", "Werkst.", "Außen", "Garage", "Reserve", "", "", "" },
                        new[] { "Lüftung", "Heizung", "Reserve", "", "", "", "", "" }
                    };
                    for (int r = 0; r < 4; r++)
                    {
                        double y = 220 + r * 220;
                        dc.DrawRectangle(Pinsel(208, 210, 206), null, new Rect(420, y - 40, 760, 180));  // Hutschienenleiste
                        dc.DrawRectangle(Pinsel(255, 255, 255), Stift(Rgb(176, 178, 174), 1.5), new Rect(430, y - 34, 740, 30));  // Klemmenzeile
                        double x = 440;
                        // Slots in rows 0 and 1 start with a 152-px wide device and the rest are
                        // 76 px. In row 0, "FI 1" spans 440–592, the two empty slots advance x to
                        // 744, and "Licht" starts there; the x < 1150 bound is never reached,
                        // since row 0 ends at 1124.
                        for (int s = 0; s < 8 && x < 1150; s++)
                        {
                            bool breit = r < 2 && s == 0;
                            double bw = breit ? 152 : 76;
                            string bz = beschriftung[r][s];
                            // An empty label skips the drawing but still advances x, so gaps keep
                            // the column positions of the devices after them.
                            if (bz.Length == 0 && !breit) { x += bw; continue; }
                            var automat = new Rect(x + 3, y, bw - 6, 130);
                            dc.DrawRoundedRectangle(Verlauf(Rgb(250, 250, 248), Rgb(224, 224, 220), 90), Stift(Rgb(168, 170, 166), 1.5), automat, 6, 6);
                            bool ausgeloestFI = bild == Schaltschrankbild.Ausgeloest && r == 2 && s == 0;
                            bool neuFI = bild == Schaltschrankbild.Ausgeloest && r == 1 && s == 0;
                            // In the Ausgeloest state the lever of the first device in row 1 and
                            // the first device in row 2 is drawn 40 px lower (y + 70 instead of y
                            // + 30); the dark slot behind it is drawn first so the lever covers
                            // it.
                            var hebel = new Rect(automat.X + automat.Width / 2 - 12, ausgeloestFI || neuFI ? y + 70 : y + 30, 24, 36);
                            dc.DrawRectangle(Pinsel(96, 100, 104), null, new Rect(automat.X + automat.Width / 2 - 16, y + 26, 32, 84));
                            dc.DrawRoundedRectangle(breit ? Pinsel(46, 98, 200) : Pinsel(38, 40, 42), null, hebel, 4, 4);
                            // Only wide devices get the blue lever and the round "T" button.
                            if (breit)
                            {
                                dc.DrawEllipse(Pinsel(232, 194, 30), Stift(Rgb(106, 96, 32), 1.5, true), P(automat.X + 22, y + 100), 11, 11);
                                Text(dc, "T", automat.X + 22, y + 88, 18, Pinsel(26, 26, 26), SansFett, true);
                            }
                            // A newly mounted board gets bold 16-pt labels at y − 31; the other
                            // states get handwritten 17-pt labels 5 px higher.
                            Text(dc, bz, x + bw / 2, montiert ? y - 31 : y - 36, montiert ? 16 : 17, Pinsel(38, 42, 48), montiert ? SansFett : Handschrift, true);
                            x += bw;
                        }
                    }
                    // The inspection sticker appears only in the NeuMontiert state, over the lower
                    // right of the board.
                    if (montiert)  // mit Prüfplakette
                    {
                        dc.DrawRoundedRectangle(Pinsel(255, 255, 255), Stift(Rgb(46, 142, 74), 4), new Rect(900, 1000, 240, 80), 8, 8);
                        Text(dc, "geprüft 12/2026", 1020, 1010, 26, Pinsel(30, 110, 54), SansFett, true);
                        Text(dc, "(Muster)", 1020, 1042, 22, Pinsel(30, 110, 54), Sans, true);
                    }
                }
                // Vignette is outside the if/else, so every variant gets the same vignette.
                Vignette(dc, 60);
            }, 7, saat));

        // =================================================================
        // Installationswand: Wasserleitungen vor gefliester Wand oder Rohrleitungen vor Wandfeldern,
        // optional mit Zollstock und als Nahaufnahme (2-fach um den Fluchtpunkt vergrößert).
        public static BitmapSource Installationswand(Installationsart art, bool zollstock, int saat, bool nah = false)
            => Sta.Run(() => Rendern(dc =>
            {
                var z = new Random(saat);
                bool wasser = art == Installationsart.Wasserleitungen;
                // The vanishing point is the centre of the 2× zoom; with nah at (700, 700), only
                // about x 350–1150 and y 400–1000 of the scene remain in the frame.
                var fluchtpunkt = wasser ? P(700, 700) : P(330, 560);
                // The transform pushed here must be popped before the vignette at the end, so that
                // the vignette is not scaled with the scene.
                if (nah) dc.PushTransform(new ScaleTransform(2, 2, fluchtpunkt.X, fluchtpunkt.Y));

                if (wasser)
                {
                    // gefliester Bau
                    dc.DrawRectangle(Pinsel(201, 196, 184), null, new Rect(-200, -200, 2000, 1280));
                    // Tile rows are 75 px high. ((y + 200) / 75) % 2 alternates 0 and 1, which
                    // shifts each second row's joints by 150, half the 300-px tile width: row 0
                    // has joints at −200, 100 and so on, row 1 at −50, 250 and so on.
                    for (double y = -200; y < 1080; y += 75)
                    {
                        dc.DrawLine(Stift(Rgb(168, 162, 150), 4), P(-200, y), P(1800, y));
                        for (double x = -200 + (((y + 200) / 75) % 2) * 150; x < 1800; x += 300)
                            dc.DrawLine(Stift(Rgb(168, 162, 150), 4), P(x, y), P(x, y + 75));
                    }
                    // The grain uses the same oversized rectangle as the wall, which reaches past
                    // the frame on every side.
                    Koernung(dc, z, new Rect(-200, -200, 2000, 1280), 3000, Rgb(192, 186, 174), 12, 1, 3, 130);
                }
                else
                {
                    // Wandfelder
                    dc.DrawRectangle(Verlauf(Rgb(200, 204, 196), Rgb(180, 184, 176), 0), null, new Rect(-200, -200, 2000, 1280));
                    // Panel seams at x −50, 750 and 1550, spaced 800 apart.
                    foreach (double vx in new[] { -50.0, 750, 1550 })
                        dc.DrawLine(Stift(Rgb(168, 172, 164), 3), P(vx, -200), P(vx, 1080));
                }
                // Boden
                dc.DrawRectangle(Verlauf(Rgb(154, 152, 146), Rgb(124, 122, 116), 90), null, new Rect(-200, 1080, 2000, 400));
                // The floor starts at y 1080, where the wall rectangle ends, and its grain is
                // confined to the floor rectangle.
                Koernung(dc, z, new Rect(-200, 1080, 2000, 400), Hoehe, Rgb(140, 138, 132), 14, 1, 3, 150);

                var verputz = Verlauf(Rgb(218, 222, 226), Rgb(150, 156, 162), 0);
                // The same gradient brush, verputz, is used for the plinth, the top band, the four
                // pillars and the crossbars that follow.
                dc.DrawRectangle(verputz, null, new Rect(-200, 1050, 2000, 30));    // Sockel
                dc.DrawRectangle(verputz, null, new Rect(-200, -200, 2000, 226));   // erhabenes Oberfeld
                // Four 50-px pillars at a pitch of 375 px; each gets a dark line at +8, a light
                // line at +40, and a 70-px edge mark across it at y 480.
                foreach (double cx in new[] { 100.0, 475, 850, 1225 })
                {
                    dc.DrawRectangle(verputz, null, new Rect(cx, 0, 50, 1050));
                    dc.DrawLine(Stift(Rgb(122, 128, 134), 3), P(cx + 8, 0), P(cx + 8, 1050));
                    dc.DrawLine(Stift(Rgb(244, 246, 248), 2), P(cx + 40, 0), P(cx + 40, 1050));
                    dc.DrawLine(Stift(Rgb(80, 82, 88, 220), 2.5), P(cx - 10, 480), P(cx + 60, 480));  // Putzkante
                }
                TextGedreht(dc, "+1,00 m", 865, 440, 30, Pinsel(64, 66, 72, 230), Handschrift, -3);

                // seitliche Felder
                dc.DrawRectangle(Verlauf(Rgb(224, 228, 222), Rgb(204, 210, 202), 0), Stift(Rgb(244, 246, 242), 3), new Rect(-200, -200, 300, 1280));
                dc.DrawRectangle(Verlauf(Rgb(204, 210, 202), Rgb(224, 228, 222), 0), Stift(Rgb(244, 246, 242), 3), new Rect(1500, -200, 300, 1280));
                for (double hy = 60; hy < 1050; hy += 150)
                {
                    dc.DrawEllipse(Pinsel(106, 112, 118), null, P(70, hy), 4, 4);
                    dc.DrawEllipse(Pinsel(106, 112, 118), null, P(1530, hy), 4, 4);
                }

                // Both local functions pass the same local variable daten by reference, so every
                // pipe call gets the same context with this dc.
                var daten = new Leitungskontext { dc = dc };
                void Leitung(Color farbe, params Point[] punkte) => Wasserleitung(farbe, punkte, ref daten);
                void Rohr(params Point[] punkte) => Rohrstrang(punkte, ref daten);
                if (wasser)
                {
                    // Querriegel auf Höhe 750
                    dc.DrawRectangle(verputz, Stift(Rgb(122, 128, 134), 2), new Rect(475, 738, 425, 26));
                    // Querriegel auf Höhe 420
                    dc.DrawRectangle(verputz, Stift(Rgb(122, 128, 134), 2), new Rect(850, 408, 425, 26));
                    var blau = Rgb(58, 110, 192); var rot = Rgb(200, 58, 58);
                    // The blue and red pipes each go up from y 1090 in two stages; the end points
                    // of each call are exactly the positions of the brass markers placed below.
                    Leitung(blau, P(560, 1090), P(560, 750), P(620, 750));
                    Leitung(blau, P(560, 750), P(560, 420), P(1000, 420));
                    Leitung(rot, P(780, 1090), P(780, 750), P(710, 750));
                    Leitung(rot, P(780, 750), P(780, 470), P(1090, 470), P(1090, 420));
                    // Marker an den Leitungsenden
                    foreach (var (mx, my, c) in new[] { (620.0, 750.0, blau), (710.0, 750.0, rot), (1000.0, 420.0, blau), (1090.0, 420.0, rot) })
                    {
                        // The brass squares are 48 px, centred on the pipe ends, with a ring in
                        // the pipe's colour drawn over them.
                        dc.DrawRectangle(Verlauf(Rgb(184, 138, 60), Rgb(226, 190, 106), 90), Stift(Rgb(138, 98, 32), 2), new Rect(mx - 24, my - 24, 48, 48));
                        dc.DrawEllipse(Pinsel(242, 242, 240), Stift(Pinsel(c), 5, true), P(mx, my), 15, 15);
                    }
                }
                else
                {
                    // Rohrleitungen
                    Rohr(P(330, -200), P(330, 450));
                    // The pipe ends at (330, 450), (330, 900), (1050, 900) and (1093, 900) are the
                    // same points that get the green markers further below.
                    Rohr(P(300, -200), P(300, 860), P(330, 900));
                    Rohr(P(342, 920), P(360, 860), P(1030, 860), P(1050, 900));
                    Rohr(P(1150, -200), P(1150, 860), P(1093, 900));
                    // The openings are centred at x 500 and 875, the middles of the pillars at 475
                    // and 850, on the height of the horizontal pipe (860).
                    foreach (double wx in new[] { 475.0, 850 })  // Wanddurchbrüche
                        dc.DrawEllipse(Pinsel(42, 44, 46), null, P(wx + 25, 860), 14, 14);
                    // Markierungen an den Rohrenden
                    foreach (var (hx, hy) in new[] { (330.0, 450.0), (330.0, 900.0), (1050.0, 900.0), (1093.0, 900.0) })
                    {
                        // A translucent shadow offset by (4, 6) is drawn under each green marker.
                        dc.DrawEllipse(Pinsel(0, 0, 0, 50), null, P(hx + 4, hy + 6), 30, 30);
                        dc.DrawEllipse(Verlauf(Rgb(94, 170, 110), Rgb(58, 122, 74), 90), Stift(Rgb(42, 90, 54), 3, true), P(hx, hy), 30, 30);
                        dc.DrawEllipse(Pinsel(42, 90, 54), null, P(hx, hy), 18, 18);
                    }
                }

                if (zollstock)
                {
                    // Only the x position differs between the two kinds of installation (920 or
                    // 380); the other arguments are the same.
                    if (wasser) Zollstock(dc, 920, 1080, -90, 0, 110, 6);
                    else Zollstock(dc, 380, 1080, -90, 0, 110, 6);
                }

                // Popping here matches the PushTransform above, so it happens only when nah is
                // set.
                if (nah) dc.Pop();
                Vignette(dc, 70);
            }, 7, saat));
    }
}
