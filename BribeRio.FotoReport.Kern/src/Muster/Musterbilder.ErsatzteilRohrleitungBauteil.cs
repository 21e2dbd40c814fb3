/*
 * Draws made-up sample photos as vector graphics and returns each as a BitmapSource, with one
 * method per motif: spare part, pipework and building component. Each method passes a drawing
 * lambda to Rendern, wraps that call in Sta.Run, and creates a Random seeded from saat inside the
 * lambda, so the same seed gives the same scatter, grain and blob shapes. The enum argument
 * selects which branch is drawn. Inside a branch, shapes are painted in order, so each later call
 * covers the earlier ones. All three methods use the shared helpers of the partial class, such as
 * Pinsel, Verlauf, Koernung, Klecks and Vignette.
 */
using BribeRio.FotoReport.Kern.Bilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.Kern.Muster
{
    /// <summary>
    /// Erzeugt fiktive Beispielbilder als Grafik — keine echten Fotos.
    /// </summary>
    public static partial class Musterbilder
    {
        /// <summary>Ersatzteil-Aufnahme: Schalldämpfer oder Luftfilter.</summary>
        public static BitmapSource Ersatzteil(Teilart art, bool anschluss, int saat) =>
            Sta.Run(() => Rendern(dc =>
            {
                // Random draws are used up in drawing order. Adding a new random call before the
                // grain or the rust spots therefore moves every later spot, even when the seed
                // stays the same.
                var zufall = new Random(saat);
                dc.DrawRectangle(Pinsel(0x3A, 0x3E, 0x42), null, new Rect(0, 0, Breite, Hoehe));
                // Grid lines are placed 40 units apart starting at 0, so lines fall at 0, 40, 80
                // and so on. Each vertical line runs from y 0 to y 1200.
                for (var x = 0d; x < Breite; x += 40)
                    dc.DrawLine(Stift(Rgb(0x4A, 0x4E, 0x52), 1.5), P(x, 0), P(x, 1200));
                for (var y = 0d; y < 1200; y += 40)
                    dc.DrawLine(Stift(Rgb(0x4A, 0x4E, 0x52), 1.5), P(0, y), P(Breite, y));

                // This fixed point is the centre of the silencer, the sleeve and the zoom
                // transform, so all the radii below are measured from it.
                var bildmitte = P(760, 560);
                // Both air filter kinds take this branch. Any other Teilart takes the else branch
                // with the caliper.
                if (art is Teilart.LuftfilterAlt or Teilart.LuftfilterNeu)
                {
                    var verbraucht = art is Teilart.LuftfilterAlt;
                    var rahmen = new Rect(260, 220, 1080, 700);
                    Schatten(dc, rahmen, 4, 10, 14, 24);
                    dc.DrawRectangle(Verlauf(Rgb(0xC8, 0xCC, 0xD0), Rgb(0x9A, 0xA0, 0xA6), 90), null, rahmen);
                    // The filter medium area is taken from the frame with an offset of -34. The
                    // pleats and the grain below are bounded by this rectangle.
                    var mitte = Erweitert(rahmen, -34);

                    // Filtermedium
                    dc.DrawRectangle(
                        verbraucht
                            ? Fleckfuellung(Rgb(0x7A, 0x72, 0x62), Rgb(0xA8, 0xA2, 0x92))
                            : Pinsel(0xF2, 0xF2, 0xEE),
                        null, mitte);

                    // V-Falten
                    for (var x = mitte.X; x < mitte.Right; x += 26)
                    {
                        dc.DrawLine(Stift(verbraucht ? Rgb(0x5A, 0x54, 0x46, 160) : Rgb(0xC8, 0xCA, 0xC8), 3), P(x, mitte.Y), P(x, mitte.Bottom));
                        dc.DrawLine(Stift(verbraucht ? Rgb(0xB8, 0xB0, 0xA0, 120) : Rgb(0xFF, 0xFF, 0xFF), 2), P(x + 12, mitte.Y), P(x + 12, mitte.Bottom));
                    }
                    // Only the used filter gets grain, so this is the only place where the filter
                    // branch reads from zufall.
                    if (verbraucht) Koernung(dc, zufall, mitte, Breite, Rgb(0x6A, 0x62, 0x52), 20, 1, 3.5, 160);

                    // Etikett
                    dc.DrawRectangle(Pinsel(0xFF, 0xFF, 0xFF), null, new Rect(300, 240, 360, 120));
                    // The label text is the same for new and used filters. Only the medium
                    // underneath it changes.
                    Text(dc, "Filterklasse ePM10 50 %", 314, 252, 24, Brushes.Black, SansFett);
                    Text(dc, "592 × 287 × 48 mm", 314, 288, 24, Brushes.Black, Sans);
                    Text(dc, "(Muster)", 314, 322, 22, Brushes.Black, Sans);
                }
                else
                {
                    // When anschluss is set, the part is scaled 2.4 times around bildmitte, so the
                    // centre stays in place while the part fills more of the image. The matching
                    // Pop must come before the caliper is drawn so the caliper is not scaled.
                    if (anschluss) dc.PushTransform(new ScaleTransform(2.4, 2.4, bildmitte.X, bildmitte.Y));
                    // The caliper reading depends on two inputs. A new silencer shows 20,02 with
                    // anschluss and 84,12 without it. Any other kind shows 19,98 with anschluss
                    // and 47,00 without it.
                    var beschriftung = art == Teilart.SchalldaempferNeu
                        ? (anschluss ? "20,02" : "84,12")
                        : (anschluss ? "19,98" : "47,00");
                    if (art == Teilart.SchalldaempferNeu)
                    {
                        var zacken = new List<Point>();
                        const int n = 32;
                        // Each of the 32 teeth adds four points: an outer point at the base angle,
                        // inner points at 0.18 and 0.50 of one step, and an outer point at 0.68 of
                        // a step. That gives 128 points in total, with one step being 2π/32, about
                        // 0.196 rad.
                        for (var i = 0; i < n; i++)
                        {
                            var winkel = i * Math.PI * 2 / n;
                            var schritt = Math.PI * 2 / n;
                            // Teeth 5 and 6 use an inner radius of 296 instead of 334. They stick
                            // out only 6 units past the outer radius of 290 instead of 44, which
                            // gives two shallow teeth.
                            var tief = i is 5 or 6;
                            const double aussen = 290;
                            var innen = tief ? 296 : 334;
                            zacken.Add(P(bildmitte.X + Math.Cos(winkel) * aussen, bildmitte.Y + Math.Sin(winkel) * aussen));
                            zacken.Add(P(bildmitte.X + Math.Cos(winkel + schritt * .18) * innen, bildmitte.Y + Math.Sin(winkel + schritt * .18) * innen));
                            zacken.Add(P(bildmitte.X + Math.Cos(winkel + schritt * .50) * innen, bildmitte.Y + Math.Sin(winkel + schritt * .50) * innen));
                            zacken.Add(P(bildmitte.X + Math.Cos(winkel + schritt * .68) * aussen, bildmitte.Y + Math.Sin(winkel + schritt * .68) * aussen));
                        }
                        // Schlagschatten des Zackenkranzes
                        dc.DrawGeometry(Pinsel(0, 0, 0, 90), null, Vieleck([.. zacken.Select(p => p + new Vector(12, 16))], true));
                        // The gradient origin is set in relative brush coordinates, so the
                        // highlight sits toward the upper left. The brush is frozen before it is
                        // drawn.
                        var koerper = new RadialGradientBrush(Rgb(0xD4, 0xD8, 0xDC), Rgb(0x7A, 0x80, 0x86)) { GradientOrigin = P(.35, .30) };
                        koerper.Freeze();
                        dc.DrawGeometry(koerper, Stift(Rgb(0x4A, 0x50, 0x56), 2, rund: true), Vieleck(zacken, true));
                        // Sicke
                        dc.DrawEllipse(null, Stift(Rgb(0x8A, 0x90, 0x96), 4, rund: true), bildmitte, 250, 250);
                        dc.DrawEllipse(Verlauf(Rgb(0xA8, 0xAE, 0xB4), Rgb(0x6E, 0x74, 0x7A), 45), Stift(Rgb(0x5A, 0x60, 0x66), 3, rund: true), bildmitte, 120, 120);
                        dc.DrawEllipse(Pinsel(0x26, 0x28, 0x2A), null, bildmitte, 50, 50);
                        dc.DrawRectangle(Pinsel(0x26, 0x28, 0x2A), null, new Rect(bildmitte.X - 9, bildmitte.Y - 62, 18, 20));
                        // Rostflecken
                        for (var i = 0; i < 30; i++)
                            dc.DrawEllipse(Pinsel(0x8A, 0x4A, 0x22, (byte)(60 + zufall.Next(80))), null,
                                P(bildmitte.X + (zufall.NextDouble() - .5) * 500, bildmitte.Y + (zufall.NextDouble() - .5) * 500),
                                3 + zufall.NextDouble() * 6, 3 + zufall.NextDouble() * 5);
                        Text(dc, "ZR-32-", bildmitte.X - 92, bildmitte.Y + 70, 30, Pinsel(0x3A, 0x3E, 0x44), Mono);
                        // This digit uses the same font and size as the preceding text but has
                        // alpha 60, so it shows faintly behind it.
                        Text(dc, "4", bildmitte.X + 18, bildmitte.Y + 70, 30, Pinsel(0x3A, 0x3E, 0x44, 60), Mono);
                    }
                    else
                    {
                        // Rundmuffe
                        dc.DrawEllipse(Pinsel(0, 0, 0, 90), null, bildmitte + new Vector(12, 16), 262, 262);
                        var muffe = new RadialGradientBrush(Rgb(0xDE, 0xE2, 0xE6), Rgb(0x86, 0x8C, 0x92)) { GradientOrigin = P(.35, .30) };
                        muffe.Freeze();
                        // The circles are drawn from outside in, with radii 260, 214, 160, 140 and
                        // 100. Each smaller circle covers the middle of the one before it to build
                        // the rim, the groove and the bore.
                        dc.DrawEllipse(muffe, Stift(Rgb(0x4A, 0x50, 0x56), 2, rund: true), bildmitte, 260, 260);
                        dc.DrawEllipse(Pinsel(0x1E, 0x20, 0x22), null, bildmitte, 214, 214);
                        dc.DrawEllipse(Pinsel(0x2A, 0x2C, 0x2E), null, bildmitte, 160, 160);
                        dc.DrawEllipse(muffe, Stift(Rgb(0x4A, 0x50, 0x56), 2, rund: true), bildmitte, 140, 140);
                        dc.DrawEllipse(Pinsel(0x3A, 0x3E, 0x42), null, bildmitte, 100, 100);
                        Text(dc, "47 × 20 × 1", bildmitte.X - 140, bildmitte.Y - 196, 30, Pinsel(0xC8, 0xCC, 0xD0), Mono);
                        // Drawn with alpha 50, so this digit shows only faintly next to the size
                        // text.
                        Text(dc, "4", bildmitte.X + 54, bildmitte.Y - 196, 30, Pinsel(0xC8, 0xCC, 0xD0, 50), Mono);
                    }
                    if (anschluss) dc.Pop();

                    // Messschieber mit Anzeige unten
                    var feld = new Rect(140, 980, 1240, 52);
                    // The caliper shadow is the bar's rectangle shifted by (8, 10) and drawn first
                    // so the bar covers most of it.
                    dc.DrawRectangle(Pinsel(0, 0, 0, 80), null, new Rect(feld.X + 8, feld.Y + 10, feld.Width, feld.Height));
                    dc.DrawRectangle(Verlauf(Rgb(0xE0, 0xE4, 0xE8), Rgb(0x9A, 0xA0, 0xA6), 90), null, feld);
                    // There are 120 ticks spaced 9.5 apart, starting at 260 (140 + 120). The last
                    // tick falls at 260 + 119 × 9.5 = 1390.5. Every tenth tick (i % 10 == 0) is 20
                    // units long and the others are 10.
                    for (var i = 0; i < 120; i++)
                        dc.DrawLine(Stift(Rgb(0x3A, 0x3E, 0x44), 1.5), P(feld.X + 120 + i * 9.5, feld.Y), P(feld.X + 120 + i * 9.5, feld.Y + (i % 10 == 0 ? 20 : 10)));
                    Flaeche(dc, Verlauf(Rgb(0xE0, 0xE4, 0xE8), Rgb(0x9A, 0xA0, 0xA6)), null,
                        P(140, 980), P(200, 980), P(200, 860), P(160, 860));
                    dc.DrawRoundedRectangle(Verlauf(Rgb(0x3A, 0x3E, 0x44), Rgb(0x22, 0x26, 0x2A), 90), null, new Rect(380, 950, 320, 120), 12, 12);
                    dc.DrawRectangle(Verlauf(Rgb(0xC2, 0xCC, 0xB2), Rgb(0xA4, 0xAE, 0x96), 90), null, new Rect(400, 966, 210, 70));
                    // Segmente returns a horizontal extent for the reading it has drawn. The unit
                    // text is placed that far to the right plus 4, so mm follows readings of any
                    // length.
                    var kursorX = Segmente(dc, beschriftung, 412, 978, 46, Pinsel(0x1A, 0x20, 0x1A));
                    Text(dc, "mm", 412 + kursorX + 4, 1000, 22, Pinsel(0x1A, 0x20, 0x1A), SansFett);
                }
                // The vignette is drawn last so it darkens everything above, including the zoomed
                // part.
                Vignette(dc, 60);
            }, 7, saat));

        /// <summary>Übersichtsaufnahme einer Rohrleitungsführung an der Hallendecke.</summary>
        public static BitmapSource Rohrleitung(Leitungsbild bild, int saat) =>
            Sta.Run(() => Rendern(dc =>
            {
                // Random draws are used first by the wall grain and then by the blob in the defect
                // branch. Changing the grain call therefore changes the blob shape.
                var zufall = new Random(saat);
                // The wall ends at y 1050, and the screed band fills y 1050 to 1200 below it.
                dc.DrawRectangle(Verlauf(Rgb(0xE0, 0xDE, 0xD8), Rgb(0xC8, 0xC6, 0xC0)), null, new Rect(0, 0, Breite, 1050));
                Koernung(dc, zufall, new Rect(0, 0, Breite, 1050), 3600, Rgb(0xD4, 0xD2, 0xCC), 12, 1, 3, 130);
                // Estrich am unteren Bildrand
                dc.DrawRectangle(Verlauf(Rgb(0x92, 0x90, 0x8A), Rgb(0x7A, 0x78, 0x72), 90), null, new Rect(0, 1050, Breite, 150));

                var neu = bild == Leitungsbild.Neu;
                // The new pipework gets light metal gradients and every other Leitungsbild gets
                // copper tones. The shadow variant swaps the two colour stops of each.
                var blech = neu ? Verlauf(Rgb(0xE8, 0xEC, 0xF0), Rgb(0x9A, 0xA0, 0xA6), 90) : Verlauf(Rgb(0xD8, 0x9A, 0x62), Rgb(0x9A, 0x5A, 0x2E), 90);
                var blechSchatten = neu ? Verlauf(Rgb(0x9A, 0xA0, 0xA6), Rgb(0xE8, 0xEC, 0xF0)) : Verlauf(Rgb(0x9A, 0x5A, 0x2E), Rgb(0xD8, 0x9A, 0x62));

                // Langgestreckter Kanal unter der Decke
                dc.DrawRectangle(Pinsel(0, 0, 0, 40), null, new Rect(0, 372, Breite, 44));
                dc.DrawRectangle(blech, null, new Rect(0, 360, Breite, 40));
                // The vertical riser is 40 wide at x 780 and runs from y 380 down to 1060, just
                // past the wall edge.
                dc.DrawRectangle(blechSchatten, null, new Rect(780, 380, 40, 680));
                if (neu)
                {
                    // New pipework gets two dark sleeves. The gap between them, from x 740 to 860,
                    // leaves the joint area around the riser uncovered.
                    dc.DrawRectangle(Verlauf(Rgb(0x8A, 0x8E, 0x92), Rgb(0x5E, 0x62, 0x66), 90), null, new Rect(0, 350, 740, 60));
                    dc.DrawRectangle(Verlauf(Rgb(0x8A, 0x8E, 0x92), Rgb(0x5E, 0x62, 0x66), 90), null, new Rect(860, 350, 740, 60));
                }
                // Halterungen
                foreach (var x in new[] { 260d, 1300 })
                    dc.DrawRectangle(Pinsel(0x5A, 0x5E, 0x62), null, new Rect(x, 350, 30, 70));
                dc.DrawRectangle(Pinsel(0x5A, 0x5E, 0x62), null, new Rect(770, 900, 60, 26));

                // Messingfarbene Teile
                var messing = Verlauf(Rgb(0xB8, 0x8A, 0x3C), Rgb(0xE6, 0xC2, 0x6E));
                // The fitting at the duct junction is brass for every image except the new one.
                dc.DrawRectangle(neu ? Verlauf(Rgb(0xE8, 0xEC, 0xF0), Rgb(0xA4, 0xAA, 0xB0)) : messing, null, new Rect(760, 346, 80, 68));
                dc.DrawRectangle(messing, Stift(Rgb(0x8A, 0x62, 0x20), 2), new Rect(752, 520, 96, 90));
                dc.DrawRoundedRectangle(Pinsel(0x2E, 0x62, 0xC8), null, new Rect(800, 548, 150, 30), 8, 8);

                // U-Profil Richtung Fußboden
                var profil = bild == Leitungsbild.Beanstandet ? Verlauf(Rgb(0x9A, 0x7A, 0x3A), Rgb(0xB8, 0x96, 0x52)) : messing;
                Flaeche(dc, profil, Stift(Rgb(0x6A, 0x4A, 0x18), 2, rund: true),
                    P(752, 740), P(848, 740), P(860, 770), P(848, 800), P(752, 800), P(740, 770));
                dc.DrawRectangle(profil, Stift(Rgb(0x6A, 0x4A, 0x18), 2), new Rect(764, 800, 72, 26));

                // Only Beanstandet adds the deposit, the drip trail, the drops, the catch
                // container and the puddle.
                if (bild == Leitungsbild.Beanstandet)
                {
                    // Ablagerungen im Knick und Tropfen
                    dc.DrawGeometry(Pinsel(0x3E, 0x8E, 0x6E, 150), null,
                        Vieleck(Klecks(zufall, 800, 790, 70, 40, unruhe: .3, n: 72), true));
                    dc.DrawRectangle(Verlauf(Rgb(0x6A, 0x62, 0x52, 90), Rgb(0x6A, 0x62, 0x52, 10), 90), null, new Rect(820, 800, 60, 250));
                    for (var i = 0; i < 4; i++)
                        dc.DrawEllipse(Pinsel(0xD8, 0xE4, 0xEA, 220), Stift(Rgb(0x4A, 0x5A, 0x62, 180), 1.5, rund: true),
                            P(806 + i % 2 * 6, 850 + i * 36), 6, 9);
                    // Auffangbehälter
                    dc.DrawRectangle(Verlauf(Rgb(0x6E, 0x74, 0x7A), Rgb(0x4A, 0x50, 0x56)), null, new Rect(700, 990, 200, 110));
                    // The dark ellipse forms the container opening. The smaller translucent
                    // ellipse 4 units lower shows the liquid inside it.
                    dc.DrawEllipse(Pinsel(0x3A, 0x40, 0x46), null, P(800, 990), 100, 16);
                    dc.DrawEllipse(Pinsel(0x6A, 0x7E, 0x8A, 200), null, P(800, 994), 84, 11);
                    // Pfütze am Boden
                    dc.DrawEllipse(Verlauf(Rgb(0x6E, 0x7E, 0x88, 150), Rgb(0x8E, 0x9E, 0xA8, 120), 90), null, P(980, 1110), 160, 24);
                }
                Vignette(dc, 70);
            }, 7, saat));

        /// <summary>Aufnahme eines Bauteils je nach Befund.</summary>
        public static BitmapSource Bauteil(Bauteilbefund befund, int saat) =>
            Sta.Run(() => Rendern(dc =>
            {
                var zufall = new Random(saat);
                // Both socket findings return early. They call Vignette themselves because the
                // vignette at the end of the method is not reached.
                if (befund is Bauteilbefund.SteckdoseLose or Bauteilbefund.SteckdoseBefestigt)
                {
                    dc.DrawRectangle(Verlauf(Rgb(0xEE, 0xEB, 0xE5), Rgb(0xD6, 0xD2, 0xCA), 20), null, new Rect(0, 0, Breite, Hoehe));
                    Koernung(dc, zufall, new Rect(0, 0, Breite, Hoehe), 3000, Rgb(0xE2, 0xDE, 0xD6), 7, 1, 2.6, 120);
                    var lose = befund == Bauteilbefund.SteckdoseLose;
                    // The loose socket passes 9 instead of 0 and the lose flag. Everything else
                    // about the socket is the same in both cases.
                    Steckdose(dc, P(800, 560), 420, lose ? 9 : 0, lose);
                    Vignette(dc, 55);
                    return;
                }

                if (befund == Bauteilbefund.TuerzargeBeschaedigt)
                {
                    // Mauerwerk links, Zarge in der Mitte, Schaden an der Kante.
                    dc.DrawRectangle(Verlauf(Rgb(0xEC, 0xE9, 0xE2), Rgb(0xD8, 0xD4, 0xCC), 0), null, new Rect(0, 0, 640, 1200));
                    dc.DrawRectangle(Verlauf(Rgb(0xFA, 0xFA, 0xF8), Rgb(0xE4, 0xE4, 0xE0), 0), Stift(Rgb(0xC8, 0xC8, 0xC4), 2), new Rect(640, 0, 300, 1200));
                    dc.DrawRectangle(Verlauf(Rgb(0xE6, 0xE6, 0xE2), Rgb(0xD0, 0xD0, 0xCC), 0), null, new Rect(940, 0, 120, 1200));
                    dc.DrawRectangle(Verlauf(Rgb(0x6E, 0x5E, 0x4C), Rgb(0x4E, 0x40, 0x32), 0), null, new Rect(1060, 0, 540, 1200));
                    // The damage shape is a random blob of 72 points centred at (700, 620), so its
                    // outline depends on saat.
                    var loch = Vieleck(Klecks(zufall, 700, 620, 90, 46, unruhe: .35, n: 72), true);
                    dc.DrawGeometry(Verlauf(Rgb(0xD8, 0xB8, 0x86), Rgb(0xB8, 0x94, 0x60), 90), Stift(Rgb(0x8A, 0x6A, 0x3E), 3, rund: true), loch);
                    dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 60), Rgb(0, 0, 0, 0)), null, P(700, 640), 160, 90);
                    for (var i = 0; i < 5; i++)
                        dc.DrawLine(Stift(Rgb(0x8A, 0x6A, 0x3E, 160), 2, rund: true), P(640 + i * 20, 600 + i * 6), P(700 + i * 22, 610 + i * 8));
                    Vignette(dc, 55);
                    return;
                }

                // Any finding that is neither a socket nor the damaged frame reaches this shared
                // background of wall, board and a blue-grey area.
                dc.DrawRectangle(Verlauf(Rgb(0xE8, 0xE4, 0xDC), Rgb(0xD2, 0xCE, 0xC6), 0), null, new Rect(0, 0, Breite, Hoehe));
                Koernung(dc, zufall, new Rect(0, 0, 380, 1200), 800, Rgb(0xDE, 0xDA, 0xD2), 8, 1, 2.4, 120);
                // Gipskartonplatte
                var platte = Verlauf(Rgb(0xFB, 0xFB, 0xFA), Rgb(0xDC, 0xDE, 0xDE));
                dc.DrawRectangle(platte, Stift(Rgb(0xC0, 0xC2, 0xC2), 2), new Rect(380, 0, 190, 1200));
                dc.DrawRectangle(Verlauf(Rgb(0xF4, 0xF4, 0xF2), Rgb(0xD6, 0xD8, 0xD8)), Stift(Rgb(0xC0, 0xC2, 0xC2), 2), new Rect(570, 0, 150, 1200));
                dc.DrawRectangle(Verlauf(Rgb(0x6E, 0x82, 0x96), Rgb(0xA8, 0xBC, 0xCC), 60), null, new Rect(720, 0, 880, 1200));
                // Lichtreflex
                Flaeche(dc, Pinsel(0xFF, 0xFF, 0xFF, 40), null, P(720, 700), P(1300, 0), P(1500, 0), P(720, 950));
                // A dark strip 16 wide is centred on x 720, the edge where the board meets the
                // blue area. Both the cable and the fitting are drawn relative to it.
                dc.DrawRectangle(Pinsel(0x1E, 0x20, 0x22), null, new Rect(712, 0, 16, 1200));

                // For ApparatAbgehaengt, only a hanging cable is drawn. Every other remaining
                // finding draws the mounted fitting.
                if (befund == Bauteilbefund.ApparatAbgehaengt)
                {
                    // Herabhängendes Kabel
                    var geo = new StreamGeometry();
                    // The geometry context is closed by the using block before Freeze. Freezing an
                    // open StreamGeometry is not possible.
                    using (var ctx = geo.Open())
                    {
                        // The figure is neither filled nor closed, so only a stroke is drawn and
                        // the two Bezier segments form an open path.
                        ctx.BeginFigure(P(720, 420), false, false);
                        ctx.BezierTo(P(860, 460), P(900, 620), P(760, 660), true, true);
                        ctx.BezierTo(P(700, 680), P(690, 720), P(720, 760), true, true);
                    }
                    geo.Freeze();
                    // A light patch at x 712 to 728 covers the dark strip where the cable hangs.
                    // The cable is then stroked twice: first a 22-wide translucent stroke as its
                    // shadow, then a 16-wide dark stroke on top.
                    dc.DrawRectangle(Pinsel(0xD8, 0xDA, 0xDA), null, new Rect(712, 420, 16, 340));
                    dc.DrawGeometry(null, Stift(Rgb(0, 0, 0, 60), 22, rund: true), geo);
                    dc.DrawGeometry(null, Stift(Rgb(0x1E, 0x20, 0x22), 16, rund: true), geo);
                }
                else
                {
                    dc.DrawRoundedRectangle(Verlauf(Rgb(0xD8, 0xDC, 0xE0), Rgb(0x9A, 0xA0, 0xA6)), Stift(Rgb(0x6A, 0x70, 0x76), 2, rund: true), new Rect(590, 90, 110, 200), 12, 12);
                    dc.DrawEllipse(Pinsel(0x4A, 0x50, 0x56), null, P(645, 160), 14, 14);
                    Flaeche(dc, Pinsel(0x2A, 0x2E, 0x32), null, P(638, 154), P(652, 154), P(658, 160), P(652, 166), P(638, 166), P(632, 160));
                    dc.DrawRoundedRectangle(Verlauf(Rgb(0xFA, 0xFA, 0xF8), Rgb(0xDC, 0xDE, 0xDE)), Stift(Rgb(0xB8, 0xBA, 0xBA), 2, rund: true), new Rect(600, 640, 70, 90), 14, 14);
                    dc.DrawRoundedRectangle(Verlauf(Rgb(0xFA, 0xFA, 0xF8), Rgb(0xDC, 0xDE, 0xDE), 90), Stift(Rgb(0xB8, 0xBA, 0xBA), 2, rund: true), new Rect(615, 690, 40, 240), 16, 16);
                    // The soft shadow uses a fill that fades from alpha 120 to 0. It is drawn last
                    // in this branch, so it lies over the board and the fitting.
                    dc.DrawEllipse(Fleckfuellung(Rgb(0x6A, 0x6E, 0x72, 120), Rgb(0x6A, 0x6E, 0x72, 0)), null, P(560, 360), 40, 110);
                }
                Vignette(dc, 55);
            }, 6, saat));
    }
}
