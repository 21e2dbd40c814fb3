using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>A gradient that runs from one circle to another — the lit-sphere highlight,
/// the glow behind a logo, anything whose colour varies with distance from a point.</summary>
/// <remarks>
/// The inner circle is where the first stop's colour is (a radius of <c>0</c> gives the
/// classic centre highlight); the outer one is where the last stop's colour is reached.
/// </remarks>
public sealed class PdfRadialGradientBrush : PdfGradientBrush
{
    /// <summary>Build a gradient from the circle at (<paramref name="cx0"/>,
    /// <paramref name="cy0"/>, <paramref name="r0"/>) to the one at
    /// (<paramref name="cx1"/>, <paramref name="cy1"/>, <paramref name="r1"/>).</summary>
    public PdfRadialGradientBrush(
        double cx0, double cy0, double r0,
        double cx1, double cy1, double r1,
        IEnumerable<PdfGradientStop> stops,
        bool extendStart = true, bool extendEnd = true)
        : base(stops, extendStart, extendEnd)
    {
        Point(cx0, cy0);
        Point(cx1, cy1);
        // Radii are checked after both centres, so a non-finite centre is reported before a
        // negative radius.
        Radius(r0, nameof(r0));
        Radius(r1, nameof(r1));
        CenterX0 = cx0;
        CenterY0 = cy0;
        Radius0 = r0;
        CenterX1 = cx1;
        CenterY1 = cy1;
        Radius1 = r1;
    }

    /// <summary>Where the gradient's inner circle is.</summary>
    public double CenterX0 { get; }

    /// <summary>Where the gradient's inner circle is.</summary>
    public double CenterY0 { get; }

    /// <summary>The inner circle's radius; <c>0</c> puts the first stop's colour only at
    /// the centre, which is where it is usually wanted.</summary>
    public double Radius0 { get; }

    /// <summary>Where the gradient's outer circle is.</summary>
    public double CenterX1 { get; }

    /// <summary>Where the gradient's outer circle is.</summary>
    public double CenterY1 { get; }

    /// <summary>The outer circle's radius; where the last stop's colour is reached.</summary>
    public double Radius1 { get; }

    /// <summary>
    /// The gradient is degenerate when both circles are points or the two circles coincide. A
    /// shared centre with different radii still gives rings, so it is not degenerate.
    /// </summary>
    internal override bool IsDegenerate
        => (Radius0 == 0 && Radius1 == 0) || (Radius0 == Radius1 && CenterX0 == CenterX1 && CenterY0 == CenterY1);

    /// <summary>
    /// Type 3 is PDF's radial shading. Coords list each circle as centre x, centre y, then radius,
    /// with the start circle first.
    /// </summary>
    internal override string ShadingEntries =>
        $"/ShadingType 3 /Coords [{PdfSyntax.Number(CenterX0)} {PdfSyntax.Number(CenterY0)} {PdfSyntax.Number(Radius0)} " +
        $"{PdfSyntax.Number(CenterX1)} {PdfSyntax.Number(CenterY1)} {PdfSyntax.Number(Radius1)}]";
}
