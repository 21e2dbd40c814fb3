using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>A gradient that runs along a straight line — the sky-to-ground wash, the
/// button highlight, anything whose colour varies with position along one axis.</summary>
/// <remarks>
/// Positions before the start of the line take the first stop's colour and positions past
/// the end the last one's, as far as the extend flags allow.
/// </remarks>
public sealed class PdfLinearGradientBrush : PdfGradientBrush
{
    /// <summary>Build a gradient along the line from <paramref name="x0"/>,
    /// <paramref name="y0"/> to <paramref name="x1"/>, <paramref name="y1"/>, in the
    /// drawing's own coordinate space.</summary>
    public PdfLinearGradientBrush(
        double x0, double y0, double x1, double y1,
        IEnumerable<PdfGradientStop> stops,
        bool extendStart = true, bool extendEnd = true)
        : base(stops, extendStart, extendEnd)
    {
        // The base constructor has already run, so a bad stop list is reported before bad
        // coordinates.
        Point(x0, y0);
        Point(x1, y1);
        X0 = x0;
        Y0 = y0;
        X1 = x1;
        Y1 = y1;
    }

    /// <summary>The start of the axis.</summary>
    public double X0 { get; }

    /// <summary>The start of the axis.</summary>
    public double Y0 { get; }

    /// <summary>The end of the axis.</summary>
    public double X1 { get; }

    /// <summary>The end of the axis.</summary>
    public double Y1 { get; }

    /// <summary>
    /// The comparison is exact, so only identical endpoints count as degenerate. Such an axis has
    /// no direction.
    /// </summary>
    internal override bool IsDegenerate => X0 == X1 && Y0 == Y1;

    /// <summary>
    /// Type 2 is PDF's axial shading. Its Coords are the start point, then the end point.
    /// </summary>
    internal override string ShadingEntries =>
        $"/ShadingType 2 /Coords [{PdfSyntax.Number(X0)} {PdfSyntax.Number(Y0)} {PdfSyntax.Number(X1)} {PdfSyntax.Number(Y1)}]";
}
