/*
 * Immutable colour with 0–255 channels and an opacity from 0 to 1 that is checked on construction.
 */
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

public readonly record struct PdfColor
{
    public PdfColor(byte red, byte green, byte blue, double opacity = 1)
    {
        if (!double.IsFinite(opacity) || opacity is < 0 or > 1) throw new ArgumentOutOfRangeException(nameof(opacity));
        Red = red; Green = green; Blue = blue; Opacity = opacity;
    }

    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
    public double Opacity { get; }
    public static PdfColor Black => new(0, 0, 0);
    public static PdfColor White => new(255, 255, 255);
    /// <summary>
    /// Scales each channel to the 0–1 range PDF expects; for example, 255 becomes 1 and 51 becomes
    /// 0.2.
    /// </summary>
    internal string Rgb => $"{PdfSyntax.Number(Red / 255.0)} {PdfSyntax.Number(Green / 255.0)} {PdfSyntax.Number(Blue / 255.0)}";
}
