using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>A brush that shades along a geometric path — a straight axis (linear) or
/// the rays of two circles (radial), instead of being one flat colour.</summary>
/// <remarks>
/// A gradient's coordinates are placed by its <see cref="Transform"/>, which is the
/// identity unless set.
/// </remarks>
public abstract class PdfGradientBrush : PdfBrush
{
    private readonly PdfMatrix transform = PdfMatrix.Identity;

    private protected PdfGradientBrush(IEnumerable<PdfGradientStop> stops, bool extendStart, bool extendEnd)
    {
        ArgumentNullException.ThrowIfNull(stops);

        // Stops are checked at construction rather than at use: a backend may render
        // lazily, and a bad gradient should fail here, where the caller can see it.
        PdfGradientStop[] ordered = stops.Select((stop, index) => (stop, index))
            .OrderBy(s => s.stop.Offset).ThenBy(s => s.index).Select(s => s.stop).ToArray();
        // Every colour lookup reads the first or last stop, so a gradient needs at least one.
        if (ordered.Length == 0)
        {
            throw new ArgumentException("A gradient needs at least one stop.", nameof(stops));
        }

        // ToArray copies the sorted stops, so later changes to the caller's sequence never reach
        // the gradient. Stops that share an offset stay in the order given.
        Stops = ordered;
        ExtendStart = extendStart;
        ExtendEnd = extendEnd;
    }

    /// <summary>Whether the gradient's geometry collapses to nothing.</summary>
    internal abstract bool IsDegenerate { get; }

    /// <summary>The shading dictionary's type and coordinate entries.</summary>
    internal abstract string ShadingEntries { get; }

    /// <summary>The stops, ascending by offset. Two stops at the same offset are a hard
    /// edge in the gradient, which is legal and worth keeping in that order.</summary>
    public IReadOnlyList<PdfGradientStop> Stops { get; }

    /// <summary>Continue the first stop's colour before the start of the axis. When
    /// <see langword="false"/>, positions before it show no gradient at all.</summary>
    public bool ExtendStart { get; }

    /// <summary>Continue the last stop's colour past the end of the axis. When
    /// <see langword="false"/>, positions past it show no gradient at all.</summary>
    public bool ExtendEnd { get; }

    /// <summary>The transform that places the gradient; validated when set.</summary>
    public PdfMatrix Transform
    {
        get => transform;
        init
        {
            // Only values assigned here are validated. The identity default never passes through
            // Validate.
            value.Validate(nameof(Transform));
            transform = value;
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct StopContext
    {
        public IReadOnlyList<PdfGradientStop> stops;
    }

    /// <summary>Every stop's colour, as the 0..1 fractions PDF's gradients are written in.</summary>
    internal (double Offset, double Red, double Green, double Blue, double Opacity)[] Normalized()
    {
        StopContext ctx;
        ctx.stops = Stops;
        // The result always opens at offset 0 and closes at offset 1. Stops at or beyond the ends
        // only feed those two sampled colours. A single stop at 0.5 gives three entries, all its
        // colour.
        List<(double, double, double, double, double)> colors = new() { ColorAtStart(0, ref ctx) };
        for (int i = 0; i < ctx.stops.Count; i++)
        {
            // Two stops at one interior offset are both kept, which is what produces the hard
            // edge.
            if (ctx.stops[i].Offset > 0 && ctx.stops[i].Offset < 1)
            {
                colors.Add(StopColor(i, ctx.stops[i].Offset, ref ctx));
            }
        }

        colors.Add(ColorAtEnd(1, ref ctx));
        return colors.ToArray();
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    private struct BlendContext
    {
        public double f;
    }

    private static (double, double, double, double, double) Blend(int from, int to, double t, ref StopContext context)
    {
        BlendContext blend;
        PdfColor a = context.stops[from].Color, b = context.stops[to].Color;
        double span = context.stops[to].Offset - context.stops[from].Offset;
        // f is how far t lies from the earlier stop toward the later one: stops at -0.5 and 0.5
        // with t at 0 give 0.5. A zero span would divide by zero, so it takes the later stop's
        // colour.
        blend.f = span <= 0 ? 1 : (t - context.stops[from].Offset) / span;
        return (t, Lerp(a.Red / 255d, b.Red / 255d, ref blend), Lerp(a.Green / 255d, b.Green / 255d, ref blend),
            Lerp(a.Blue / 255d, b.Blue / 255d, ref blend), Lerp(a.Opacity, b.Opacity, ref blend));
    }

    private static double Lerp(double x, double y, ref BlendContext f) => x + (y - x) * f.f;

    private static (double, double, double, double, double) StopColor(int index, double t, ref StopContext context)
    {
        PdfColor c = context.stops[index].Color;
        return (t, c.Red / 255d, c.Green / 255d, c.Blue / 255d, c.Opacity);
    }

    private static (double, double, double, double, double) ColorAtStart(double t, ref StopContext context)
    {
        // This finds the last stop at or before t, so among duplicates at t the later one wins.
        // When there is none, every stop lies past t and the first one's colour is used. Otherwise
        // the next stop is strictly past t, so the blend span is positive.
        int at = -1;
        for (int i = 0; i < context.stops.Count; i++)
        {
            if (context.stops[i].Offset <= t)
            {
                at = i;
            }
        }

        if (at < 0)
        {
            return StopColor(0, t, ref context);
        }

        // Ascending stops, so the last one is the furthest along the axis.
        return at == context.stops.Count - 1 ? StopColor(at, t, ref context) : Blend(at, at + 1, t, ref context);
    }

    private static (double, double, double, double, double) ColorAtEnd(double t, ref StopContext context)
    {
        // Counting down leaves at on the first stop at or past t, so among duplicates the earlier
        // one wins. Any other stop before it lies short of t, and the two are blended.
        int at = -1;
        for (int i = context.stops.Count - 1; i >= 0; i--)
        {
            if (context.stops[i].Offset >= t)
            {
                at = i;
            }
        }

        return at switch
        {
            < 0 => StopColor(context.stops.Count - 1, t, ref context),
            0 => StopColor(0, t, ref context),
            _ => Blend(at - 1, at, t, ref context),
        };
    }

    internal PdfColor EndColor
    {
        get
        {
            // Values are clamped to 0..1 before scaling. Math.Round rounds halves to even, so 0.5
            // becomes 127.5 and then 128.
            byte Byte(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255);
            (double _, double r, double g, double b, double a) = Normalized()[^1];
            return new PdfColor(Byte(r), Byte(g), Byte(b), Math.Clamp(a, 0, 1));
        }
    }

    private protected static void Point(double x, double y)
    {
        PdfSyntax.Finite(x, nameof(x));
        PdfSyntax.Finite(y, nameof(y));
    }

    private protected static void Radius(double r, string name)
    {
        PdfSyntax.Finite(r, name);
        // A radius of zero is allowed, for a circle that is a single point. Only negative radii
        // are refused.
        if (r < 0)
        {
            throw new ArgumentOutOfRangeException(name);
        }
    }
}
