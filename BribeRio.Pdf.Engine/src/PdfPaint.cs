namespace BribeRio.Pdf.Engine;

/// <summary>A paint source used when filling or stroking page content.</summary>
public abstract class PdfBrush
{
    /// <summary>
    /// Private protected keeps subclasses inside this assembly, so the set of brush kinds is fixed
    /// here.
    /// </summary>
    private protected PdfBrush()
    {
    }

    /// <summary>Converts a colour to a solid brush.</summary>
    public static implicit operator PdfBrush(PdfColor color) => new PdfSolidBrush(color);
}

/// <summary>A single solid colour brush.</summary>
public sealed class PdfSolidBrush : PdfBrush
{
    /// <summary>Initializes a solid paint source.</summary>
    public PdfSolidBrush(PdfColor color)
    {
        Color = color;
    }

    /// <summary>The brush colour.</summary>
    public PdfColor Color { get; }

    /// <summary>Converts a colour to a solid brush.</summary>
    public static implicit operator PdfSolidBrush(PdfColor color) => new(color);
}

/// <summary>A colour at a finite offset in a PDF gradient function range.</summary>
public readonly record struct PdfGradientStop
{
    /// <summary>Initializes a gradient stop.</summary>
    /// <param name="offset">The finite position.</param>
    /// <param name="color">The stop colour.</param>
    public PdfGradientStop(double offset, PdfColor color)
    {
        // Only NaN and the infinities are rejected. No range is enforced, so offsets below 0 or
        // above 1 are accepted.
        if (!double.IsFinite(offset))
        {
            throw new ArgumentOutOfRangeException(nameof(offset));
        }

        Offset = offset;
        Color = color;
    }

    /// <summary>The finite position.</summary>
    public double Offset { get; }

    /// <summary>The stop colour.</summary>
    public PdfColor Color { get; }
}
