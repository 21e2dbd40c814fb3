/*
 * Drawing helpers for the sample pictures: pipes, masonry, brick tints, shrinking ring and shaft
 * geometry, and case compartments. Each helper draws onto the DrawingContext carried in a small
 * struct passed by ref, which also holds shared values such as the stone colour or the random
 * source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Musterbilder
{
    /// <summary>
    /// Layers back to front: an offset dark shadow, the coloured pipe, then a thin light highlight
    /// offset up-left. The 44×44 fittings go on interior points only, so with fewer than three
    /// points none are drawn.
    /// </summary>
    private static void Wasserleitung(Color farbe, Point[] punkte, ref Leitungskontext daten)
    {
        Linienzug(daten.dc, Stift(Rgb(0, 0, 0, 50), 36, true), [.. punkte.Select(p => p + new Vector(5, 6))]);
        Linienzug(daten.dc, Stift(farbe, 30, true), punkte);
        Linienzug(daten.dc, Stift(Rgb(255, 255, 255, 70), 6, true), [.. punkte.Select(p => p + new Vector(-7, -7))]);
        foreach (Point p in punkte.Skip(1).Take(punkte.Length - 2))
            daten.dc.DrawRectangle(Verlauf(Rgb(232, 236, 240, 255), Rgb(154, 160, 166, 255), 90), null,
                new Rect(p.X - 22, p.Y - 22, 44, 44));
    }

    private static void Rohrstrang(Point[] punkte, ref Leitungskontext daten)
    {
        Linienzug(daten.dc, Stift(Rgb(0, 0, 0, 60), 18, true), [.. punkte.Select(p => p + new Vector(4, 5))]);
        Linienzug(daten.dc, Stift(Rgb(106, 110, 114, 255), 16, true), punkte);
        Linienzug(daten.dc, Stift(Rgb(158, 162, 166, 255), 8, true), punkte);
    }

    private static void Mauerwerk(double links, double rechts, double oben, double unten, ref Mauerwerkskontext daten)
    {
        daten.dc.DrawRectangle(Verlauf(daten.stein, Abgewandelt(daten.stein, -18, null), 0), null,
            new Rect(links, oben, rechts - links, unten - oben));
        // Mortar courses are laid every 25 units upwards from unten, with joints every 60. Joints
        // shift by 30 on alternate courses: the course ending at unten starts at links, the next
        // one at links+30.
        for (double y = unten; y > oben; y -= 25)
        {
            daten.dc.DrawLine(Stift(Rgb(196, 192, 180, 255), 2, false), P(links, y), P(rechts, y));
            for (double x = links + (unten - y) / 25 % 2 * 30; x < rechts; x += 60)
                daten.dc.DrawLine(Stift(Rgb(196, 192, 180, 255), 2, false), P(x, y - 25), P(x, y));
        }
    }

    /// <summary>
    /// Next(-14, 15) yields offsets from -14 to 14 inclusive.
    /// </summary>
    private static Color Ziegelfarbe(ref Ziegelzufall daten) =>
        Abgewandelt(Rgb(162, 74, 48, 255), daten.z.Next(-14, 15), null);

    /// <summary>
    /// The radius shrinks by a factor of 0.72 per step, so k=0 gives 840 and k=1 gives 604.8. The
    /// centre drops 7.2 per step.
    /// </summary>
    internal static double Rohrringradius(double k) => 840 * Math.Pow(0.72, k);
    internal static Point Rohrringmitte(double k) => P(800, 560 + 7.2 * k);
    /// <summary>
    /// The angle runs clockwise from the top, and the vertical radius is scaled by 0.9. For k=0,
    /// grad=0 gives (800, -196) and grad=90 gives (1640, 560).
    /// </summary>
    internal static Point Rohrringpunkt(double k, double grad, double anteil = 1) => Rohrringmitte(k) + new Vector(Math.Sin(grad * Math.PI / 180) * Rohrringradius(k) * anteil, -Math.Cos(grad * Math.PI / 180) * Rohrringradius(k) * 0.9 * anteil);
    internal static double Schachtringradius(int i) => 780 * Math.Pow(0.78, i);

    /// <summary>
    /// Steps linearly from oben to unten in sevenths, so i=7 lands on unten.
    /// </summary>
    private static Point Schachtringmitte(int i, ref Schachtachse daten) =>
        daten.oben + (daten.unten - daten.oben) * (i / 7.0);

    private static void Kofferfach(Rect r, ref Fachkontext daten) =>
        daten.dc.DrawRoundedRectangle(Pinsel(20, 21, 22, 255), null, r, 18, 18);

    private sealed class Segmentform
    {
        public double t, x0, h, neigung, y0;
        /// <summary>
        /// Hexagonal bar of thickness t with pointed ends at xa and xb along centre line yc; Schmal
        /// is the vertical counterpart.
        /// </summary>
        internal Point[] Breit(double xa, double xb, double yc) => [P(xa, yc), P(xa + t / 2, yc - t / 2),
            P(xb - t / 2, yc - t / 2), P(xb, yc), P(xb - t / 2, yc + t / 2), P(xa + t / 2, yc + t / 2)];
        internal Point[] Schmal(double xc, double ya, double yb) => [P(xc, ya), P(xc + t / 2, ya + t / 2),
            P(xc + t / 2, yb - t / 2), P(xc, yb), P(xc - t / 2, yb - t / 2), P(xc - t / 2, ya + t / 2)];
        /// <summary>
        /// Shears by (h − Y)·neigung, so points at Y=h keep their X, then offsets by x0 and y0.
        /// With h=100 and neigung=0.2, (10, 0) maps to X = x0+30.
        /// </summary>
        internal Point WandlePunkt(Point p) => P(x0 + p.X + (h - p.Y) * neigung, y0 + p.Y);
    }

    private struct Bildpunkte { public Point vp, BL, BR, TL, TR; }

    private struct Kupferrohrkontext { public DrawingContext dc; public Brush kupfer; }
    private struct Vorlagenzwischenspeicher { public double max; }
    private struct Leitungskontext { public DrawingContext dc; }
    private struct Mauerwerkskontext { public DrawingContext dc; public Color stein; }
    private struct Ziegelzufall { public Random z; }
    private struct Schachtachse { public Point oben, unten; }
    private struct Fachkontext { public DrawingContext dc; }
}
