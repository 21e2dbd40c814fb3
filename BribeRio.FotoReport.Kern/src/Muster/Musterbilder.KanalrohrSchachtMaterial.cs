/*
 * Draws three kinds of synthetic report images: a sewer pipe view, a manhole view looking down the
 * shaft, and a material sample board. Each public method runs its drawing lambda through Sta.Run
 * and Rendern and returns the resulting BitmapSource. All randomness comes from one Random seeded
 * with saat, so the same arguments repeat the same sequence of draws. Random calls follow a fixed
 * order, so adding, removing or reordering any z call shifts every shape drawn after it. The enum
 * value chosen by the caller selects which defect layers are drawn over a shared base scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>Erkennungsmuster: Abbildungen ohne Fremdmaterial — wiederholbar bis in alle Pixel und identisch für die gleichen Angaben.</summary>
public static partial class Musterbilder
{
    /// <summary>Haltungsabbildung: Gefäß mit Tiefenachse, Angabe-Streifen oben.</summary>
    public static BitmapSource Kanalrohr(Kanalbefund befund, string haltung, double station, string zeit, int saat, string film = "", double uhrlage = 2) =>
        Sta.Run(() => Rendern(dc =>
        {
            // Every random draw in this method comes from z, so a given saat always reproduces the
            // same pipe; saat is also handed to Rendern below.
            var z = new Random(saat);
            var fl = P(800, 560);
            // Both lined cases use the grey-green wall palette and longitudinal seams instead of
            // the brownish palette with joint rings.
            bool liner = befund is Kanalbefund.AnschlussSaniert or Kanalbefund.Liner;
            dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, Breite, Hoehe));
            var wand = new RadialGradientBrush { Center = P(0.5, 0.47), GradientOrigin = P(0.5, 0.47), RadiusX = 0.62, RadiusY = 0.7 };
            var ts = liner
                ? (Color[])[Rgb(16, 18, 18), Rgb(44, 50, 50), Rgb(124, 136, 134), Rgb(182, 192, 188), Rgb(92, 100, 98)]
                : (Color[])[Rgb(20, 19, 17), Rgb(46, 43, 38), Rgb(109, 102, 90), Rgb(154, 145, 130), Rgb(74, 69, 61)];
            // Positions pair index by index with the five colours in ts, from the dark centre
            // outwards to the lit wall and a darker rim.
            double[] lage = [0, 0.22, 0.62, 0.86, 1];
            for (int i = 0; i < 5; i++) wand.GradientStops.Add(new GradientStop(ts[i], lage[i]));
            wand.Freeze();
            dc.DrawEllipse(wand, null, fl, 860, 760);
            if (!liner)
                for (int i = 0; i < 9; i++)
                {
                    // Joint ring i fades and thins with depth: alpha goes 200, 185 … 80, and width
                    // is 22·0.72^i, e.g. about 4.2 at i = 5, with a floor of 2 from i = 8 on.
                    var q = Stift(Rgb(34, 31, 27, (byte)(200 - i * 15)), Math.Max(2, 22 * Math.Pow(0.72, i)));
                    // For roots removed, ring 2 is drawn shifted by (14, 10), darker and 26 wide,
                    // so that joint looks displaced.
                    if (befund == Kanalbefund.WurzelnEntfernt && i == 2) dc.DrawEllipse(null, Stift(Rgb(20, 18, 16, 220), 26), Rohrringmitte(i) + new Vector(14, 10), Rohrringradius(i), Rohrringradius(i) * 0.9);
                    else dc.DrawEllipse(null, q, Rohrringmitte(i), Rohrringradius(i), Rohrringradius(i) * 0.9);
                }
            else for (int i = 0; i < 5; i++)
            {
                // Five seams at −50, −25, 0, 25 and 50 degrees; the ±4 and −3 offsets at the
                // middle depths give each seam a slight wiggle.
                double grad = -50 + i * 25;
                Linienzug(dc, Stift(Rgb(90, 100, 98, 110), 3, true), Rohrringpunkt(0.2, grad), Rohrringpunkt(1.2, grad + 4), Rohrringpunkt(2.4, grad - 3), Rohrringpunkt(4, grad));
            }
            // The small dark ellipse at the vanishing point fl is the far end of the pipe.
            dc.DrawEllipse(Pinsel(10, 10, 9), null, fl, 70, 62);
            bool hind = befund == Kanalbefund.Hindernis;
            var gelaende = new StreamGeometry();
            using (var c0 = gelaende.Open())
            {
                // Floor height is 300 for deposits, 360 for an obstacle and 130 otherwise;
                // anything above 200 also raises the middle control points.
                int hoehe = befund == Kanalbefund.Ablagerung ? 300 : hind ? 360 : 130;
                c0.BeginFigure(P(80, Hoehe), true, true);
                // With the default 130 the middle points sit at 620 + 160 = 780 and 600 + 140 =
                // 740; with a high floor they move up to 660 and 630.
                c0.BezierTo(P(300, Hoehe - hoehe * 1.15), P(560, 620 + (hoehe > 200 ? 40 : 160)), P(800, 600 + (hoehe > 200 ? 30 : 140)), true, true);
                c0.BezierTo(P(1040, 620 + (hoehe > 200 ? 40 : 160)), P(1300, Hoehe - hoehe), P(1520, Hoehe), true, true);
            }
            gelaende.Freeze();
            // The closed floor figure is filled brown for deposits and grey-green otherwise.
            dc.DrawGeometry(befund == Kanalbefund.Ablagerung ? Verlauf(Rgb(58, 45, 28), Rgb(122, 97, 62), 90) : Verlauf(Rgb(46, 52, 51), Rgb(111, 124, 122), 90), null, gelaende);
            if (befund == Kanalbefund.Ablagerung)
                for (int i = 0; i < 70; i++)
                {
                    // Each deposit lump is d = 8…34 high and 1.3·d wide, scattered over x 330–1270
                    // and y 820–1150.
                    double d = 8 + z.NextDouble() * 26;
                    dc.DrawEllipse(Pinsel(Klemme(74 + z.Next(40)), Klemme(58 + z.Next(30)), Klemme(37 + z.Next(20))), null, P(330 + z.NextDouble() * 940, 820 + z.NextDouble() * 330), d * 1.3, d);
                }
            else
            {
                // Without deposits, two pale strokes converge towards the centre as reflections on
                // the flow.
                dc.DrawLine(Stift(Rgb(216, 224, 222, 110), 10, true), P(600, 1010), P(780, 840));
                dc.DrawLine(Stift(Rgb(216, 224, 222, 110), 10, true), P(1000, 1040), P(860, 860));
            }

            // Defect layers go on top of the wall and floor; kinds without a case here keep just
            // the base scene.
            switch (befund)
            {
                case Kanalbefund.Fett:
                    // speckige Krustenbänder oben/unten
                    foreach (double sz in new[] { -1.0, 1.0 })
                    {
                        var pk = new List<Point>();
                        // The 0.25 step is exact in binary, so a reaches 4.0 and each edge gets 17
                        // points; the outer edge at ±118° and the inner edge run back at ±100°,
                        // giving one closed band.
                        for (double a = 0; a <= 4.0; a += 0.25) pk.Add(Rohrringpunkt(a, sz * 118));
                        for (double a = 4.0; a >= 0; a -= 0.25) pk.Add(Rohrringpunkt(a, sz * 100, 0.97));
                        dc.DrawGeometry(Verlauf(Rgb(214, 204, 158, 210), Rgb(168, 156, 106, 200), 90), null, Vieleck(pk, true));
                    }
                    for (int i = 0; i < 90; i++)
                    {
                        // Lumps lie at depth 0…3.2 and shrink with depth by 0.72^a, matching the
                        // joint ring falloff.
                        double a = z.NextDouble() * 3.2, rr = (30 + z.NextDouble() * 40) * Math.Pow(0.72, a);
                        var pk = Rohrringpunkt(a, (z.Next(2) == 0 ? -1 : 1) * (100 + z.NextDouble() * 20), 0.97);
                        dc.DrawGeometry(Verlauf(Rgb(236, 228, 190, 235), Rgb(184, 172, 122, 235), 90), Stift(Rgb(138, 126, 82, 120), 1.5, true), Vieleck(Klecks(z, pk.X, pk.Y, rr * 1.5, rr, null, 0.3, 20), true));
                    }
                    break;
                case Kanalbefund.Wurzeln:
                    for (int i = 0; i < 170; i++)
                    {
                        // Every root strand starts on the ring at depth 2, between −70 and 50
                        // degrees.
                        var st = Rohrringpunkt(2, -70 + z.NextDouble() * 120);
                        // The end point lies 30–80 % of the way towards the vanishing point,
                        // jittered by ±30 px and dropped 60–320 px.
                        var ka = P(st.X + (fl.X - st.X) * (0.3 + z.NextDouble() * 0.5) + z.NextDouble() * 60 - 30, st.Y + 60 + z.NextDouble() * 260);
                        var g = new StreamGeometry();
                        using (var c3 = g.Open()) { c3.BeginFigure(st, false, false); c3.BezierTo(P(st.X + z.NextDouble() * 60 - 30, st.Y + 40), P(ka.X + z.NextDouble() * 80 - 40, ka.Y - 60), ka, true, true); }
                        g.Freeze();
                        dc.DrawGeometry(null, Stift(Rgb(Klemme(176 + z.Next(40)), Klemme(150 + z.Next(30)), Klemme(106 + z.Next(20)), 200), 1.5 + z.NextDouble() * 3.5, true), g);
                    }
                    break;
                case Kanalbefund.WurzelnEntfernt:
                    // Cut roots are 24 short stubs hanging 8–26 px from the same ring, in place of
                    // full strands.
                    for (int i = 0; i < 24; i++)
                    {
                        var st = Rohrringpunkt(2, -60 + z.NextDouble() * 110);
                        dc.DrawLine(Stift(Rgb(184, 158, 114, 200), 2 + z.NextDouble() * 2, true), st, st + new Vector(z.NextDouble() * 20 - 10, 8 + z.NextDouble() * 18));
                    }
                    break;
                case Kanalbefund.Riss:
                    var pkt = new List<Point>();
                    double hh = 58;
                    // hh is a random walk of at most ±0.8 per step, clamped to 52…64 degrees, so
                    // the crack winds along the pipe without drifting off.
                    for (double a = 0.9; a <= 3.6; a += 0.08) { hh = Math.Clamp(hh + (z.NextDouble() - 0.5) * 1.6, 52, 64); pkt.Add(Rohrringpunkt(a, hh)); }
                    for (int i = 0; i < pkt.Count - 1; i++)
                    {
                        // Depth is recomputed from the index so segment width matches each point's
                        // depth: width 10·0.72^a, at least 1.5.
                        double a = 0.9 + i * 0.08;
                        dc.DrawLine(Stift(Rgb(14, 12, 10), Math.Max(1.5, 10 * Math.Pow(0.72, a)), true), pkt[i], pkt[i + 1]);
                    }
                    // A side branch leaves the main crack near depth 1.3 and runs to 80 degrees.
                    Linienzug(dc, Stift(Rgb(14, 12, 10), 3, true), Risspunkte(z, Rohrringpunkt(1.3, 59), Rohrringpunkt(1.5, 80), 10));
                    break;
                case Kanalbefund.Anschluss or Kanalbefund.AnschlussEinragend or Kanalbefund.AnschlussSaniert or Kanalbefund.Fraeser:
                {
                    // uhrlage is a clock position: (uhrlage % 12)·30 degrees, so 2 and 14 both
                    // give 60°.
                    double grad = uhrlage % 12 * 30, tiefe = 1.2;
                    var ea = Rohrringpunkt(tiefe, grad, 0.98);
                    double oeff = Rohrringradius(tiefe);
                    // Rotating around the opening centre lines the ellipses up with the clock
                    // angle; the Pop below must come before the straight-line drawing that
                    // follows.
                    dc.PushTransform(new RotateTransform(grad, ea.X, ea.Y));
                    // The sanitised variant adds a lighter collar behind the hole, so it is drawn
                    // before the hole ellipse.
                    if (befund == Kanalbefund.AnschlussSaniert) dc.DrawEllipse(Verlauf(Rgb(216, 208, 184, 255), Rgb(176, 166, 136, 255), 90), null, ea, oeff * 0.3, oeff * 0.2);
                    dc.DrawEllipse(Fleckfuellung(Rgb(6, 6, 5), Rgb(42, 38, 32)), Stift(Rgb(138, 130, 114), 4, true), ea, oeff * 0.22, oeff * 0.14);
                    dc.Pop();
                    if (befund is Kanalbefund.AnschlussEinragend or Kanalbefund.Fraeser)
                    {
                        // The protruding stub reaches 22 % of the way from the opening towards the
                        // vanishing point.
                        var pt = P(ea.X + (fl.X - ea.X) * 0.22, ea.Y + (fl.Y - ea.Y) * 0.22);
                        // nr is the unit normal of the stub direction; ±px along it gives the four
                        // corners of a stub of width 2·px = 0.3·oeff.
                        var nr = new Vector(-(pt.Y - ea.Y), pt.X - ea.X); nr.Normalize();
                        double px = oeff * 0.15;
                        Flaeche(dc, Verlauf(Rgb(200, 106, 58), Rgb(138, 66, 32), 0), Stift(Rgb(90, 42, 18), 2, true), ea + nr * px, pt + nr * px, pt - nr * px, ea - nr * px);
                        dc.DrawEllipse(Pinsel(16, 14, 12), Stift(Rgb(200, 106, 58), 6, true), pt, px, px * 0.8);
                    }
                    if (befund == Kanalbefund.Fraeser)
                    {
                        // The cutter head sits further in, at 42 % towards the vanishing point, on
                        // an arm from the rectangle at the bottom.
                        var fa = P(ea.X + (fl.X - ea.X) * 0.42, ea.Y + (fl.Y - ea.Y) * 0.42);
                        dc.DrawRectangle(Verlauf(Rgb(224, 184, 42), Rgb(168, 134, 22), 90), Stift(Rgb(42, 42, 42), 3, true), new Rect(620, 880, 360, 160));
                        dc.DrawLine(Stift(Rgb(106, 112, 118), 30, true), P(800, 900), fa);
                        dc.DrawEllipse(Verlauf(Rgb(232, 236, 240), Rgb(138, 144, 150), 45), Stift(Rgb(58, 62, 66), 3, true), fa, 46, 46);
                        for (int i = 0; i < 8; i++)
                        {
                            // Eight teeth every π/4 (45°), each reaching 52 px, beyond the 46 px
                            // disc.
                            double w = i * Math.PI / 4;
                            dc.DrawLine(Stift(Rgb(58, 62, 66), 5, true), fa, fa + new Vector(Math.Cos(w) * 52, Math.Sin(w) * 52));
                        }
                    }
                    break;
                }
                case Kanalbefund.Packer:
                    // The packer covers most of the frame: radii 520×470, with four inner grooves
                    // each 60×54 smaller.
                    var tm = P(800, 600);
                    dc.DrawEllipse(Verlauf(Rgb(106, 112, 114), Rgb(52, 56, 58), 90), null, tm, 520, 470);
                    for (int i = 1; i < 5; i++) dc.DrawEllipse(null, Stift(Rgb(34, 36, 38), 10, true), tm, 520 - i * 60, 470 - i * 54);
                    dc.DrawEllipse(Verlauf(Rgb(192, 198, 204), Rgb(122, 128, 134), 45), Stift(Rgb(58, 62, 66), 4, true), tm, 110, 100);
                    dc.DrawLine(Stift(Rgb(26, 26, 26), 22, true), P(860, 640), P(1100, 1200));
                    // A translucent white patch at the upper left acts as a highlight on the
                    // packer body.
                    dc.DrawEllipse(Fleckfuellung(Rgb(255, 255, 255, 60), Rgb(255, 255, 255, 0)), null, P(640, 420), 200, 120);
                    break;
                case Kanalbefund.Hindernis:
                    for (int i = 0; i < 46; i++)
                    {
                        // Stones are scattered over x 560–1040 and y 640–860 with size 40–100; the
                        // shade shift z.Next(−40, 10) runs from −40 to 9, mostly darker.
                        double a = 560 + z.NextDouble() * 480, b = 640 + z.NextDouble() * 220, sz = 40 + z.NextDouble() * 60;
                        dc.DrawGeometry(Pinsel(Abgewandelt(Rgb(200, 196, 184), z.Next(-40, 10))), Stift(Rgb(106, 102, 90, 160), 2, true), Vieleck(Klecks(z, a, b, sz, sz * 0.6, null, 0.3, 24), true));
                        dc.DrawLine(Stift(Rgb(106, 102, 90, 150), 2, true), P(a - sz * 0.5, b), P(a + sz * 0.4, b - sz * 0.2));
                    }
                    break;
            }
            // Overlay text is drawn last so no defect layer can cover it.
            var wei = Pinsel(255, 255, 255, 235);
            Text(dc, haltung, 40, 30, 40, wei, Mono);
            Text(dc, zeit, 1140, 30, 40, wei, Mono);
            // The film line appears only for a non-empty film; the default "" leaves it out.
            if (film.Length > 0) Text(dc, "Film " + film, 40, 86, 30, wei, Mono);
            // German number format: station 12.5 is printed as "12,50 m".
            Text(dc, station.ToString("0.00", CultureInfo.GetCultureInfo("de-DE")) + " m", 40, 1120, 46, wei, Mono);
        }, 10, saat));

    /// <summary>Schachtabbildung: Blick schräg von oben in den Schacht, Achsellipsen nach innen kleiner.</summary>
    public static BitmapSource Schachtblick(Schachtbefund befund, int saat, bool nah = false) =>
        Sta.Run(() => Rendern(dc =>
        {
            // Every random draw comes from z, so saat reproduces the same manhole.
            var z = new Random(saat);
            var oben = P(800, 600);
            var unten = P(900, 680);
            var achse = new Schachtachse { oben = oben, unten = unten };
            // The focus point is moved to the upper right for a cover ring crack and to the lower
            // left otherwise.
            var fokus = befund == Schachtbefund.AuflageringRiss ? P(1440, 380) : P(470, 690);
            // mitte is chosen so that a 2× scale around it maps fokus onto (800, 600): for fokus
            // (470, 690), mitte is (140, 780), and 2·470 − 140 = 800, 2·690 − 780 = 600.
            var mitte = P(2 * fokus.X - 800, 2 * fokus.Y - 600);
            if (nah) dc.PushTransform(new ScaleTransform(2, 2, mitte.X, mitte.Y));
            // The background spans far beyond the frame, so it still fills the view when the 2×
            // zoom is active.
            dc.DrawRectangle(Pinsel(106, 102, 94), null, new Rect(-800, -800, 3200, 2800));
            Koernung(dc, z, new Rect(-200, -200, 2000, 1600), 2500, Rgb(110, 106, 98), 18, 2, 5, 200);
            for (int lage = 0; lage <= 7; lage++)
            {
                // Rings darken going down the shaft: v falls from 168 at lage 0 to 70 at lage 7.
                int v = 168 - lage * 14;
                var ringfarbe = Rgb(Klemme(v), Klemme(v - 4), Klemme(v - 12));
                dc.DrawEllipse(Verlauf(Abgewandelt(ringfarbe, 10), Abgewandelt(ringfarbe, -16), 70), null, Schachtringmitte(lage, ref achse), Schachtringradius(lage), Schachtringradius(lage) * 0.94);
                var q = Schachtringmitte(lage, ref achse);
                dc.DrawEllipse(null, Stift(Rgb(34, 32, 28, 170), Math.Max(2, 10 - lage), true), q, Schachtringradius(lage), Schachtringradius(lage) * 0.94);
                // Grain is confined to a strip 0.3 of the radius high at the top of each ring.
                Koernung(dc, z, new Rect(q.X - Schachtringradius(lage), q.Y - Schachtringradius(lage), Schachtringradius(lage) * 2, Schachtringradius(lage) * 0.3), 60, ringfarbe, 20, 1, 3, 140);
            }
            // Ring 7 is the floor; its 0.94 radius matches the vertical squash of the ring
            // ellipses.
            var sohl = Schachtringmitte(7, ref achse);
            double r = Schachtringradius(7) * 0.94;
            dc.DrawEllipse(Verlauf(Rgb(122, 118, 110), Rgb(94, 90, 82), 90), null, sohl, r, r * 0.9);
            // The clip keeps the channel band, the water line and the deposits inside the floor
            // ellipse until the Pop below.
            dc.PushClip(new EllipseGeometry(sohl, r, r * 0.9));
            dc.DrawRectangle(Verlauf(Rgb(42, 48, 48), Rgb(74, 86, 86), 90), null, new Rect(sohl.X - r, sohl.Y - r * 0.22, r * 2, r * 0.44));
            dc.DrawLine(Stift(Rgb(216, 226, 224, 120), 4, true), P(sohl.X - r * 0.6, sohl.Y), P(sohl.X + r * 0.2, sohl.Y - 4));
            if (befund == Schachtbefund.Ablagerung)
                for (int i = 0; i < 80; i++) dc.DrawEllipse(Pinsel(Abgewandelt(Rgb(138, 118, 82), z.Next(-30, 30))), null, P(sohl.X - r + z.NextDouble() * r * 2, sohl.Y - r * 0.3 + z.NextDouble() * r * 0.7), 3 + z.NextDouble() * 9, 2 + z.NextDouble() * 6);
            dc.Pop();
            for (int lage = 1; lage < 7; lage++)
            {
                // Each rung sits halfway between rings lage and lage + 1 at 192 degrees; the sine
                // is negated because screen y grows downward.
                double zwischenradius = (Schachtringradius(lage) + Schachtringradius(lage + 1)) / 2, winkel = 192 * Math.PI / 180;
                var p = Schachtringmitte(lage, ref achse) + new Vector(Math.Cos(winkel) * zwischenradius, -Math.Sin(winkel) * zwischenradius * 0.94);
                // Rungs shrink by 0.8 per ring: width 56 at lage 1 down to about 18 at lage 6.
                double breite = 70 * Math.Pow(0.8, lage);
                // With corrosion all rungs turn rust coloured, but only the rung at lage 3 is
                // drawn broken.
                var korr = befund == Schachtbefund.SteigeisenKorrodiert && lage == 3;
                var q = Stift(befund == Schachtbefund.SteigeisenKorrodiert ? Rgb(138, 74, 34) : Rgb(184, 190, 196), Math.Max(3, 14 * Math.Pow(0.8, lage)), true);
                // The broken rung is only two short stubs with no connecting bar.
                if (korr) { dc.DrawLine(q, p + new Vector(0, -breite), p + new Vector(breite * 0.25, -breite * 0.9)); dc.DrawLine(q, p + new Vector(0, breite), p + new Vector(breite * 0.25, breite * 0.9)); }
                else
                {
                    Linienzug(dc, q, p + new Vector(-breite * 0.1, -breite), p + new Vector(breite * 0.5, -breite * 0.9), p + new Vector(breite * 0.5, breite * 0.9), p + new Vector(-breite * 0.1, breite));
                    // Rust drops use random draws only in the corrosion case, so other findings
                    // consume fewer values from z.
                    if (befund == Schachtbefund.SteigeisenKorrodiert)
                        for (int i = 0; i < 6; i++) dc.DrawEllipse(Pinsel(106, 50, 18, 200), null, p + new Vector(breite * 0.5 + z.NextDouble() * 8 - 4, (z.NextDouble() - 0.5) * breite * 1.6), 3, 4);
                }
            }
            if (befund == Schachtbefund.AuflageringRiss)
            {
                var bogen = new StreamGeometry();
                using (var c1 = bogen.Open())
                {
                    // The crack arc follows ring 1 from −42 to 2 degrees, a 44° short arc drawn
                    // clockwise.
                    double a1 = -42 * Math.PI / 180, a2 = 2 * Math.PI / 180, pol = Schachtringradius(1);
                    c1.BeginFigure(Schachtringmitte(1, ref achse) + new Vector(Math.Cos(a1) * pol, Math.Sin(a1) * pol * 0.94), false, false);
                    c1.ArcTo(Schachtringmitte(1, ref achse) + new Vector(Math.Cos(a2) * pol, Math.Sin(a2) * pol * 0.94), new Size(pol, pol * 0.94), 0, false, SweepDirection.Clockwise, true, false);
                }
                bogen.Freeze();
                dc.DrawGeometry(null, Stift(Rgb(16, 14, 12), 14, true), bogen);
                double ra = -22 * Math.PI / 180;
                // A second crack runs at −22 degrees from the top ring edge, centred on oben, down
                // to the edge of ring 1.
                Riss(dc, z, oben + new Vector(Math.Cos(ra) * Schachtringradius(0) * 0.97, Math.Sin(ra) * Schachtringradius(0) * 0.91), Schachtringmitte(1, ref achse) + new Vector(Math.Cos(ra) * Schachtringradius(1), Math.Sin(ra) * Schachtringradius(1) * 0.94), 7, Rgb(18, 16, 12), 1);
            }
            // The zoom is undone before the vignette, so the darkening stays fixed to the frame
            // and is not scaled.
            if (nah) dc.Pop();
            Vignette(dc, 130);
        }, 8, saat));

    /// <summary>Musterbild: Materialtafel der Variante A oder B mit Kennschild und Graukarte.</summary>
    public static BitmapSource Materialmuster(Musterart art, bool varianteB, string kennung, int saat) =>
        Sta.Run(() => Rendern(dc =>
        {
            // All grain, streak and dot positions come from z, so saat reproduces the same board.
            var z = new Random(saat);
            dc.DrawRectangle(Verlauf(Rgb(232, 230, 224), Rgb(200, 198, 192)), null, new Rect(0, 0, Breite, Hoehe));
            Koernung(dc, z, new Rect(0, 0, Breite, Hoehe), Hoehe, Rgb(216, 214, 208), 5, 1, 2, 100);
            // Concrete uses a tall panel of 560×940; the other material uses a wider 780×760
            // panel.
            var tafel = art == Musterart.Beton ? new Rect(420, 130, 560, 940) : new Rect(330, 200, 780, 760);
            Schatten(dc, tafel, 4, 14);
            if (art == Musterart.Beton)
            {
                if (!varianteB)
                {
                    dc.DrawRectangle(Verlauf(Rgb(222, 220, 214), Rgb(196, 194, 188), 60), null, tafel);
                    // The clip keeps streaks that start 20 px outside the panel from spilling onto
                    // the background.
                    dc.PushClip(new RectangleGeometry(tafel));
                    for (int i = 0; i < 9; i++)
                    {
                        var g = new StreamGeometry();
                        using (var c2 = g.Open())
                        {
                            // Each of the nine streaks starts at a random height and bends by up
                            // to ±150 px, ending up to ±200 px away.
                            double y = tafel.Y + z.NextDouble() * tafel.Height;
                            c2.BeginFigure(P(tafel.X - 20, y), false, false);
                            c2.BezierTo(P(tafel.X + 200, y + z.NextDouble() * 300 - 150), P(tafel.X + 400, y + z.NextDouble() * 300 - 150), P(tafel.Right + 20, y + z.NextDouble() * 400 - 200), true, true);
                        }
                        g.Freeze();
                        dc.DrawGeometry(null, Stift(z.Next(2) == 0 ? Rgb(255, 255, 255, 80) : Rgb(154, 152, 146, 60), 1.5 + z.NextDouble() * 3, true), g);
                    }
                    Koernung(dc, z, tafel, 900, Rgb(184, 182, 176), 20, 1, 2.4, 120);
                    dc.Pop();
                }
                else
                {
                    dc.DrawRectangle(Verlauf(Rgb(204, 166, 124), Rgb(176, 136, 92)), null, tafel);
                    dc.PushClip(new RectangleGeometry(tafel));
                    // The loop always ends, because x grows by 9–19 px per vertical grain line
                    // until it passes the right edge.
                    for (double x = tafel.X; x < tafel.Right;)
                    {
                        var g = new StreamGeometry();
                        using (var c3 = g.Open()) { c3.BeginFigure(P(x, tafel.Y), false, false); c3.BezierTo(P(x + z.NextDouble() * 30 - 15, tafel.Y + 300), P(x + z.NextDouble() * 30 - 15, tafel.Y + 600), P(x + z.NextDouble() * 20 - 10, tafel.Bottom), true, true); }
                        g.Freeze();
                        dc.DrawGeometry(null, Stift(z.Next(2) == 0 ? Rgb(138, 98, 58, 110) : Rgb(224, 192, 152, 90), 1.5 + z.NextDouble() * 3, true), g);
                        x += 9 + z.NextDouble() * 10;
                    }
                    // An outlined ellipse at a fixed spot reads as a knot in the grain.
                    dc.DrawEllipse(null, Stift(Rgb(122, 82, 46, 130), 3, true), P(tafel.X + 300, tafel.Y + 520), 30, 70);
                    dc.Pop();
                }
                // A translucent white band over the left 40 % gives the panel a sheen; it is drawn
                // after the clip is popped.
                dc.DrawRectangle(Pinsel(255, 255, 255, 50), null, new Rect(tafel.X, tafel.Y, tafel.Width * 0.4, tafel.Height));
            }
            else if (!varianteB)
            {
                dc.DrawRectangle(Pinsel(216, 212, 204), null, tafel);
                var blatt = Erweitert(tafel, -10);
                dc.DrawRectangle(Pinsel(244, 242, 236), null, blatt);
                Koernung(dc, z, blatt, 9000, Rgb(230, 228, 222), 10, 0.8, 1.6, 160);
            }
            else
            {
                dc.DrawRectangle(Pinsel(216, 212, 204), null, tafel);
                var blatt = Erweitert(tafel, -10);
                dc.DrawRectangle(Pinsel(228, 212, 180), null, blatt);
                // Each of the 2600 dots gets a darker copy offset by 0.4 and 0.5 of its diameter,
                // drawn first so the light dot sits on top as a raised grain.
                for (int i = 0; i < 2600; i++)
                {
                    var k = P(blatt.X + z.NextDouble() * blatt.Width, blatt.Y + z.NextDouble() * blatt.Height);
                    double durchmesser = 2 + z.NextDouble() * 4;
                    dc.DrawEllipse(Pinsel(154, 138, 106, 140), null, k + new Vector(durchmesser * 0.4, durchmesser * 0.5), durchmesser, durchmesser);
                    dc.DrawEllipse(Pinsel(246, 234, 208, 220), null, k, durchmesser * 0.9, durchmesser * 0.9);
                }
            }
            // The label plate sits 24 px in from the left and 120 px up from the bottom edge of
            // the panel, so it moves with the panel chosen above.
            var schild = new Rect(tafel.X + 24, tafel.Bottom - 120, 330, 96);
            // A translucent black copy offset by (4, 5) is the plate's drop shadow; the grey card
            // below uses the same trick with a 4 px offset.
            dc.DrawRectangle(Pinsel(0, 0, 0, 40), null, new Rect(schild.X + 4, schild.Y + 5, schild.Width, schild.Height));
            dc.DrawRectangle(Pinsel(255, 255, 255), Stift(Rgb(176, 178, 180), 2), schild);
            Text(dc, varianteB ? "Muster B" : "Muster A", schild.X + 16, schild.Y + 8, 34, Brushes.Black, SansFett);
            Text(dc, kennung, schild.X + 16, schild.Y + 52, 28, Brushes.Black, Mono);
            dc.DrawRectangle(Pinsel(0, 0, 0, 40), null, new Rect(1194, 334, 260, 260));
            dc.DrawRectangle(Pinsel(118, 118, 118), null, new Rect(1190, 330, 260, 260));
            // Both captions use the extra true argument, passed only for these centred-looking
            // texts inside the grey card.
            Text(dc, "Graukarte", 1320, 520, 26, Pinsel(232, 232, 232), Sans, true);
            Text(dc, "18 %", 1320, 552, 22, Pinsel(232, 232, 232), Sans, true);
            // A faint warm gradient from the upper left imitates side light over the whole frame
            // before the vignette.
            var sonne = new RadialGradientBrush(Rgb(255, 255, 244, 60), Rgb(255, 255, 244, 0)) { Center = P(0.1, 0.3), GradientOrigin = P(0.1, 0.3), RadiusX = 0.8, RadiusY = 0.8 };
            sonne.Freeze();
            dc.DrawRectangle(sonne, null, new Rect(0, 0, Breite, Hoehe));
            Vignette(dc, 50);
        }, 6, saat));
}
