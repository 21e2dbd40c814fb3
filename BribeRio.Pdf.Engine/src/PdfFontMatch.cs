/*
 * Holds a font with flags for simulated bold and italic.
 */
namespace BribeRio.Pdf.Engine;

public sealed record PdfFontMatch(PdfFont Font, bool SimulateBold, bool SimulateItalic);
