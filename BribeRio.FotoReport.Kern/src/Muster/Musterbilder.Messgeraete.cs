/*
 * Two methods draw made-up sample photos into a drawing context handed to Rendern, and return the
 * result as a BitmapSource built through Bilder.Sta.Run. Messgeraet draws a handheld meter, either
 * a multimeter with probe leads or a moisture meter, with a seven-segment reading and an optional
 * broken display. Anzeige draws one of four readouts: an LCD counter, a roller counter, a
 * speedometer or a pointer gauge. Each method seeds a Random from saat and passes it on in drawing
 * order, so a given seed gives the same grain and defect shapes. Calls paint over one another, so
 * the background comes first and the vignette last; moving a call changes what covers what.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Fiktive Musterbilder von Messgeraeten und Messwertanzeigen.
/// </summary>
public static partial class Musterbilder
{
    /// <summary>
    /// Digitales Messgeraet (Multimeter oder Feuchtemesser) mit LCD-Anzeige,
    /// wahlweise mit beschaedigter Anzeige.
    /// </summary>
    public static BitmapSource Messgeraet(Messgeraeteart art, string wert, string einheit,
        bool displayDefekt, int saat) =>
        Bilder.Sta.Run(() => Rendern(dc =>
        {
            // This generator goes to Koernung first and then to the blotch and crack code. Any
            // change in what earlier calls take from it therefore changes the later defect shapes
            // for the same seed.
            var zufall = new Random(saat);
            dc.DrawRectangle(Verlauf(Rgb(216, 218, 218), Rgb(192, 194, 194), 45), null,
                new Rect(0, 0, Breite, Hoehe));
            Koernung(dc, zufall, new Rect(0, 0, Breite, Hoehe), Breite, Rgb(204, 206, 206), 6, 1,
                2.2, 110);
            // Both bodies are centred on x = 800: the multimeter spans 500 + 600/2 and the
            // moisture meter spans 560 + 480/2.
            bool multimeter = art == Messgeraeteart.Multimeter;
            var geraet = multimeter
                ? new Rect(500, 110, 600, 980)
                : new Rect(560, 250, 480, 820);
            // The leads are drawn before the housing. They start at y = 1050, inside the
            // multimeter body, which ends at 110 + 980 = 1090, so the housing later covers their
            // ends.
            if (multimeter)
            {
                // Messleitungen mit Pruefspitzen.
                foreach (var (farbe, ziehen) in new[] { (Rgb(192, 34, 34), 150.0), (Rgb(26, 26, 26), 0.0) })
                {
                    // Open, unfilled figure (isFilled and isClosed are false), so only the stroke
                    // shows. With ziehen = 150 the red lead starts at x = 950 under the "VΩ"
                    // socket and ends at (1330, 770); the black lead starts at x = 800 under "COM"
                    // and ends at (1330, 860).
                    var kurve = new StreamGeometry();
                    using (var k = kurve.Open())
                    {
                        k.BeginFigure(P(800 + ziehen, 1050), false, false);
                        k.BezierTo(P(800 + ziehen, 1180), P(1250, 1180),
                            P(1330, 860 - ziehen * 0.6), true, true);
                    }
                    kurve.Freeze();
                    // A 18-px translucent stroke under the 14-px coloured one leaves a 2-px dark
                    // edge on each side.
                    dc.DrawGeometry(null, Stift(Rgb(0, 0, 0, 60), 18), kurve);
                    dc.DrawGeometry(null, Stift(farbe, 14), kurve);
                    // This is the curve's end point again. The 30-px probe handle runs from here
                    // by (60, -180), and a thin metal pin continues from there to (80, -250).
                    var spitze = P(1330, 860 - ziehen * 0.6);
                    dc.DrawLine(Stift(farbe, 30), spitze, spitze + new Vector(60, -180));
                    dc.DrawLine(Stift(Rgb(200, 204, 208), 6), spitze + new Vector(60, -180),
                        spitze + new Vector(80, -250));
                }
            }
            // Gehaeuesilhouette: leichte Schlagschatten-Andeutung.
            Schatten(dc, geraet, 60, 10, 14, 24);
            dc.DrawRoundedRectangle(Verlauf(Rgb(80, 86, 92), Rgb(54, 59, 64), 90), null, geraet,
                60, 60);
            dc.DrawRoundedRectangle(Verlauf(Rgb(52, 56, 61), Rgb(40, 44, 48), 90), null,
                Erweitert(geraet, -36), 34, 34);
            // Both branches below assign display, and the later frame, digits and defect code all
            // rely on it.
            Rect display;
            if (multimeter)
            {
                // Drehschalter mit Messbereichen.
                display = new Rect(600, 210, 400, 220);
                // The knob sits at (800, 750). The white line runs straight up, so the switch
                // points at the 90° "Ω" label.
                var knopf = P(800, 750);
                dc.DrawEllipse(Verlauf(Rgb(58, 62, 68), Rgb(30, 34, 38), 90), Stift(Rgb(106, 112, 118), 3),
                    knopf, 150, 150);
                dc.DrawRoundedRectangle(Pinsel(22, 24, 26), null,
                    new Rect(knopf.X - 26, knopf.Y - 140, 52, 280), 20, 20);
                dc.DrawLine(Stift(Rgb(240, 242, 244), 6), knopf, knopf + new Vector(0, -120));
                foreach (var (grad, beschriftung) in new[]
                    { (90.0, "Ω"), (135.0, "V="), (45.0, "V~"), (180.0, "mA"), (0.0, "OFF") })
                {
                    // Angles count anticlockwise from the right, because the y offset is
                    // subtracted. For example, 135° "V=" lands at about x = 800 − 145 = 655 and y
                    // = 750 − 145 − 18 = 587, while 0° "OFF" lies to the right.
                    var rad = grad * Math.PI / 180;
                    Text(dc, beschriftung, knopf.X + Math.Cos(rad) * 205,
                        knopf.Y - Math.Sin(rad) * 205 - 18, 30, Pinsel(232, 234, 236), SansFett);
                }
                // Anschlussbuchsen unten.
                foreach (var (x, farbe, beschriftung) in new[]
                    { (650.0, Rgb(192, 34, 34), "10A"), (800.0, Rgb(26, 26, 26), "COM"),
                      (950.0, Rgb(192, 34, 34), "VΩ") })
                {
                    // The sockets are 150 px apart on y = 990, and their labels sit 60 px above
                    // them at y = 930.
                    dc.DrawEllipse(Pinsel(16, 16, 16), Stift(farbe, 8), P(x, 990), 30, 30);
                    Text(dc, beschriftung, x, 930, 22, Pinsel(208, 212, 216), Sans);
                }
                // Four 88-px buttons on a 104-px step fill x = 600 to 600 + 3·104 + 88 = 1000,
                // which matches the 400-px display width.
                for (int k = 0; k < 4; k++)
                    dc.DrawRoundedRectangle(Pinsel(80, 86, 92), null,
                        new Rect(600 + k * 104, 462, 88, 40), 8, 8);
            }
            else
            {
                // Elektroden oben.
                foreach (var x in new[] { 720.0, 880.0 })
                {
                    // The housing is already drawn, so the electrode pins (y 120–270) and their
                    // dark collars (y 240–270) paint over its top edge at y = 250.
                    dc.DrawRectangle(Verlauf(Rgb(224, 228, 232), Rgb(138, 144, 150), 0), null,
                        new Rect(x - 7, 120, 14, 150));
                    dc.DrawRectangle(Pinsel(38, 42, 46), null, new Rect(x - 22, 240, 44, 30));
                }
                // A 360 × 210 display at x = 620, also centred on 800.
                display = new Rect(620, 340, 360, 210);
                // Typschild und Tasten ON/MODE.
                dc.DrawRoundedRectangle(Verlauf(Rgb(206, 186, 144), Rgb(176, 154, 110), 90), null,
                    new Rect(600, 880, 400, 60), 12, 12);
                // The product label sits centred in the 400 × 60 nameplate just above it.
                Text(dc, "Feuchtemesser (Muster)", 800, 892, 26, Pinsel(42, 46, 51), SansFett);
                foreach (var (x, beschriftung) in new[] { (720.0, "ON"), (880.0, "MODE") })
                {
                    dc.DrawEllipse(Pinsel(80, 86, 92), Stift(Rgb(110, 116, 122), 3), P(x, 680), 36, 36);
                    Text(dc, beschriftung, x, 726, 24, Pinsel(208, 212, 216), Sans);
                }
            }
            // Display mit dunklem Rahmen, gruenliches LCD.
            dc.DrawRoundedRectangle(Pinsel(16, 18, 20), null, Erweitert(display, 14), 10, 10);
            dc.DrawRectangle(Verlauf(Rgb(194, 204, 178), Rgb(164, 174, 150), 90), null, display);
            var lcdTinte = Pinsel(26, 32, 26);
            // The mode label sits in the top left. The digits below it are 0.55 of the display
            // height: 121 px on the multimeter and 115.5 px on the moisture meter.
            Text(dc, multimeter ? "AUTO" : "Bau", display.X + 16, display.Y + 10, 22, lcdTinte,
                SansFett, false);
            // 7-Segment-Ziffern.
            Segmente(dc, wert, display.X + 24, display.Y + 50, display.Height * 0.55, lcdTinte,
                Pinsel(26, 32, 26, 20));
            // The unit's text is measured, so its right edge stays 16 px inside the display and
            // its bottom 8 px above, however long the unit is.
            var einheitSatz = Satz(einheit, 40, lcdTinte, SansFett);
            dc.DrawText(einheitSatz, P(display.Right - einheitSatz.Width - 16,
                display.Bottom - einheitSatz.Height - 8));
            // The damage is drawn after the digits so that it covers them, but before the
            // highlight so that the glare still lies on top.
            if (displayDefekt)
            {
                // Beschaedigte Anzeige: Fleck und Risse.
                dc.DrawGeometry(Fleckfuellung(Rgb(8, 10, 8, 235), Rgb(8, 10, 8, 160)), null,
                    Vieleck(Klecks(zufall, display.X + display.Width * .62,
                        display.Y + display.Height * .45, 120, 80, null, .3, 72), true));
                // The cracks radiate from a point at 30 % / 60 % of the display, left of the
                // blotch at 62 % / 45 %.
                var ursprung = P(display.X + display.Width * 0.3, display.Y + display.Height * 0.6);
                for (int k = 0; k < 7; k++)
                {
                    // Seven rays are spaced 2π/7 (about 51.4°) apart, each turned by up to 0.4 rad
                    // at random. Their ends lie on a 260 × 160 ellipse, so some reach past the
                    // display edge.
                    double winkel = k * Math.PI * 2 / 7 + zufall.NextDouble() * 0.4;
                    var ziel = ursprung + new Vector(Math.Cos(winkel) * 260,
                        Math.Sin(winkel) * 160);
                    Linienzug(dc, Stift(Rgb(244, 246, 242, 200), 2),
                        Risspunkte(zufall, ursprung, ziel, 16));
                }
            }
            // Glanzlicht oben auf der Anzeige.
            dc.DrawRectangle(Pinsel(255, 255, 255, 30), null,
                new Rect(display.X, display.Y, display.Width, display.Height * 0.35));
            // The vignette comes last so that it darkens everything drawn before it.
            Vignette(dc, 55);
        }, 7, saat));

    /// <summary>
    /// Messwertanzeige als LCD, Rollenzaehlwerk, Tacho oder Zeigerinstrument.
    /// </summary>
    public static BitmapSource Anzeige(Anzeigeart art, string wert, string einheit, int saat,
        string kopf = "") =>
        Bilder.Sta.Run(() => Rendern(dc =>
        {
            // This generator is passed to the LCD grain and to the roller counter's small-dial
            // needles.
            var zufall = new Random(saat);
            // Lcd, Rollenzaehlwerk and Tacho have their own cases; any other value falls to the
            // pointer-gauge default.
            switch (art)
            {
                case Anzeigeart.Lcd:
                {
                    dc.DrawRectangle(Verlauf(Rgb(236, 236, 232), Rgb(201, 202, 198), 80), null,
                        new Rect(0, 0, Breite, Hoehe));
                    Koernung(dc, zufall, new Rect(0, 0, Breite, Hoehe), 1500,
                        Rgb(220, 220, 216), 5, 1, 2, 100);
                    var geraet = new Rect(170, 300, 1260, 440);
                    dc.DrawRoundedRectangle(Pinsel(38, 40, 42), null, Erweitert(geraet, 22), 14, 14);
                    // The display area is the same rectangle as geraet, so the dark frame drawn at
                    // +22 shows around it.
                    var rahmen = new Rect(geraet.X, geraet.Y, geraet.Width, geraet.Height);
                    dc.DrawRectangle(Verlauf(Rgb(192, 202, 176), Rgb(166, 176, 152), 90), null,
                        rahmen);
                    var gruen = Pinsel(26, 32, 26);
                    // The header digits are drawn only when kopf is not empty, which is also its
                    // default.
                    if (kopf.Length > 0)
                        Segmente(dc, kopf, rahmen.X + 40, rahmen.Y + 28, 72, gruen,
                            Pinsel(26, 32, 26, 18));
                    // 7-Segment-Ziffern so gross wie moeglich; Kommas und Punkte zaehlen nicht mit.
                    double hoehe = Math.Min(230, 880 / Math.Max(1,
                        wert.Count(c => c != ',' && c != '.') * 0.72));
                    // The digit height is 880 / (counted chars · 0.72), capped at 230. For
                    // "12345,6" that is 6 chars, giving 880 / 4.32 ≈ 203.7, and the y offset (230
                    // − 203.7) / 2 ≈ 13 centres it in the 230-px band. For "123" the formula gives
                    // about 407, which is capped to 230. For an empty string Math.Max turns 0 into
                    // 1, giving 880, which is also capped.
                    Segmente(dc, wert, rahmen.X + 40, rahmen.Y + 140 + (230 - hoehe) / 2, hoehe, gruen,
                        Pinsel(26, 32, 26, 18));
                    // Einheit rechts unten im LCD.
                    var einheitSatz = Satz(einheit, 92, gruen, SansFett);
                    // The unit is right-aligned from its measured width, 40 px inside the
                    // display's right edge and 30 px above its bottom.
                    dc.DrawText(einheitSatz, P(rahmen.Right - einheitSatz.Width - 40,
                        rahmen.Bottom - einheitSatz.Height - 30));
                    // A faint white band over the top 120 px of the LCD serves as glare.
                    dc.DrawRectangle(Pinsel(255, 255, 255, 34), null,
                        new Rect(rahmen.X, rahmen.Y, rahmen.Width, 120));
                    Text(dc, "Musterwerk (fiktiv) · Typ MZ-3", 190, 790, 40, Pinsel(64, 68, 72), Sans, false);
                    Text(dc, "10 000 Imp/kWh", 190, 850, 34, Pinsel(64, 68, 72), Sans, false);
                    // These are a small red lamp beside the pulse label and a large dark disc to
                    // the right, drawn over the background below the display.
                    dc.DrawEllipse(Pinsel(176, 16, 16), Stift(Rgb(80, 16, 16), 3), P(600, 875), 14, 14);
                    dc.DrawEllipse(Pinsel(48, 50, 52), Stift(Rgb(144, 148, 152), 6), P(1200, 900), 70, 70);
                    break;
                }
                case Anzeigeart.Rollenzaehlwerk:
                {
                    dc.DrawRectangle(Verlauf(Rgb(58, 64, 72), Rgb(34, 38, 44), 90), null, new Rect(0, 0, Breite, Hoehe));
                    // Blaues Gehaeuse, weisses Zifferblatt.
                    dc.DrawEllipse(Verlauf(Rgb(44, 88, 154), Rgb(26, 52, 96), 90), null, P(800, 600), 590, 590);
                    dc.DrawEllipse(Pinsel(246, 246, 242), Stift(Rgb(154, 160, 168), 8), P(800, 600), 500, 500);
                    Text(dc, "Musterwerk (fiktiv)", 800, 250, 40, Pinsel(48, 52, 58), SansFett);
                    Text(dc, "Q3 = 2,5 m³/h", 800, 305, 34, Pinsel(48, 52, 58), Sans, true);
                    // Only ASCII digits become rollers. The comma index is taken in wert, not in
                    // stellen, so it equals the number of black rollers only when everything
                    // before the comma is a digit. For "01234,567" there are 8 rollers, the first
                    // 5 black and 3 red; with no comma, all are black.
                    var stellen = new string(wert.Where(char.IsAsciiDigit).ToArray());
                    int nachkomma = wert.Contains(',') ? wert.IndexOf(',') : stellen.Length;
                    // Rollenzaehlwerk: schwarze Rollen vor dem Komma, rote dahinter.
                    var zaehl = new Rect(800 - stellen.Length * 46, 380, stellen.Length * 92, 150);
                    dc.DrawRectangle(Pinsel(16, 16, 18), null, Erweitert(zaehl, 10));
                    for (int k = 0; k < stellen.Length; k++)
                    {
                        var feld = new Rect(zaehl.X + k * 92 + 4, zaehl.Y, 84, zaehl.Height);
                        dc.DrawRectangle(k < nachkomma
                            ? Verlauf(Rgb(16, 16, 18), Rgb(58, 58, 62), 90)
                            : Verlauf(Rgb(138, 16, 16), Rgb(200, 42, 42), 90), null, feld);
                        Text(dc, stellen[k].ToString(), feld.X + feld.Width / 2, feld.Y + 14, 104,
                            Brushes.White, Mono);
                    }
                    // The unit sits 28 px right of the counter, so it moves with the digit count.
                    Text(dc, einheit, zaehl.Right + 28, zaehl.Y + 40, 64, Pinsel(48, 52, 58), SansFett, false);
                    // Rundzeiger fuer die Nachkommastellen.
                    foreach (var (x, beschriftung) in new[]
                        { (580.0, "×0,1"), (720.0, "×0,01"), (880.0, "×0,001"), (1020.0, "×0,0001") })
                    {
                        dc.DrawEllipse(Pinsel(255, 255, 255), Stift(Rgb(48, 52, 58), 3), P(x, 720), 46, 46);
                        // The four small needles get random angles and do not depend on wert.
                        double winkel = zufall.NextDouble() * Math.PI * 2;
                        // This is a thin triangle: the tip is at radius 40, and the two base
                        // points are at ±2.8 rad with radius 8, forming a short tail behind the
                        // centre.
                        Flaeche(dc, Pinsel(192, 28, 28), null, new[]
                        {
                            P(x + Math.Cos(winkel) * 40, 720 + Math.Sin(winkel) * 40),
                            P(x + Math.Cos(winkel + 2.8) * 8, 720 + Math.Sin(winkel + 2.8) * 8),
                            P(x + Math.Cos(winkel - 2.8) * 8, 720 + Math.Sin(winkel - 2.8) * 8)
                        });
                        Text(dc, beschriftung, x, 776, 24, Pinsel(48, 52, 58), Sans);
                    }
                    if (kopf.Length > 0)
                        Text(dc, kopf, 800, 860, 40, Pinsel(48, 52, 58), Mono);
                    // The glare is an off-centre radial fade, shifted up and left, laid over the
                    // whole 500-px dial face.
                    var glanz = new RadialGradientBrush(Rgb(255, 255, 255, 70), Rgb(255, 255, 255, 0))
                    {
                        GradientOrigin = P(0.3, 0.2),
                        Center = P(0.35, 0.25)
                    };
                    glanz.Freeze();
                    dc.DrawEllipse(glanz, null, P(800, 600), 500, 500);
                    break;
                }
                case Anzeigeart.Tacho:
                {   // Tacho 0-220 km/h ueber 270°.
                    dc.DrawRectangle(Verlauf(Rgb(34, 36, 40), Rgb(14, 16, 18), 90), null, new Rect(0, 0, Breite, Hoehe));
                    var zentrum = P(800, 640);
                    dc.DrawEllipse(Verlauf(Rgb(26, 28, 32), Rgb(10, 10, 12), 90), Stift(Rgb(106, 112, 120), 8), zentrum, 470, 470);
                    for (int km = 0; km <= 220; km += 10)
                    {
                        // The angle is 225° − km·270/220. So 0 km/h is at 225° (lower left), 110
                        // at 90° (top) and 220 at −45° (lower right). The sine is negated because
                        // screen y grows downward.
                        double winkel = (225 - km * 270.0 / 220) * Math.PI / 180;
                        var aussen = zentrum + new Vector(Math.Cos(winkel) * 430, -Math.Sin(winkel) * 430);
                        // Every 20 km/h the tick is longer (inner radius 380 instead of 405),
                        // thicker (7 instead of 3) and labelled at radius 320.
                        var innen = zentrum + new Vector(Math.Cos(winkel) * (km % 20 == 0 ? 380 : 405),
                            -Math.Sin(winkel) * (km % 20 == 0 ? 380 : 405));
                        dc.DrawLine(Stift(Rgb(240, 240, 240), km % 20 == 0 ? 7 : 3), aussen, innen);
                        if (km % 20 == 0)
                        {
                            Text(dc, km.ToString(CultureInfo.InvariantCulture),
                                zentrum.X + Math.Cos(winkel) * 320, zentrum.Y - Math.Sin(winkel) * 320 - 24,
                                44, Pinsel(240, 240, 240), SansFett);
                        }
                    }
                    Text(dc, "km/h", zentrum.X, zentrum.Y - 200, 34, Pinsel(176, 180, 184), Sans);
                    // Zeiger in Ruhelage bei 0 km/h.
                    double zeigerWinkel = 225 * Math.PI / 180;
                    dc.DrawLine(Stift(Rgb(232, 58, 42), 14), zentrum,
                        zentrum + new Vector(Math.Cos(zeigerWinkel) * 400, -Math.Sin(zeigerWinkel) * 400));
                    dc.DrawEllipse(Pinsel(42, 44, 48), Stift(Rgb(106, 112, 120), 4), zentrum, 44, 44);
                    // LCD-Feld unten.
                    var reiter = new Rect(600, 935, 400, 110);
                    dc.DrawRoundedRectangle(Pinsel(5, 6, 7), Stift(Rgb(58, 62, 68), 3), reiter, 10, 10);
                    // The return value of Segmente is used as the x offset that places the unit
                    // just right of the digits.
                    var ziffernende = Segmente(dc, wert, reiter.X + 24, reiter.Y + 22, 66, Pinsel(242, 163, 58));
                    Text(dc, einheit, reiter.X + 30 + ziffernende, reiter.Y + 46, 34, Pinsel(242, 163, 58), SansFett, false);
                    break;
                }
                default:
                {   // Zeigerinstrument 0-4 mit gruenem Bereich und roter Marke.
                    // A brown strip at the bottom and a brass block at x 745–855 are drawn before
                    // the gauge body.
                    dc.DrawRectangle(Verlauf(Rgb(216, 214, 208), Rgb(184, 182, 176), 90), null, new Rect(0, 0, Breite, Hoehe));
                    dc.DrawRectangle(Verlauf(Rgb(154, 90, 46), Rgb(216, 154, 98), 90), null, new Rect(0, 1010, Breite, 70));
                    dc.DrawRectangle(Verlauf(Rgb(184, 138, 60), Rgb(226, 190, 106), 0), null, new Rect(745, 930, 110, 120));
                    var mitte = P(800, 540);
                    dc.DrawEllipse(Verlauf(Rgb(240, 242, 244), Rgb(138, 144, 150), 45), Stift(Rgb(90, 96, 102), 4), mitte, 410, 410);
                    dc.DrawEllipse(Pinsel(251, 251, 249), null, mitte, 370, 370);
                    const double max = 4;
                    // The comma is turned into a dot and parsed invariantly: "2,5" gives 2.5. Text
                    // that fails to parse gives 0, so the needle rests at the scale start;
                    // "1.234,5" becomes "1.234.5", which fails.
                    double messwert = double.TryParse(wert.Replace(',', '.'), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out var gelesen) ? gelesen : 0;
                    // A circular arc at radius 330 from value 1 to value 2, drawn clockwise as the
                    // green band. The Size of 330 matches the radius, so it stays a true circle
                    // segment.
                    var bogen = new StreamGeometry();
                    using (var b = bogen.Open())
                    {
                        b.BeginFigure(mitte + new Vector(Math.Cos(Zeigerwinkel(1, max)) * 330,
                            -Math.Sin(Zeigerwinkel(1, max)) * 330), false, false);
                        b.ArcTo(mitte + new Vector(Math.Cos(Zeigerwinkel(2, max)) * 330,
                            -Math.Sin(Zeigerwinkel(2, max)) * 330), new Size(330, 330), 0, false,
                            SweepDirection.Clockwise, true, false);
                    }
                    bogen.Freeze();
                    dc.DrawGeometry(null, Stift(Rgb(46, 160, 78), 18, false), bogen);
                    // This draws 41 ticks in steps of 0.1 from 0 to 4. Every 5th tick (each 0.5)
                    // reaches in to 300 instead of 325, and every 10th gets an integer label 0–4
                    // at radius 240.
                    for (int teil = 0; teil <= 40; teil++)
                    {
                        double winkel = Zeigerwinkel(teil * 0.1, max);
                        bool gross = teil % 5 == 0;
                        dc.DrawLine(Stift(Rgb(26, 28, 32), gross ? 6 : 2.5),
                            mitte + new Vector(Math.Cos(winkel) * 350, -Math.Sin(winkel) * 350),
                            mitte + new Vector(Math.Cos(winkel) * (gross ? 300 : 325),
                                -Math.Sin(winkel) * (gross ? 300 : 325)));
                        if (teil % 10 == 0)
                        {
                            Text(dc, (teil / 10).ToString(CultureInfo.InvariantCulture),
                                mitte.X + Math.Cos(winkel) * 240, mitte.Y - Math.Sin(winkel) * 240 - 34,
                                64, Pinsel(26, 28, 32), SansFett);
                        }
                    }
                    Text(dc, einheit, mitte.X, mitte.Y + 120, 54, Pinsel(26, 28, 32), SansFett);
                    Text(dc, "Musterwerk (fiktiv)", mitte.X, mitte.Y + 190, 28, Pinsel(90, 96, 102), Sans);
                    // Clamping pins out-of-range readings to the scale ends: 5.2 shows as 4 and −1
                    // as 0.
                    double zeiger = Zeigerwinkel(Math.Clamp(messwert, 0, max), max);
                    // The needle is a triangle with its tip at radius 330 and a 24-px-wide base
                    // across the centre, at right angles to the pointer direction.
                    Flaeche(dc, Pinsel(26, 28, 32), null, new[]
                    {
                        mitte + new Vector(Math.Cos(zeiger) * 330, -Math.Sin(zeiger) * 330),
                        mitte + new Vector(Math.Cos(zeiger + Math.PI / 2) * 12, -Math.Sin(zeiger + Math.PI / 2) * 12),
                        mitte + new Vector(Math.Cos(zeiger - Math.PI / 2) * 12, -Math.Sin(zeiger - Math.PI / 2) * 12)
                    });
                    // The red limit mark sits at value 3 and reaches from radius 290 to 360,
                    // across the tick ring.
                    double marke = Zeigerwinkel(3, max);
                    dc.DrawLine(Stift(Rgb(200, 30, 30), 10),
                        mitte + new Vector(Math.Cos(marke) * 360, -Math.Sin(marke) * 360),
                        mitte + new Vector(Math.Cos(marke) * 290, -Math.Sin(marke) * 290));
                    // The hub is drawn after the needle to hide the needle's base.
                    dc.DrawEllipse(Pinsel(58, 62, 68), null, mitte, 30, 30);
                    // The glare covers the 370-px face and is drawn after the needle, so the
                    // needle also gets the sheen.
                    var glanz = new RadialGradientBrush(Rgb(255, 255, 255, 80), Rgb(255, 255, 255, 0))
                    {
                        GradientOrigin = P(0.3, 0.25),
                        Center = P(0.35, 0.3)
                    };
                    glanz.Freeze();
                    dc.DrawEllipse(glanz, null, mitte, 370, 370);
                    break;
                }
            }
            // The vignette is drawn after the switch, so every display type gets it last.
            Vignette(dc, 60);
        }, 6, saat));
}
