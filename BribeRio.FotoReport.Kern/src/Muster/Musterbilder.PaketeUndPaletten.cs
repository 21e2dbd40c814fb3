/*
 * Draws synthetic parcel and pallet photographs whose coordinates assume a 1600 by 1200 area, and
 * the same seed always reproduces the same picture. Both methods run their work through Sta.Run
 * and pass a drawing callback plus the seed to Rendern. Inside the callback a Random built from
 * that seed drives the streaks, barcodes, padding, cracks and blotches, so the order of the random
 * draws fixes the picture. Paket measures the label text before rendering so the label size is
 * known, and also returns the label area as fractions of the image size. Palette picks a default
 * print text per load and paints floor, pallet, load, tag, film and optional damage from back to
 * front.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Paket- und Palettenbilder – programmatisch gezeichnet und über die Saat reproduzierbar.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>Paketbild; gibt zusätzlich das Rechteck des Etiketts zurück.</summary>
    public static (BitmapSource bild, Rechteck etikett) Paket(Paketansicht ansicht, Paketinhalt inhalt, string empfaenger, int saat)
        => Sta.Run(() =>
        {
            // The heading line comes first, then one line per '\n'-separated part of the
            // recipient; an empty recipient still adds one empty line, because Split returns a
            // single empty string.
            var texte = new List<string> { "Empfänger:" }.Concat(empfaenger.Split('\n')).ToList();
            // The heading is set at size 24 in Sans and every recipient line at size 30 in
            // SansFett; Width and Height of these measured texts size the label below.
            var ft = texte.Select((t, i) => Satz(t, i == 0 ? 24 : 30, Brushes.Black,
                                                 i == 0 ? Sans : SansFett)).ToList();
            // Width is the widest line rounded up plus 24 padding on each side, but never below
            // 300; a widest line of 310.2 gives 311 + 48 = 359.
            double etBreit = Math.Max(300, Math.Ceiling(ft.Max(t => t.Width)) + 48);
            // Each line counts its height plus a 4 gap, the sum is rounded up, then 48 padding and
            // 110 for barcode and footer are added; lines of 28, 36 and 36 give 112 + 48 + 110 =
            // 270.
            double etHoch = Math.Ceiling(ft.Sum(t => t.Height + 4)) + 48 + 110; // +Strichcode+Fußzeile

            // The label's top left corner is fixed at (860, 300), so a longer text makes it grow
            // to the right and downward from there.
            var etikett = new Rect(860, 300, etBreit, etHoch);
            // Only Verschlossen and VerschlossenBeschaedigt count as closed; every other view
            // draws the open box.
            bool zu = ansicht is Paketansicht.Verschlossen or Paketansicht.VerschlossenBeschaedigt;

            // The label rectangle and measured texts are computed outside Rendern and captured by
            // this callback, so drawing and the returned rectangle use the same values.
            var bild = Rendern(dc =>
            {
                // All later random draws come from this one sequence, so inserting a draw earlier
                // shifts every pattern after it.
                var zufall = new Random(saat);
                // Tischfläche
                dc.DrawRectangle(Verlauf(Rgb(220, 212, 196), Rgb(200, 190, 172), 30), null,
                    new Rect(0, 0, 1600, 1200));
                // Each of the 30 streaks takes three values: its y position, a width of 2 to 5,
                // and an end offset of -10 to +10.
                for (int i = 0; i < 30; i++)
                {
                    double y = zufall.NextDouble() * 1200;
                    dc.DrawLine(Stift(Rgb(184, 172, 150, 70), 2 + zufall.NextDouble() * 3, true),
                        P(0, y), P(1600, y + zufall.NextDouble() * 20 - 10));
                }

                var pappe = Rgb(198, 154, 98);
                var karton = new Rect(380, 250, 840, 640);

                // Schlagschatten des geschlossenen Kartons
                Schatten(dc, karton, 4, 14, 18, 30);

                if (zu)
                {
                    // geschlossener Karton in Vogelperspektive
                    dc.DrawRectangle(Verlauf(Abgewandelt(pappe, 10), Abgewandelt(pappe, -10), 30),
                        Stift(Rgb(138, 100, 54), 2), karton);
                    // Klebeband und Laschen
                    dc.DrawLine(Stift(Rgb(138, 100, 54), 3), P(800, 250), P(800, 890));
                    // Semi-transparent tape strip down the centre seam, plus two flap pieces at
                    // opposite corners.
                    dc.DrawRectangle(Pinsel(168, 122, 70, 160), null, new Rect(760, 240, 80, 660));
                    dc.DrawRectangle(Pinsel(168, 122, 70, 160), null, new Rect(370, 230, 160, 40));
                    dc.DrawRectangle(Pinsel(168, 122, 70, 160), null, new Rect(1070, 870, 160, 40));

                    // Etikett
                    dc.DrawRectangle(Pinsel(0, 0, 0, 40), null,
                        new Rect(etikett.X + 5, etikett.Y + 6, etikett.Width, etikett.Height));
                    // The darker rectangle just drawn is the same label moved by (5, 6), acting as
                    // its shadow under the white label.
                    dc.DrawRectangle(Pinsel(255, 255, 255), Stift(Rgb(176, 178, 180), 2), etikett);
                    // The 24 top inset matches half of the 48 padding reserved in etHoch.
                    double y0 = etikett.Y + 24;
                    foreach (var t in ft)
                    {
                        dc.DrawText(t, P(etikett.X + 24, y0));
                        // Advancing by height plus 4 mirrors the sum in etHoch, so the barcode
                        // starts where that height was reserved.
                        y0 += t.Height + 4;
                    }
                    // The barcode gets 14 gap, 84 height and the label width minus 48, and it
                    // consumes further values from zufall after the streaks.
                    Strichcode(dc, new Rect(etikett.X + 24, y0 + 14, etikett.Width - 48, 84), zufall, Brushes.Black);
                    // The footer text is fixed and does not depend on the recipient.
                    Text(dc, "Paket 1/1 · 2,4 kg", 420, 820, 30, Pinsel(58, 42, 24), Sans);

                    // Only the damaged closed view adds the torn corner and the crack.
                    if (ansicht == Paketansicht.VerschlossenBeschaedigt)
                    {
                        // aufgerissene Ecke links oben
                        Flaeche(dc, Verlauf(Rgb(138, 96, 52), Rgb(106, 70, 34), 45), Stift(Rgb(74, 48, 20), 4, true),
                            P(380, 250), P(560, 250), P(520, 340), P(430, 420), P(380, 430));
                        // Two fold lines start at corners of the torn flap polygon.
                        dc.DrawLine(Stift(Rgb(74, 48, 20), 5, true), P(520, 340), P(600, 360));
                        dc.DrawLine(Stift(Rgb(74, 48, 20), 5, true), P(430, 420), P(450, 500));
                        // Riss in der Pappe
                        Linienzug(dc, Stift(Rgb(42, 26, 12), 4, true),
                            Risspunkte(zufall, P(380, 600), P(470, 700), 14));
                    }
                }
                else
                {
                    // offenes Paket: vier aufgeklappte Laschen, Innenleben
                    var hh = P(470, 330); var hr = P(1130, 330); var ur = P(1130, 810); var ul = P(470, 810);
                    // innenliegende, vorverschobene Laschen machen offensichtlich, dass offen ist
                    var ohl = P(380, 250); var ohr = P(1220, 250); var our = P(1220, 890); var oul = P(380, 890);
                    // The four flaps are drawn before the walls, so the walls cover their inner
                    // edges; each spreads out from two outer corners of the box.
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, 16)), Stift(Rgb(138, 100, 54), 2, true), ohl, ohr, P(1180, 90), P(420, 90));   // hintere Lasche aufgeklappt
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, -4)), Stift(Rgb(138, 100, 54), 2, true), oul, our, P(1180, 1050), P(420, 1050)); // vordere Lasche nach unten
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, 6)), Stift(Rgb(138, 100, 54), 2, true), ohl, oul, P(230, 850), P(230, 290));     // linke Lasche zur Seite
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, 2)), Stift(Rgb(138, 100, 54), 2, true), ohr, our, P(1370, 850), P(1370, 290));   // rechte Lasche zur anderen Seite
                    // Kiste selbst
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, -30)), null, ohl, ohr, hr, hh);
                    // The four walls join the outer rim (ohl…oul) to the inner opening (hh…ul),
                    // each with its own darkening of the cardboard colour.
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, -44)), null, ohl, hh, ul, oul);
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, -36)), null, ohr, our, ur, hr);
                    Flaeche(dc, Pinsel(Abgewandelt(pappe, -22)), null, oul, our, ur, ul);

                    // Innenraum
                    dc.DrawRectangle(Pinsel(Abgewandelt(pappe, -50)), null, new Rect(hh, ur));
                    // Any content other than Dichtungssatz falls through to the measuring device.
                    if (inhalt == Paketinhalt.Dichtungssatz)
                    {
                        // drei kleine Kunststoffbehälter mit Etikett
                        foreach (var (x, y, deg, txt) in new[] {
                            (500d, 360d, -6d, "ET-0012 (Muster)"), (760d, 380d, 4d, "ET-0013 (Muster)"),
                            (560d, 580d, 8d, "ET-0020 (Muster)")})
                        {
                            // Each container is rotated by its own angle about a point near its
                            // centre; every PushTransform is matched by the Pop below.
                            dc.PushTransform(new RotateTransform(deg, x + 130, y + 90));
                            dc.DrawRoundedRectangle(Pinsel(232, 236, 238, 200), Stift(Rgb(184, 190, 194), 2, true),
                                new Rect(x, y, 260, 190), 10, 10);
                            dc.DrawLine(Stift(Rgb(200, 58, 58, 200), 4), P(x + 10, y + 24), P(x + 250, y + 24));
                            dc.DrawEllipse(Pinsel(138, 144, 150), Stift(Rgb(90, 96, 102), 3, true), P(x + 90, y + 110), 48, 48);
                            dc.DrawEllipse(Pinsel(232, 236, 238), null, P(x + 90, y + 110), 18, 18);
                            dc.DrawRectangle(Pinsel(255, 255, 255), null, new Rect(x + 150, y + 60, 100, 40));
                            // The range keeps the first seven characters, so "ET-0013 (Muster)" is
                            // printed as "ET-0013".
                            Text(dc, txt[..7], x + 156, y + 66, 22, Brushes.Black, Mono);
                            // Undoes this container's rotation before the next one is drawn.
                            dc.Pop();
                        }
                        // Papp-Zwischenlage
                        dc.DrawRectangle(Pinsel(244, 244, 240), Stift(Rgb(192, 192, 188), 2, true), new Rect(860, 650, 240, 150));
                        Text(dc, "Dichtungssatz", 876, 690, 26, Pinsel(48, 48, 48), SansFett);
                        Text(dc, "(Muster)", 876, 726, 24, Pinsel(48, 48, 48), Sans);
                    }
                    else
                    {
                        // Messgerät im Koffer
                        dc.DrawRoundedRectangle(Verlauf(Rgb(74, 80, 86), Rgb(46, 51, 56), 90), null,
                            new Rect(520, 380, 560, 380), 30, 30);
                        // Dark rounded bar at the top of the case acting as a handle.
                        dc.DrawRoundedRectangle(Pinsel(34, 38, 42), null, new Rect(720, 400, 160, 40), 14, 14);
                        dc.DrawRectangle(Pinsel(255, 255, 255), null, new Rect(560, 640, 200, 70));
                        Text(dc, "Messgerät", 576, 650, 26, Brushes.Black, SansFett);
                        Text(dc, "MG-7 (Muster)", 576, 680, 22, Brushes.Black, Sans);
                    }

                    // Inhalt: Weichpolster oder verrutschte Unterlagen
                    if (ansicht == Paketansicht.Gepolstert)
                    {
                        // Runs 260 attempts, not 260 pieces: skipped attempts still use two random
                        // values.
                        for (int i = 0; i < 260; i++)
                        {
                            double cx = 470 + zufall.NextDouble() * 660;
                            double cy = 330 + zufall.NextDouble() * 480;
                            // Keeps the area 700–900 by 500–640 free so the device label stays
                            // visible.
                            if (inhalt == Paketinhalt.Messgeraet && cx > 700 && cx < 900 && cy > 500 && cy < 640)
                                continue; // Messgerät bleibt frei
                            // Piece radius is between 26 and 66.
                            double gr = 26 + zufall.NextDouble() * 40;
                            // Next(-16, 10) returns -16 to 9, so most pieces come out slightly
                            // darker than the base colour.
                            var h = Abgewandelt(Rgb(230, 222, 204), zufall.Next(-16, 10));
                            Flaeche(dc, Pinsel(h), Stift(Rgb(168, 158, 136, 150), 1.5, true),
                                P(cx - gr, cy), P(cx - gr * 0.3, cy - gr * 0.8), P(cx + gr * 0.6, cy - gr * 0.6),
                                P(cx + gr, cy + gr * 0.1), P(cx + gr * 0.3, cy + gr * 0.8), P(cx - gr * 0.7, cy + gr * 0.6));
                            dc.DrawLine(Stift(Rgb(176, 166, 144, 160), 1.5, true), P(cx - gr * 0.5, cy), P(cx + gr * 0.4, cy - gr * 0.2));
                        }
                    }
                    else
                    {
                        // Ausdruck verrutscht auf die Innenseite gerutscht
                        dc.PushTransform(new RotateTransform(-5, 1000, 430));
                        // The sheet is drawn under a -5 degree rotation about (1000, 430), undone
                        // by the Pop after the lines.
                        dc.DrawRectangle(Pinsel(251, 251, 248), Stift(Rgb(200, 200, 196), 1.5), new Rect(880, 340, 230, 300));
                        Text(dc, inhalt == Paketinhalt.Dichtungssatz ? "Lieferschein" : "Auftrag",
                             896, 354, 24, Brushes.Black, SansFett);
                        Text(dc, "(fiktiv)", 896, 384, 22, Brushes.Black, Sans);
                        for (int i = 0; i < 8; i++)
                            dc.DrawLine(Stift(Rgb(154, 156, 160), 3), P(896, 430 + i * 24), P(1080 - (i % 3) * 30, 430 + i * 24));
                        dc.Pop();
                    }
                }
                // Vignette is drawn last so it darkens everything painted before it.
                Vignette(dc, 55);
            }, saat: saat);

            // The label area grows by 4 on each side and is divided by the image size; a 300 × 270
            // label gives (0.535, 0.2467, 0.1925, 0.2317). The open box draws no label, so it
            // returns an empty rectangle.
            var rel = zu
                ? new Rechteck((etikett.X - 4) / 1600, (etikett.Y - 4) / 1200, (etikett.Width + 8) / 1600, (etikett.Height + 8) / 1200)
                : new Rechteck(0, 0, 0, 0);
            return (bild, rel);
        });

    /// <summary>Palettenbild aus schrägem Vogelperspektive-Blickwinkel.</summary>
    public static BitmapSource Palette(Ladung ladung, bool beschaedigt, int saat, string aufdruck = "")
        => Sta.Run(() => Rendern(dc =>
        {
            // An empty print text is replaced inside the callback, so this default is used for
            // every bag or sack below.
            if (aufdruck.Length == 0)
                aufdruck = ladung == Ladung.Fliesenkleber ? "Fliesenkleber · 25 kg" : "KP-40";
            // z drives the floor grain, the barcode and the damage shapes in that order.
            var z = new Random(saat);
            // Hallenboden mit schwacher Perspektive
            dc.DrawRectangle(Verlauf(Rgb(208, 210, 208), Rgb(180, 182, 180), 90), null, new Rect(0, 0, 1600, 760));
            // Two blue upright racks at x = 80 and x = 1440, each with holes every 60 from y = 60
            // to 720.
            foreach (var db in new double[] { 80, 1440 })
            {
                dc.DrawRectangle(Pinsel(46, 90, 154), null, new Rect(db, 0, 60, 760));
                for (double y = 60; y < 760; y += 60)
                    dc.DrawEllipse(Pinsel(26, 58, 106), null, P(db + 30, y), 6, 6);
            }
            // Geh-/Fahrwege
            foreach (var gx in new double[] { 180, 480 })
                dc.DrawRectangle(Pinsel(224, 106, 30), null, new Rect(0, gx, 1600, 44));

            // einfache Boden-Textur (Fliese)
            dc.DrawRectangle(Verlauf(Rgb(156, 158, 156), Rgb(132, 134, 132), 90), null, new Rect(0, 760, 1600, 440));
            // The grain is limited to the floor rectangle and consumes values from z before the
            // barcode does.
            Koernung(dc, z, new Rect(0, 760, 1600, 440), 2000, Rgb(144, 146, 144), 12, 1, 3, 130);
            // gelbe Bodenmarkierung
            Flaeche(dc, Pinsel(232, 194, 30), null, P(0, 1120), P(1600, 1060), P(1600, 1090), P(0, 1150));
            // Soft elliptical shadow under the pallet, fading from dark to transparent.
            dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 120), Rgb(0, 0, 0, 0)), null, P(800, 990), 520, 50);

            // Palettenstapel (liegend im Bild)
            var frisch = Verlauf(Rgb(216, 184, 134), Rgb(184, 150, 98), 90);
            // Top deck, three blocks, then bottom deck: the pallet spans y = 900 to 992.
            dc.DrawRectangle(frisch, null, new Rect(420, 900, 760, 24));
            foreach (var ex in new double[] { 420, 760, 1100 })
                dc.DrawRectangle(Verlauf(Rgb(200, 166, 114), Rgb(160, 126, 78), 90), null,
                    new Rect(ex, 924, 80, 50));
            dc.DrawRectangle(frisch, null, new Rect(420, 974, 760, 18));

            // Ladung darauf
            var y1 = ladung == Ladung.Fliesenkleber ? 520 : 440;
            // Both loads end at y = 900 on the top deck; the Fliesenkleber stack is lower (520 to
            // 900) than the sacks (440 to 900). gebinde places the tag, the film and the damage.
            var hoehe = ladung == Ladung.Fliesenkleber ? 380 : 460;
            var gebinde = new Rect(430, y1, 740, hoehe);
            if (ladung == Ladung.Fliesenkleber)
            {
                // Tütenstapel: drei Tüten je Lage in vier Lagen
                for (int lage = 0; lage < 4; lage++)
                    for (int tx = 0; tx < 3; tx++)
                    {
                        // Bags are 247 apart, odd layers shifted 10 to the right, each layer 95
                        // higher; layer 3, bag 2 lands at (934, 520), the top of gebinde.
                        var tuete = new Rect(430 + tx * 247 + (lage % 2) * 10, 805 - lage * 95, 240, 92);
                        dc.DrawRoundedRectangle(Verlauf(Rgb(236, 232, 220), Rgb(204, 198, 182), 90),
                            Stift(Rgb(168, 162, 146), 2, true), tuete, 30, 30);
                        dc.DrawRectangle(Pinsel(78, 138, 90), null, new Rect(tuete.X + 20, tuete.Y + 20, 200, 22));
                        Text(dc, aufdruck, tuete.X + 22, tuete.Y + 48, 20, Pinsel(48, 52, 48), Sans);
                    }
            }
            else
            {
                // Sackpalette (drei Lagen zu je zwei Säcken)
                for (int lage = 0; lage < 3; lage++)
                    for (int sp = 0; sp < 2; sp++)
                    {
                        // Sacks are 372 apart and 152 per layer; layer 2 starts at y = 446, the
                        // right sack ends at x = 1168.
                        var sack = new Rect(430 + sp * 372, 750 - lage * 152, 366, 150);
                        dc.DrawRectangle(Verlauf(Rgb(200, 156, 100), Rgb(168, 124, 72), 90),
                            Stift(Rgb(138, 100, 54), 2), sack);
                        dc.DrawRectangle(Pinsel(168, 122, 70, 150), null, new Rect(sack.X, sack.Y + 60, sack.Width, 26));
                        dc.DrawRectangle(Pinsel(248, 248, 244), null, new Rect(sack.X + 30, sack.Y + 96, 120, 40));
                        Text(dc, aufdruck, sack.X + 38, sack.Y + 100, 24, Brushes.Black, Mono);
                    }
            }

            // Packstückschild
            var schild = new Rect(700, gebinde.Y + 60, 230, 150);
            // The tag sits 60 below the load's top, so it moves with the load height.
            dc.DrawRectangle(Pinsel(255, 255, 255), Stift(Rgb(160, 162, 164), 2), schild);
            Text(dc, "Packstück 1/1", schild.X + 14, schild.Y + 10, 24, Brushes.Black, SansFett);
            Text(dc, "LS-0000-MUSTER", schild.X + 14, schild.Y + 42, 22, Brushes.Black, Mono);
            // The barcode consumes z after the floor grain, so a different grain count would
            // change it.
            Strichcode(dc, new Rect(schild.X + 14, schild.Y + 80, schild.Width - 28, 56), z, Brushes.Black);

            // Wetterfolie
            dc.DrawRectangle(Pinsel(255, 255, 255, 36), null, gebinde);
            // Nine diagonal glints every 90, each rising 160 to the right; the last starts at 1150
            // and ends past the load's right edge at 1170.
            for (int i = 0; i < 9; i++)
            {
                double fx = gebinde.X + i * 90;
                dc.DrawLine(Stift(Rgb(255, 255, 255, 80), 6, true), P(fx, gebinde.Bottom), P(fx + 160, gebinde.Y));
            }

            // The damage shapes consume further values from z after the barcode.
            if (beschaedigt)
            {
                // The blotch centre is 120 above the load's bottom, so it depends on the load
                // type.
                var klecks = Vieleck(Klecks(z, 1040, gebinde.Bottom - 120, 110, 80, null, 0.35));
                dc.DrawGeometry(Pinsel(32, 24, 16, 70), Stift(Rgb(248, 248, 248, 220), 5, true), klecks);
                // Fliesenkleber shows a torn film and spilled powder on the floor; the sack load
                // shows a torn sack at its right edge.
                if (ladung == Ladung.Fliesenkleber)
                {
                    // Riss in der Folie
                    Linienzug(dc, Stift(Rgb(58, 52, 40), 4, true),
                        Risspunkte(z, P(1000, 830), P(1110, 860), 12));
                    // aufgeplatzter Sack darunter (klein)
                    dc.DrawGeometry(Verlauf(Rgb(216, 214, 208), Rgb(184, 182, 176), 90), null,
                        Vieleck(Klecks(z, 1120, 990, 120, 26, null, 0.2)));
                }
                else
                {
                    // aufgerissener Sack an der rechten Kante
                    Flaeche(dc, Verlauf(Rgb(138, 96, 52), Rgb(106, 70, 34), 45), Stift(Rgb(74, 48, 20), 4, true),
                        P(1170, 750), P(1170, 830), P(1110, 860), P(1060, 800), P(1090, 750));
                    // Fold line from the tear polygon's inner corner.
                    dc.DrawLine(Stift(Rgb(74, 48, 20), 4, true), P(1060, 800), P(1000, 790));
                }
            }
            // Vignette comes last so it darkens the whole scene.
            Vignette(dc, 60);
        }, saat: saat));
}
