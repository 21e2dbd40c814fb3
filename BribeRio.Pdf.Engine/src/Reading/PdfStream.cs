namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// A stream: its dictionary and its still encoded data. It is not a dictionary itself, so a
/// match on PdfDictionary never takes a stream.
/// </summary>
internal sealed class PdfStream(PdfDictionary dictionary, byte[] data) : PdfValue
{
    internal PdfDictionary Dictionary { get; } = dictionary;
    internal byte[] Data { get; } = data;
}
