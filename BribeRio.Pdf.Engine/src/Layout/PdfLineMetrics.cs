/*
 * Derives per-em ascent, descent and line gap for a font, reading them from the raw font's table
 * directory when possible and otherwise falling back to the font's own Ascent and Descent with no
 * gap. Results are cached per font instance in a table that does not keep the font alive.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;

namespace BribeRio.Pdf.Engine.Layout;

/// <summary>OS/2 line metrics for horizontal line advance only.</summary>
internal sealed record PdfLineMetrics(double Ascent, double Descent, double LineGap)
{
    private static readonly ConditionalWeakTable<PdfFont, PdfLineMetrics> Cache = new();
    internal static PdfLineMetrics Of(PdfFont font) => Cache.GetValue(font, Read);

    private static PdfLineMetrics Read(PdfFont font)
    {
        // Every metric is divided by units per em, so an ascent of 1854 in a 2048-unit font
        // becomes about 0.905.
        double denominator = font.UnitsPerEm;
        try
        {
            Span<byte> data = font.FontData;
            uint version = BinaryPrimitives.ReadUInt32BigEndian(data);
            if (version is 0x00010000 or 0x4F54544F or 0x74727565)
            {
                int os2 = -1, hhea = -1, os2Length = 0;
                ushort tables = BinaryPrimitives.ReadUInt16BigEndian(data[4..]);
                for (int index = 0; index < tables; index++)
                {
                    // Table records start at byte 12 and are 16 bytes each; bytes 8 and 12 of a
                    // record hold the table's offset and length.
                    var record = data.Slice(12 + index * 16, 16);
                    uint tag = BinaryPrimitives.ReadUInt32BigEndian(record);
                    int offset = (int)BinaryPrimitives.ReadUInt32BigEndian(record[8..]);
                    int length = (int)BinaryPrimitives.ReadUInt32BigEndian(record[12..]);
                    if (tag == 0x4F532F32) { os2 = offset; os2Length = length; }
                    if (tag == 0x68686561) hhea = offset;
                }
                // A length of at least 78 ensures both 16-bit fields at offsets 74 and 76 lie
                // inside the table.
                if (os2 >= 0 && os2Length >= 78 && hhea >= 0)
                {
                    ushort os2Ascent = BinaryPrimitives.ReadUInt16BigEndian(data[(os2 + 74)..]);
                    ushort os2Descent = BinaryPrimitives.ReadUInt16BigEndian(data[(os2 + 76)..]);
                    short gap = BinaryPrimitives.ReadInt16BigEndian(data[(hhea + 8)..]);
                    // A negative gap is clamped to zero; the fallback path negates font.Descent
                    // instead of using it as read.
                    if (os2Ascent > 0 && os2Ascent + os2Descent > 0)
                        return new(os2Ascent / denominator, os2Descent / denominator, Math.Max(0, (int)gap) / denominator);
                }
            }
        }
        catch (ArgumentOutOfRangeException) { }
        return new(font.Ascent / denominator, -font.Descent / denominator, 0);
    }
}
