namespace BribeRio.Pdf.Engine.Reading;

/// <summary>A dictionary keyed by names without their slash. Entries is the dictionary it was built from.</summary>
internal sealed class PdfDictionary(Dictionary<string, PdfValue> entries) : PdfValue
{
    internal Dictionary<string, PdfValue> Entries { get; } = entries;
}
