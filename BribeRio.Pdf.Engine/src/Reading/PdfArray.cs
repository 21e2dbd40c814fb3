/*
 * Holds a PDF array as an ordered, mutable list of values.
 */
namespace BribeRio.Pdf.Engine.Reading;

internal sealed class PdfArray(List<PdfValue> items) : PdfValue
{
    internal List<PdfValue> Items { get; } = items;
}
