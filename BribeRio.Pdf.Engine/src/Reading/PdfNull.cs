namespace BribeRio.Pdf.Engine.Reading;

/// <summary>The PDF null object; also what a missing or free reference resolves to.</summary>
internal sealed class PdfNull : PdfValue
{
    internal static readonly PdfNull Instance = new();

    private PdfNull()
    {
    }
}
