/*
 * Holds an axis-aligned rectangle that can be grown on every side, mapped through a matrix to the
 * box around the mapped corners, and formatted as a four-number PDF array.
 */
namespace BribeRio.Pdf.Engine.Internals;

/// <summary>Axis-aligned PDF bounds.</summary>
internal readonly record struct PdfBounds(double MinX, double MinY, double MaxX, double MaxY)
{
    internal PdfBounds Inflate(double amount) => new(MinX - amount, MinY - amount, MaxX + amount, MaxY + amount);

    internal PdfBounds Transform(PdfMatrix matrix)
    {
        // All four corners are mapped because a rotation or skew can move any corner to the new
        // extreme.
        var points = new[]
        {
            matrix.Transform(MinX, MinY), matrix.Transform(MaxX, MinY),
            matrix.Transform(MinX, MaxY), matrix.Transform(MaxX, MaxY)
        };
        return new(points.Min(point => point.X), points.Min(point => point.Y), points.Max(point => point.X), points.Max(point => point.Y));
    }

    internal string Array
    {
        get
        {
            double minX = MinX, minY = MinY, maxX = MaxX, maxY = MaxY;
            // An empty or inverted span is replaced by one unit starting half a unit below the old
            // minimum: MinX 3 and MaxX 3 become 2.5 and 3.5.
            if (maxX <= minX) { minX -= .5; maxX = minX + 1; }
            if (maxY <= minY) { minY -= .5; maxY = minY + 1; }
            // Adding zero turns a negative zero into positive zero before formatting.
            return $"[{PdfSyntax.Number(minX + 0)} {PdfSyntax.Number(minY + 0)} {PdfSyntax.Number(maxX + 0)} {PdfSyntax.Number(maxY + 0)}]";
        }
    }
    internal static PdfBounds Unbounded => new(-1e5, -1e5, 1e5, 1e5);
}
