namespace BribeRio.Pdf.Engine.Reading;

/// <summary>A literal or hexadecimal string as its raw bytes; text goes through PdfTextEncoding.</summary>
internal sealed class PdfString(byte[] bytes) : PdfValue
{
    internal byte[] Bytes { get; } = bytes;
}
