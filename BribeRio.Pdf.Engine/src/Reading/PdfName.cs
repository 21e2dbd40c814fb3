namespace BribeRio.Pdf.Engine.Reading;

/// <summary>A name without its slash, one char per byte after #xx escapes are undone.</summary>
internal sealed class PdfName(string value) : PdfValue
{
    internal string Value { get; } = value;
}
