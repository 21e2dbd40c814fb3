/*
 * Holds a read-only PDF boolean value.
 */
namespace BribeRio.Pdf.Engine.Reading;

internal sealed class PdfBoolean(bool value) : PdfValue
{
    internal bool Value { get; } = value;
}
