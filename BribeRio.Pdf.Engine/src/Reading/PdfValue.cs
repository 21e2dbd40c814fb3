namespace BribeRio.Pdf.Engine.Reading;

/// <summary>A value of the PDF object model: what the reader parses and the writer serializes.</summary>
internal abstract class PdfValue
{
}
