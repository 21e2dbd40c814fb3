namespace BribeRio.Pdf.Engine.Reading;

/// <summary>An integer or real number; PDF makes no difference beyond the written form.</summary>
internal sealed class PdfNumber(double value) : PdfValue
{
    internal double Value { get; } = value;
}
