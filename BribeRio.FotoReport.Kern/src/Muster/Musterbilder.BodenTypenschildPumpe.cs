/*
 * Draws three procedural sample photos: a floor chosen by finding, a rating plate with the given
 * text lines, and a pump marked by its device state. Each method hands a drawing lambda to
 * Rendern, together with a small number and the seed, and runs it through Sta.Run. Inside the
 * lambda, shapes are painted in order, so every later call covers the earlier ones. All randomness
 * comes from Random instances seeded from saat. The same arguments therefore give the same picture
 * only while the number and order of random draws stay unchanged. Each picture ends with a
 * Vignette call on top of everything else.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Prozedurale Musterbilder, die die Probedaten füllen: Fotos und Pläne, ehe
/// echte Aufnahmen mitgeschickt werden. Alles ohne Dateien, gleiche Eingabe
/// ergibt das gleiche Bild. Jedes Motiv hat eine <c>saat</c>; nur die legt fest,
/// wie das Korn verteilt ist.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>Ein Bodenfoto je Befund: Fliesen, Pflaster, Teppich oder Werkstattboden.</summary>
    public static BitmapSource Boden(Bodenbefund befund, int saat)
        => Sta.Run(() => Rendern(dc =>
        {
            // rnd is used only by Koernung calls. rnd2 drives tile shading, stains, cracks and the
            // last grain pass on the soiled workshop floor. Because the streams are separate,
            // changing how many values a grain pass takes from rnd leaves every shape drawn from
            // rnd2 as it was.
            var rnd = new Random(saat);
            // The second seed is derived from the first, e.g. saat 3 gives 3 * 7 + 11 = 32, so the
            // two streams start differently for the same saat.
            var rnd2 = new Random(saat * 7 + 11);
            // The three flags pick one branch below. Any finding not named in them, such as
            // WerkstattVerschmutzt, falls through to the workshop floor in the final else.
            var granit = befund is Bodenbefund.Normal or Bodenbefund.FugenErneuert or Bodenbefund.FlieseGesprungen
                or Bodenbefund.AblaufVerstopft or Bodenbefund.AblaufFrei;
            var pflaster = befund is Bodenbefund.PflasterAbgesackt or Bodenbefund.PflasterMarkierung;
            var teppich = befund is Bodenbefund.TeppichFleck or Bodenbefund.TeppichGereinigt;

            if (granit)
            {
                var ablauf = befund is Bodenbefund.AblaufVerstopft or Bodenbefund.AblaufFrei;
                // Normal gets the dark base, FugenErneuert a near white one, and the crack and
                // drain findings a mid grey. After the tiles are drawn, this base shows only in
                // the 0.7-wide gaps between them.
                var basis = befund == Bodenbefund.Normal ? Rgb(92, 82, 70)
                    : befund == Bodenbefund.FugenErneuert ? Rgb(236, 234, 228)
                    : Rgb(168, 164, 156);
                // With a drain in view, the tiles start from a darker tone than in the other
                // granite findings.
                var fuge = ablauf ? Rgb(169, 158, 146) : Rgb(217, 214, 207);
                dc.DrawRectangle(Pinsel(basis), null, new Rect(0, 0, Breite, Hoehe));
                // Every tile is shrunk by this amount on each side, so neighbouring tiles leave a
                // gap of twice this width.
                const double Fugenstaerke = 0.35;
                // Twelve by nine tiles of 30 units cover -180 to 180 across and 0 to 270 deep in
                // Bodenviereck's coordinates. For reihe -6, spalte 0, the tile spans -179.65 to
                // -150.35 by 0.35 to 29.65.
                for (var reihe = -6; reihe < 6; reihe++)
                    for (var spalte = 0; spalte < 9; spalte++)
                    {
                        // Next excludes its upper bound, so each tile's shade shifts by -6 to 6.
                        // That is one draw per tile, 108 in a fixed order.
                        var versatz = rnd2.Next(-6, 7);
                        var f = Abgewandelt(fuge, versatz);
                        // The gradient start is darkened by 14 for Normal and lightened by 6 for
                        // the other granite findings, then fades to a variant 8 darker than the
                        // tile tone.
                        dc.DrawGeometry(Verlauf(Abgewandelt(f, befund == Bodenbefund.Normal ? -14 : 6), Abgewandelt(f, -8), 60), null,
                            Vieleck(Bodenviereck(reihe * 30.0 + Fugenstaerke, spalte * 30.0 + Fugenstaerke,
                                reihe * 30.0 + 30 - Fugenstaerke, spalte * 30.0 + 30 - Fugenstaerke)));
                    }
                // Helle Glanzstriche über den Fliesen.
                for (var i = 0; i < 40; i++)
                {
                    // Glare streaks start 80 either side of centre and up to 200 deep, then run 20
                    // to 70 to the right while rising by 4.
                    var p = Bodenpunkt(-80 + rnd2.NextDouble() * 160, rnd2.NextDouble() * 200);
                    dc.DrawLine(Stift(Rgb(255, 255, 255, 40), 2, true), p, p + new Vector(20 + rnd2.NextDouble() * 50, -4));
                }
                // Schmutz in den Fugen.
                if (befund == Bodenbefund.Normal)
                    for (var i = 0; i < 160; i++)
                    {
                        // Grime snaps to a joint at -90 + k * 30 for k from 0 to 6, with up to one
                        // unit of jitter. For example, k = 3 puts a speck on the x = 0 joint. Tile
                        // edges lie on multiples of 30, so the specks sit in the gaps.
                        var p = Bodenpunkt(-90 + rnd2.Next(0, 7) * 30 + rnd2.NextDouble() * 2 - 1, rnd2.NextDouble() * 230);
                        dc.DrawEllipse(Pinsel(58, 50, 40, 120), null, p, 2 + rnd2.NextDouble() * 4, 1.5 + rnd2.NextDouble() * 2);
                    }
                // Die frische Fuge: ein heller Schimmer.
                if (befund == Bodenbefund.FugenErneuert)
                {
                    // A frozen Freezable is immutable and may be used from any thread, and WPF
                    // skips change tracking for it.
                    var stoss = new RadialGradientBrush(Rgb(255, 255, 255, 60), Rgb(255, 255, 255, 0)); stoss.Freeze();
                    dc.DrawEllipse(stoss, null, P(1100, 380), 420, 160);
                }
                // Der Sprung: ein Mittelpunkt, sechs Arme, jeder zackig.
                if (befund == Bodenbefund.FlieseGesprungen)
                {
                    // The crack centre lies 12 across and 48 deep. All six arms start there and
                    // end at a jittered point on a flattened ellipse around it.
                    var zentrum = Bodenpunkt(12, 48);
                    for (var arm = 0; arm < 6; arm++)
                    {
                        // Arm k points at k * 60 degrees plus up to 0.5 radians of jitter. Its
                        // reach is 90 to 170 across but only 50 to 90 deep, which squashes the
                        // star the way the floor is squashed.
                        var winkel = arm * Math.PI / 3.0 + rnd2.NextDouble() * 0.5;
                        var ziel = zentrum + new Vector(Math.Cos(winkel) * (90 + rnd2.NextDouble() * 80), Math.Sin(winkel) * (50 + rnd2.NextDouble() * 40));
                        Linienzug(dc, Stift(Rgb(60, 56, 50), 2.5, true), Risspunkte(rnd2, zentrum, ziel, 14));
                    }
                    // A small lighter triangle at 25 to 29.6 across and 55 to 59.6 deep is drawn
                    // after the arms.
                    Flaeche(dc, Pinsel(140, 132, 120), null, [Bodenpunkt(29.6, 59.6), Bodenpunkt(25, 59.6), Bodenpunkt(29.6, 55)]);
                }
                if (ablauf)
                {
                    // The drain is centred 42 deep. The layers go halo (AblaufFrei only), metal
                    // rim, dark opening, then bars, so the bars end up on top of the opening.
                    var mitte = Bodenpunkt(0, 42);
                    if (befund == Bodenbefund.AblaufFrei)
                        dc.DrawEllipse(Fleckfuellung(Rgb(80, 88, 90, 80), Rgb(80, 88, 90, 0)), null, mitte, 420, 190);
                    dc.DrawEllipse(Verlauf(Rgb(212, 216, 220), Rgb(134, 140, 146), 90), Stift(Rgb(110, 116, 122), 3, false), mitte, 170, 82);
                    dc.DrawEllipse(Pinsel(38, 40, 42), null, mitte, 140, 66);
                    for (var i = -6; i <= 6; i++)
                    {
                        // axe is half the length of bar i and follows an ellipse profile: i = 0
                        // gives 60, and i = ±6 gives sqrt(13/49) * 60 ≈ 30.9. The bars sit 20
                        // apart from -120 to 120, inside the 140 by 66 opening. Since i stays
                        // within ±6, the Max guard never alters the value.
                        var axe = Math.Sqrt(Math.Max(0, 1 - (i * i) / 49.0)) * 60.0;
                        dc.DrawLine(Stift(Rgb(184, 190, 196), 9, false), mitte + new Vector(i * 20.0, -axe), mitte + new Vector(i * 20.0, axe));
                    }
                    if (befund == Bodenbefund.AblaufVerstopft)
                    {
                        // The blockage blob is drawn after the bars and hides part of them. Debris
                        // specks and pale horizontal streaks follow on top.
                        var kl = Klecks(rnd2, 0, 44, 70, 34, Bodenpunkt, 0.25);
                        dc.DrawGeometry(Fleckfuellung(Rgb(94, 98, 88, 200), Rgb(112, 116, 106, 150)), Stift(Rgb(216, 220, 212, 110), 3, true), Vieleck(kl));
                        // Next(-30, 30) excludes 30, so the debris shades vary from -30 to 29.
                        for (var i = 0; i < 40; i++)
                            dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(184, 164, 124), rnd2.Next(-30, 30), 210)), null,
                                Bodenpunkt(-50 + rnd2.NextDouble() * 100, 22 + rnd2.NextDouble() * 40), 3 + rnd2.NextDouble() * 9, 2 + rnd2.NextDouble() * 4);
                        for (var i = 0; i < 8; i++)
                        {
                            var p = Bodenpunkt(-50 + rnd2.NextDouble() * 90, 20 + rnd2.NextDouble() * 45);
                            dc.DrawLine(Stift(Rgb(242, 244, 240, 120), 3, true), p, p + new Vector(40 + rnd2.NextDouble() * 70, 0));
                        }
                    }
                }
            }
            else if (pflaster)
            {
                // The sand-coloured base stays visible only in the 0.6-wide gaps between stones.
                dc.DrawRectangle(Pinsel(180, 166, 136), null, new Rect(0, 0, Breite, Hoehe));
                // Das Pflaster, jede zweite Steinreihe um einen halben Stein versetzt.
                for (var reihe = 0; reihe < 30; reihe++)
                    for (var spalte = -10; spalte < 10; spalte++)
                    {
                        // Each stone is 20 wide and 10 deep, and odd rows add 10, half a stone. So
                        // for spalte 0, reihe 0 spans 0 to 20 while reihe 1 spans 10 to 30. The
                        // 600 stones each take one rnd2 draw before the puddle.
                        var versatz = spalte * 20 + (reihe % 2) * 10;
                        dc.DrawGeometry(Pinsel(Abgewandelt(Rgb(142, 140, 136), rnd2.Next(-12, 13))), null,
                            Vieleck(Bodenviereck(versatz + 0.3, reihe * 10 + 0.3, versatz + 20 - 0.3, reihe * 10 + 10 - 0.3)));
                    }
                // Called after the stones, so whatever it paints lies on top of them.
                Koernung(dc, rnd, new Rect(0, 0, Breite, Hoehe), 3000, Rgb(142, 140, 136), 20, 1, 2.6, 120);
                if (befund == Bodenbefund.PflasterAbgesackt)
                {
                    // A large soft dark patch is drawn first, so the water blob and its highlights
                    // cover it. It shares its centre at 5, 55 with the puddle.
                    dc.DrawEllipse(Fleckfuellung(Rgb(32, 32, 30, 120), Rgb(32, 32, 30, 0)), null, Bodenpunkt(5, 55), 420, 200);
                    var wasser = Klecks(rnd2, 5, 55, 34, 20, Bodenpunkt, 0.2);
                    dc.DrawGeometry(Verlauf(Rgb(90, 102, 110, 190), Rgb(140, 156, 166, 170), 90), Stift(Rgb(74, 78, 80, 150), 3, true), Vieleck(wasser));
                    // Die Spiegelung in der Mitte der Pfütze.
                    dc.DrawLine(Stift(Rgb(244, 246, 248, 140), 5, true), Bodenpunkt(-14, 60), Bodenpunkt(10, 61));
                    dc.DrawLine(Stift(Rgb(244, 246, 248, 100), 4, true), Bodenpunkt(-4, 50), Bodenpunkt(16, 50));
                }
                else
                {
                    // Die Markierung, rosa Sprühfarbe, ein Kreuz und ein Pfeil nach unten.
                    var pink = Stift(Rgb(236, 60, 138, 235), 22, true);
                    // The diagonals cross at 0, 40. The shaft then runs from 56 to 88 deep, and
                    // two short strokes from the tip back to 79 form the arrow head.
                    dc.DrawLine(pink, Bodenpunkt(-10, 30), Bodenpunkt(10, 50));
                    dc.DrawLine(pink, Bodenpunkt(10, 30), Bodenpunkt(-10, 50));
                    dc.DrawLine(pink, Bodenpunkt(0, 56), Bodenpunkt(0, 88));
                    dc.DrawLine(pink, Bodenpunkt(0, 88), Bodenpunkt(-5, 79));
                    dc.DrawLine(pink, Bodenpunkt(0, 88), Bodenpunkt(5, 79));
                    // The letter's left edge sits at the point 16, 46, and its top is 80 above
                    // that point.
                    Text(dc, "K", Bodenpunkt(16, 46).X, Bodenpunkt(16, 46).Y - 80, 120, Pinsel(236, 60, 138, 235), SansFett);
                    Zollstock(dc, 260, 1086, -1.5);
                }
            }
            else if (teppich)
            {
                dc.DrawRectangle(Pinsel(94, 106, 120), null, new Rect(0, 0, Breite, Hoehe));
                // Die Teppichfliesen, im Schachbrett abwechselnd etwas heller und dunkler.
                for (var i = -5; i < 5; i++)
                    for (var k = 0; k < 6; k++)
                    {
                        // C# keeps the sign in %, so negative i can give -1. That still fails the
                        // == 0 test and gets -6, so i = -5, k = 0 is dark and i = -4, k = 0 is
                        // light, and the checkerboard holds across zero.
                        var versatz = (i + k) % 2 == 0 ? 6 : -6;
                        dc.DrawGeometry(Pinsel(Abgewandelt(Rgb(94, 106, 120), versatz)), Stift(Rgb(74, 84, 96), 1.5, false),
                            Vieleck(Bodenviereck(i * 50, k * 50, i * 50 + 50, k * 50 + 50)));
                    }
                Koernung(dc, rnd, new Rect(0, 0, Breite, Hoehe), 9000, Rgb(94, 106, 120), 18, 0.8, 1.8, 170);
                // rnd2 is untouched in this branch until here, so the stain outline is identical
                // for TeppichFleck and TeppichGereinigt at the same saat. Only the fill and edge
                // below differ.
                var fleck = Klecks(rnd2, 8, 48, 20, 15, Bodenpunkt, 0.3);
                if (befund == Bodenbefund.TeppichFleck)
                {
                    dc.DrawGeometry(Fleckfuellung(Rgb(70, 54, 36, 150), Rgb(82, 64, 44, 110)), Stift(Rgb(58, 42, 28, 150), 5, true), Vieleck(fleck));
                    // The inner core at 32, 36 is drawn after the outer stain, so its colour adds
                    // on top of it.
                    var kern = Klecks(rnd2, 32, 36, 4, 3, Bodenpunkt, 0.3);
                    dc.DrawGeometry(Pinsel(70, 54, 36, 130), null, Vieleck(kern));
                }
                else
                    // Der ausgespülte Fleck, ein heller Ring statt dunkler Fläche.
                    dc.DrawGeometry(Fleckfuellung(Rgb(138, 130, 108, 48), Rgb(138, 130, 108, 18)), Stift(Rgb(138, 126, 100, 60), 4, true), Vieleck(fleck));
            }
            else
            {
                // Der Werkstattboden, nach unten etwas dunkler.
                dc.DrawRectangle(Verlauf(Rgb(134, 146, 142), Rgb(114, 126, 122), 90), null, new Rect(0, 0, Breite, Hoehe));
                // rnd grain covers the whole frame over the gradient, before the markings and the
                // light, so those cover it.
                Koernung(dc, rnd, new Rect(0, 0, Breite, Hoehe), 4000, Rgb(126, 138, 134), 10, 1, 2.4, 110);
                // Zwei gelbe Bodenmarkierungen, schmal und lang.
                dc.DrawGeometry(Pinsel(232, 194, 30), null, Vieleck(Bodenviereck(-62, 0, -57, 300)));
                // Together with the strip above, the two yellow markings lie mirrored at -62 to
                // -57 and 57 to 62 across and run 0 to 300 deep.
                dc.DrawGeometry(Pinsel(232, 194, 30), null, Vieleck(Bodenviereck(57, 0, 62, 300)));
                // Ein Lichtschein von oben.
                var licht = new RadialGradientBrush(Rgb(255, 255, 255, 50), Rgb(255, 255, 255, 0));
                licht.Freeze();
                // The light ellipse is frozen first, like the other brushes built in place here,
                // and drawn before any stains so they stay dark on top of it.
                dc.DrawEllipse(licht, null, P(800, 260), 700, 160);
                // Any finding that reaches this else other than WerkstattVerschmutzt gets only the
                // faint shadow below.
                if (befund == Bodenbefund.WerkstattVerschmutzt)
                {
                    // Vier Ölflecken.
                    foreach (var (x, y, r) in new[] { (-18.0, 40.0, 16.0), (22.0, 75.0, 22.0), (-30.0, 95.0, 12.0), (8.0, 18.0, 9.0) })
                        dc.DrawGeometry(Fleckfuellung(Rgb(30, 32, 28, 170), Rgb(42, 46, 40, 70)), null,
                            Vieleck(Klecks(rnd2, x, y, r * 1.3, r, Bodenpunkt, 0.3)));
                    // Zwei Ölstreifen, wo drauf getreten wurde.
                    for (var streif = 0; streif < 2; streif++)
                    {
                        // Each smear is one open, unfilled cubic Bézier. It shifts 14 across per
                        // pass and is drawn only as a 46-wide stroke, since the fill brush is
                        // null.
                        var bahn = new StreamGeometry();
                        using (var g = bahn.Open())
                        {
                            g.BeginFigure(Bodenpunkt(-40 + streif * 14, 0), false, false);
                            g.BezierTo(Bodenpunkt(-30 + streif * 14, 60), Bodenpunkt(10 + streif * 14, 90), Bodenpunkt(40 + streif * 14, 180), true, true);
                        }
                        // Disposing the context in the using block commits the figure. Freeze
                        // comes after, because a frozen StreamGeometry cannot be opened again.
                        bahn.Freeze();
                        dc.DrawGeometry(null, Stift(Rgb(48, 50, 46, 70), 46, true), bahn);
                    }
                    // This last grain pass draws from rnd2 after the stains and smears, and its
                    // count argument is Breite.
                    Koernung(dc, rnd2, new Rect(0, 0, Breite, Hoehe), Breite, Rgb(168, 162, 146), 20, 1, 3.4, 150);
                }
                else
                {
                    // Six values are drawn and discarded, moving rnd2 ahead before the shadow
                    // blob, so removing them changes the shadow's shape for a given seed. The
                    // shadow uses the second oil stain's centre 22, 75 and radii 22 * 1.3 = 28.6
                    // and 22.
                    rnd2.NextDouble(); rnd2.NextDouble(); rnd2.NextDouble(); rnd2.NextDouble(); rnd2.NextDouble(); rnd2.NextDouble();
                    var schatten = Klecks(rnd2, 22, 75, 28.6, 22, Bodenpunkt, 0.3);
                    dc.DrawGeometry(Fleckfuellung(Rgb(42, 48, 44, 45), Rgb(42, 48, 44, 12)), null, Vieleck(schatten));
                }
            }
            // Drawn last, so the vignette lies over every branch's content.
            Vignette(dc, 60);
        }, 7, saat));

    /// <summary>Ein Typenschild, dunkle Schrift auf hell, mit vier Nieten in den Ecken.</summary>
    public static BitmapSource Typenschild(string hersteller, IReadOnlyList<string> zeilen, int saat, bool abgenutzt = false)
        => Sta.Run(() => Rendern(dc =>
        {
            // One stream feeds the background grain, the plate streaks and the wear marks in that
            // order, so the wear marks depend on how many values the earlier passes took.
            var rnd = new Random(saat);
            dc.DrawRectangle(Verlauf(Rgb(85, 94, 105), Rgb(62, 70, 80), 30), null, new Rect(0, 0, Breite, Hoehe));
            Koernung(dc, rnd, new Rect(0, 0, Breite, Hoehe), 1800, Rgb(75, 84, 95), 8, 1, 2.5, 150);
            // Das Schild, leicht hell.
            var schild = new Rect(240, 250, 1120, 700);
            // The shadow copy is offset 8 right and 10 down and drawn first, so the plate hides
            // all but its lower and right edges.
            dc.DrawRectangle(Pinsel(0, 0, 0, 70), null, new Rect(schild.X + 8, schild.Y + 10, schild.Width, schild.Height));
            dc.DrawRectangle(Verlauf(Rgb(201, 205, 209), Rgb(233, 235, 237), 20), Stift(Rgb(107, 114, 128), 5, false), schild);
            // Die helle Maserung, dünne Querstriche.
            for (var i = 0; i < 60; i++)
            {
                // Streaks stay 6 inside the top and bottom of the plate. Their right end moves up
                // to 2 up or down, so they slant slightly.
                var y = schild.Y + 6 + rnd.NextDouble() * (schild.Height - 12);
                dc.DrawLine(Stift(Rgb(255, 255, 255, 50), 1, false), P(schild.X + 4, y), P(schild.Right - 4, y + rnd.NextDouble() * 4 - 2));
            }
            // Die vier Nieten.
            foreach (var (x, y) in new[] { (schild.X + 40, schild.Y + 40), (schild.Right - 40, schild.Y + 40), (schild.X + 40, schild.Bottom - 40), (schild.Right - 40, schild.Bottom - 40) })
                dc.DrawEllipse(Pinsel(156, 163, 175), Stift(Rgb(107, 114, 128), 3, false), P(x, y), 16, 16);

            var text = Pinsel(31, 41, 55);
            // The maker's name sits 100 in and 60 down, above the rule drawn 150 below the plate
            // top.
            Text(dc, hersteller, schild.X + 100, schild.Y + 60, 58, text, SansFett);
            dc.DrawLine(Stift(Rgb(107, 114, 128), 3, false), P(schild.X + 100, schild.Y + 150), P(schild.Right - 100, schild.Y + 150));
            // At most five lines fit below the rule, 92 apart, starting 185 below the plate top.
            // Three lines land at y 435, 527 and 619. Any lines beyond the fifth are not drawn.
            for (var i = 0; i < Math.Min(5, zeilen.Count); i++)
                Text(dc, zeilen[i], schild.X + 100, schild.Y + 185 + i * 92, 50, text, Mono);
            // The count check keeps the row index below from becoming -1. With no lines there is
            // nothing to wear away.
            if (abgenutzt && zeilen.Count > 0)
            {
                // Die letzte Zeile, weggeschliffen, mit einem hellen Fleck darauf.
                var y = schild.Y + 185 + (Math.Min(5, zeilen.Count) - 1) * 92;
                // The worn row is the last one drawn: seven lines give index 4 and y = 250 + 185 +
                // 4 * 92 = 803. The scratches start 420 to 940 right of the plate's left edge.
                for (var i = 0; i < 40; i++)
                {
                    var x = schild.X + 420 + rnd.NextDouble() * 520;
                    dc.DrawLine(Stift(Rgb(216, 219, 222, 220), 3 + rnd.NextDouble() * 4, true),
                        P(x, y + 10 + rnd.NextDouble() * 20), P(x + 40 + rnd.NextDouble() * 120, y + 30 + rnd.NextDouble() * 40));
                }
                // A half-opaque pale patch is drawn over the scratches, across part of that row.
                dc.DrawRectangle(Pinsel(212, 215, 218, 150), null, new Rect(schild.X + 520, y + 4, 230, 62));
            }
            Vignette(dc, 50);
        }, 6, saat));

    /// <summary>Eine Pumpe vor einer gefliesten Wand, je nach Zustand mit ihren Spuren.</summary>
    public static BitmapSource Pumpe(Geraetezustand zustand, int saat)
        => Sta.Run(() => Rendern(dc =>
        {
            // Only rnd is used here: floor grain first, then the splinters and scratches or the
            // wear grain of the state. The state marks therefore depend on how many values the
            // floor grain took.
            var rnd = new Random(saat);
            // Die Wand im oberen Teil, recht neutral, mit versetzten Fliesenfugen.
            dc.DrawRectangle(Verlauf(Rgb(217, 218, 214), Rgb(196, 198, 194), 90), null, new Rect(0, 0, Breite, 720));
            // Horizontal joints lie every 72 from y 40, giving ten rows up to 688. Each row also
            // gets its vertical joints.
            for (var reihe = 40.0; reihe < 720; reihe += 72)
            {
                dc.DrawLine(Stift(Rgb(180, 182, 178), 3, false), P(0, reihe), P(Breite, reihe));
                // reihe is a double, so (reihe / 72) % 2 keeps its fraction. 40 gives 0.556 * 120
                // ≈ 66.7, 112 gives 1.556 * 120 ≈ 186.7, and 184 again 66.7. The vertical joints
                // therefore alternate by 120, half their 240 spacing.
                for (var stoss = (reihe / 72) % 2 * 120; stoss < Breite; stoss += 240)
                    dc.DrawLine(Stift(Rgb(180, 182, 178), 3, false), P(stoss, reihe), P(stoss, reihe + 72));
            }
            // Der Boden davor, mit dem Schatten der Pumpe.
            dc.DrawRectangle(Verlauf(Rgb(142, 144, 140), Rgb(110, 112, 108), 90), null, new Rect(0, 720, Breite, 480));
            Koernung(dc, rnd, new Rect(0, 720, Breite, 480), 2200, Rgb(128, 130, 126), 14, 1, 3.0, 140);
            // The shadow and the dark trapezoid are drawn before the plinth. The trapezoid widens
            // from 250 to 1370 at y 860 to 210 to 1410 at y 900, where the plinth starts.
            dc.DrawEllipse(Fleckfuellung(Rgb(0, 0, 0, 110), Rgb(0, 0, 0, 0)), null, P(820, 930), 720, 90);
            Flaeche(dc, Pinsel(64, 69, 74), null, [P(250, 860), P(1370, 860), P(1410, 900), P(210, 900)]);

            // Der Sockel im Vordergrund.
            dc.DrawRectangle(Pinsel(44, 48, 52), null, new Rect(210, 900, 1200, 40));
            // EndPoint (0, 1) in the default relative mapping runs the gradient top to bottom. The
            // light stop at 0.22 puts a highlight near the top of every shape filled with it. The
            // brush is frozen once and reused for the housing and the cap.
            var gehaeuse = new LinearGradientBrush { StartPoint = P(0, 0), EndPoint = P(0, 1) };
            gehaeuse.GradientStops.Add(new GradientStop(Rgb(46, 64, 82), 0));
            gehaeuse.GradientStops.Add(new GradientStop(Rgb(126, 152, 176), 0.22));
            gehaeuse.GradientStops.Add(new GradientStop(Rgb(72, 96, 118), 0.6));
            gehaeuse.GradientStops.Add(new GradientStop(Rgb(34, 48, 62), 1));
            gehaeuse.Freeze();
            // Die zwei Füsse unter dem Gehäuse.
            foreach (var x in new[] { 380.0, 760.0 })
                Flaeche(dc, Pinsel(52, 72, 90), null, [P(x, 790), P(x + 80, 790), P(x + 96, 860), P(x - 16, 860)]);
            // Das Gehäuse mit runden Ecken und Rillen.
            dc.DrawRoundedRectangle(gehaeuse, null, new Rect(330, 470, 570, 330), 30, 30);
            // Grooves run every 22 from 492 to 778, fourteen lines inside the housing's 470 to 800
            // span.
            for (var y = 492.0; y < 790; y += 22)
                dc.DrawLine(Stift(Rgb(30, 42, 54, 120), 3, false), P(345, y), P(885, y));
            // Der dunkle Kasten links, mit Rippen.
            dc.DrawRoundedRectangle(Verlauf(Rgb(58, 68, 78), Rgb(30, 36, 42), 90), null, new Rect(262, 486, 86, 300), 26, 26);
            // Fifteen ribs run every 18 from 510 to 762 on the dark box.
            for (var y = 510.0; y < 770; y += 18)
                dc.DrawLine(Stift(Rgb(18, 22, 26), 5, false), P(276, y), P(334, y));
            // Der Aufsatz oben, mit Anschluss.
            dc.DrawRoundedRectangle(gehaeuse, Stift(Rgb(34, 48, 62), 2, false), new Rect(520, 396, 190, 80), 8, 8);
            dc.DrawLine(Stift(Rgb(34, 48, 62), 2, false), P(520, 420), P(710, 420));
            // The connector square spans 490 to 524 across and 420 to 454 down. The hose below
            // starts at 494, 437 inside it, so the hose seems to leave the connector.
            dc.DrawRectangle(Pinsel(30, 34, 38), null, new Rect(490, 420, 34, 34));
            // Der Schlauch, schwarzer Gummi, eine Kurve nach links oben vom Anschluss aus.
            var schlauch = new StreamGeometry();
            using (var b = schlauch.Open())
            {
                b.BeginFigure(P(494, 437), false, false);
                b.BezierTo(P(400, 430), P(300, 380), P(180, 300), true, true);
            }
            schlauch.Freeze();
            dc.DrawGeometry(null, Stift(Rgb(26, 28, 30), 18, true), schlauch);
            // Ein helles Schild am Gehäuse mit ein paar Zeilen.
            dc.DrawRectangle(Verlauf(Rgb(214, 216, 218), Rgb(184, 188, 192), 90), Stift(Rgb(107, 114, 120), 2, false), new Rect(560, 600, 170, 84));
            // The line ends are 635 + (i * 37) % 80, giving 635, 672, 709 and 666, so the four
            // lines differ in length.
            for (var i = 0; i < 4; i++)
                dc.DrawLine(Stift(Rgb(74, 80, 86), 4, false), P(575, 618 + i * 17), P(635 + (i * 37) % 80, 618 + i * 17));
            // Die Kupplung, daneben das runde Pumpengehäuse auf seinem Fuss, metallisch im Glanzlicht.
            dc.DrawRectangle(Verlauf(Rgb(90, 96, 102), Rgb(58, 63, 68), 90), null, new Rect(898, 530, 92, 230));
            // In relative units, GradientOrigin puts the brightest point 35% across and 30% down
            // each filled shape, up and left of centre.
            var metall = new RadialGradientBrush(Rgb(106, 118, 128), Rgb(42, 50, 58)) { GradientOrigin = P(0.35, 0.3) };
            metall.Freeze();
            // The foot is drawn before the casing circle, and the inner ring sits 10 lower than
            // the circle's centre.
            Flaeche(dc, Pinsel(46, 54, 62), null, [P(1020, 790), P(1200, 790), P(1240, 860), P(980, 860)]);
            dc.DrawEllipse(metall, Stift(Rgb(30, 36, 42), 3, true), P(1110, 640), 190, 190);
            dc.DrawEllipse(null, Stift(Rgb(126, 136, 146, 120), 6, true), P(1110, 650), 120, 120);
            // Die Rohrstutzen oben und rechts, mit Flanschen und Schrauben.
            dc.DrawRectangle(metall, null, new Rect(1060, 330, 100, 140));
            dc.DrawRectangle(Pinsel(58, 66, 74), Stift(Rgb(30, 36, 42), 2, false), new Rect(1026, 316, 168, 28));
            dc.DrawRectangle(metall, null, new Rect(1280, 590, 120, 100));
            dc.DrawRectangle(Pinsel(58, 66, 74), Stift(Rgb(30, 36, 42), 2, false), new Rect(1392, 556, 28, 168));
            // The bolts sit near the flange ends: 1046 and 1174 on the top flange spanning 1026 to
            // 1194, and 576 and 704 on the right flange spanning 556 to 724.
            foreach (var (x, y) in new[] { (1046.0, 330.0), (1174.0, 330.0), (1406.0, 576.0), (1406.0, 704.0) })
                dc.DrawEllipse(Pinsel(156, 162, 168), null, P(x, y), 7, 7);

            // Die Spuren des Zustands.
            if (zustand == Geraetezustand.Angeschlagen)
                dc.DrawLine(Stift(Rgb(16, 16, 16), 8, false), P(992, 528), P(992, 762));
            // Angeschlagen is handled only by the black line just above, at x 992 along the
            // coupling's right edge at 990. States without a case here get no further marks.
            switch (zustand)
            {
                case Geraetezustand.Undicht:
                    // Ein Rinnsal unter der Kupplung, fallende Tropfen und eine Pfütze am Boden.
                    dc.DrawRectangle(Verlauf(Rgb(138, 78, 34, 150), Rgb(138, 78, 34, 20), 90), null, new Rect(978, 690, 34, 170));
                    // Five drops fall from y 770 to 842 in steps of 18, with x alternating between
                    // 994 and 998.
                    for (var i = 0; i < 5; i++)
                    {
                        var y = 770 + i * 18;
                        dc.DrawEllipse(Pinsel(198, 214, 222, 200), Stift(Rgb(90, 106, 114, 160), 1.5, true), P(994 + (i % 2) * 4, y), 5, 7);
                    }
                    // The puddle, centred at 1000, 878 and 120 by 16, lies just below the trickle,
                    // which ends at 860. A pale streak on top gives its reflection.
                    dc.DrawEllipse(Verlauf(Rgb(110, 130, 142, 170), Rgb(154, 174, 184, 150), 90), Stift(Rgb(74, 86, 94, 120), 2, true), P(1000, 878), 120, 16);
                    dc.DrawLine(Stift(Rgb(240, 246, 248, 170), 3, true), P(950, 874), P(1020, 873));
                    break;
                case Geraetezustand.Beschaedigt:
                    // Ein ausgebrochenes Stück am Kasten links, Splitter an der Pumpe.
                    Flaeche(dc, Pinsel(16, 20, 24, 220), Stift(Rgb(86, 96, 106), 2, true),
                        [P(262, 560), P(330, 600), P(318, 690), P(262, 710)]);
                    // Nine splinters land within 1000 to 1220 across and 520 to 740 down, over the
                    // coupling and the pump casing.
                    for (var i = 0; i < 9; i++)
                        dc.DrawEllipse(Pinsel(184, 190, 196), null, P(1000 + rnd.NextDouble() * 220, 520 + rnd.NextDouble() * 220),
                            4 + rnd.NextDouble() * 7, 3 + rnd.NextDouble() * 5);
                    // Kratzer über dem Gehäuse.
                    for (var i = 0; i < 6; i++)
                    {
                        // Six scratches start within 600 to 860 across and 500 to 760 down, then
                        // run 60 to 130 right and slightly downward.
                        var x = 600 + rnd.NextDouble() * 260;
                        var y = 500 + rnd.NextDouble() * 260;
                        dc.DrawLine(Stift(Rgb(200, 208, 216, 200), 2.5, true), P(x, y), P(x + 60 + rnd.NextDouble() * 70, y + 10 + rnd.NextDouble() * 20));
                    }
                    break;
                case Geraetezustand.Gebraucht:
                    // The wear grain covers the pump area, 1080 by 460 from 330, 400, after all
                    // parts are drawn. Its count argument is Hoehe.
                    Koernung(dc, rnd, new Rect(330, 400, 1080, 460), Hoehe, Rgb(168, 160, 140), 16, 1, 3.0, 120);
                    break;
            }
            // The vignette comes last and covers every state's marks.
            Vignette(dc, 70);
        }, 8, saat));
}
