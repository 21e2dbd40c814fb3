/*
 * Collects the glyphs drawn with one font and later writes them out as a PDF Type0 composite font.
 * AppendCode and Map build up the state: the used glyphs, the text for each glyph and, for fonts
 * without CFF outlines, a code for each distinct glyph and text pair. Write must run after them.
 * It turns that state into the font file, descriptor, CID font with widths, optional CIDToGIDMap
 * and ToUnicode CMap.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Text;
using BribeRio.Pdf.Engine.Internals;
using static BribeRio.Pdf.Engine.Internals.PdfResources;

namespace BribeRio.Pdf.Engine;

internal sealed class PdfFontResource(string name, int id, PdfFont font) : Resource(name, id)
{
    internal PdfFont Font { get; } = font;
    /// <summary>
    /// Without CFF outlines, codes are numbered here, one per glyph and text pair, so one glyph can
    /// carry several texts; with CFF, the font's CID or the glyph id serves as the code.
    /// </summary>
    internal bool HasOwnCodes => Font.Cff == null;
    /// <summary>
    /// Records the glyph for subsetting and appends its two-byte code as four uppercase hex digits,
    /// matching the Identity-H encoding set in Write.
    /// </summary>
    internal void AppendCode(StringBuilder hex, ushort glyph, string? text = null)
    {
        glyphs.Add(glyph);
        hex.Append((HasOwnCodes ? PairCode(glyph, text) : Code(glyph)).ToString("X4", CultureInfo.InvariantCulture));
    }
    private ushort PairCode(ushort glyph, string? text)
    {
        string? natural = Font.GetNaturalText(glyph);
        // Null text, or whitespace text for a glyph whose natural text is also whitespace, falls
        // back to the natural text so both share one code.
        if (text == null || natural != null && Blank(text) && Blank(natural))
        {
            text = natural;
        }
        if (pairCodes.TryGetValue((glyph, text), out ushort code))
        {
            return code;
        }
        // Code 0 is the placeholder, so codes run from 1 to 65535; this fires when the next code
        // would be 65536.
        if (pairs.Count > ushort.MaxValue)
        {
            throw new NotSupportedException("A font resource supports at most 65535 distinct glyph and text pairs.");
        }
        code = (ushort)pairs.Count;
        pairs.Add((glyph, text));
        pairCodes.Add((glyph, text), code);
        return code;
    }
    /// <summary>
    /// The font's natural text wins, then text already stored for the glyph, then the given text.
    /// Returns false when the given text differs from the glyph's mapping, unless both are
    /// whitespace-only.
    /// </summary>
    internal bool Map(ushort glyph, string? text)
    {
        string? mapped = Font.GetNaturalText(glyph) ?? (texts.TryGetValue(glyph, out string? current) ? current : text);
        texts[glyph] = mapped;
        return mapped == text || Blank(mapped!) && Blank(text!);
    }
    internal string? MappedText(ushort glyph) =>
        texts.GetValueOrDefault(glyph);
    private static bool Blank(string text) => text.Length != 0 && text.All(char.IsWhiteSpace);
    private ushort Code(ushort glyph) => Font.Cff?.GetCid(glyph) ?? glyph;
    internal void Write(PdfObjects objects)
    {
        // Scales font units to the 1000-unit glyph space; with 2048 units per em, an advance of
        // 1024 becomes 500.
        double scale = 1000d / Font.UnitsPerEm;
        string Width(int value) => PdfSyntax.Number(value * scale);
        // With no glyphs used, glyph 0 alone forms the subset so a font file can still be built.
        SortedSet<ushort> subset = glyphs.Count == 0 ? [0] : glyphs;
        string fontName = (Font.AllowsSubsetting ? TrueTypeSubsetter.Tag(Font, subset) + "+" : "") + Font.Name;
        string file;
        if (Font.Cff != null)
        {
            byte[] opentype = TrueTypeSubsetter.OpenType(Font, Font.AllowsSubsetting ? subset : null);
            file = $"/FontFile3 {objects.AddStream("/Subtype /OpenType /Filter /FlateDecode", PdfSyntax.Compress(opentype))} 0 R";
        }
        else
        {
            byte[] bytes = Font.AllowsSubsetting ? TrueTypeSubsetter.Subset(Font, subset) : Font.FontData;
            file = $"/FontFile2 {objects.AddStream($"/Length1 {bytes.Length} /Filter /FlateDecode", PdfSyntax.Compress(bytes))} 0 R";
        }
        string baseFont = PdfSyntax.Name(fontName);
        int flags = (Font.IsFixedPitch ? 1 : 0) | (Font.IsSerif ? 2 : 0) | (Font.IsSymbolic ? 4 : 32) | (Font.IsItalic ? 64 : 0);
        // Maps weights 50 to 950 linearly onto stem widths 10 to 230; weight 400 gives 96 and
        // weight 700 gives 169.
        int stem = (int)Math.Round(10 + 220 * Math.Clamp(Font.Weight - 50, 0, 900) / 900d);
        int descriptor = objects.Add($"<< /Type /FontDescriptor /FontName {baseFont} /Flags {flags} /FontBBox [{Width(Font.XMin)} {Width(Font.YMin)} {Width(Font.XMax)} {Width(Font.YMax)}] /ItalicAngle {PdfSyntax.Number(Font.ItalicAngle)} /Ascent {Width(Font.Ascent)} /Descent {Width(Font.Descent)} /CapHeight {Width(Font.CapHeight)} /StemV {stem} {file} >>");
        // If only the placeholder exists, code 0 with glyph 0 keeps the width array non-empty.
        List<(ushort Code, ushort Glyph)> orderedGlyphs = HasOwnCodes
            ? pairs.Count != 1 ? pairs.Select((p, code) => ((ushort)code, p.Glyph)).Skip(1).ToList() : [(0, 0)]
            : [.. subset.Select(glyph => (Code(glyph), glyph)).OrderBy(c => c.Item1)];
        // Writes W as runs of consecutive codes: codes 1, 2 and 5 with widths a, b and c give [1
        // [a b] 5 [c]].
        StringBuilder ranges = new("[");
        for (int i = 0; i < orderedGlyphs.Count; i++)
        {
            if (i == 0 || orderedGlyphs[i].Code != orderedGlyphs[i - 1].Code + 1)
            {
                ranges.Append(i == 0 ? "" : "] ").Append(orderedGlyphs[i].Code).Append(" [");
            }
            else
            {
                ranges.Append(' ');
            }
            ranges.Append(Width(Font.GetAdvanceWidth(orderedGlyphs[i].Glyph)));
        }
        ranges.Append("]]");
        string subtype = Font.Cff == null ? "/CIDFontType2" : "/CIDFontType0";
        string? cidMap = null;
        if (HasOwnCodes)
        {
            // Two big-endian bytes per code give the glyph id that code draws.
            byte[] map = new byte[pairs.Count * 2];
            for (int code = 0; code < pairs.Count; code++)
            {
                BinaryPrimitives.WriteUInt16BigEndian(map.AsSpan(code * 2), pairs[code].Glyph);
            }
            cidMap = $" /CIDToGIDMap {objects.AddStream("/Filter /FlateDecode", PdfSyntax.Compress(map))} 0 R";
        }
        int descendant = objects.Add($"<< /Type /Font /Subtype {subtype} /BaseFont {baseFont} /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> /FontDescriptor {descriptor} 0 R /DW 1000 /W {ranges}{cidMap} >>");
        List<(ushort Code, string Text)> mapped = HasOwnCodes
            ? pairs.Select((p, code) => ((ushort)code, p.Text)).Skip(1).Where(t => t.Text != null).Select(t => (t.Item1, t.Item2!)).ToList()
            : texts.Select(t => (Code(t.Key), t.Value!)).OrderBy(t => t.Item1).ToList();
        StringBuilder cmap = new("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /BribeRioUnicode def\n/CMapType 2 def\n1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
        // CMap syntax limits a beginbfchar block to 100 entries, so mappings go out in batches.
        for (int batchStart = 0; batchStart < mapped.Count; batchStart += 100)
        {
            int count = Math.Min(100, mapped.Count - batchStart);
            cmap.Append(count).Append(" beginbfchar\n");
            for (int i = batchStart; i < batchStart + count; i++)
            {
                // Text is written as UTF-16BE hex, so A becomes 0041.
                cmap.Append('<').Append(mapped[i].Code.ToString("X4", CultureInfo.InvariantCulture)).Append("> <").Append(Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(mapped[i].Text))).Append(">\n");
            }
            cmap.Append("endbfchar\n");
        }
        cmap.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend\nend\n");
        int toUnicode = objects.AddStream("/Filter /FlateDecode", PdfSyntax.Compress(PdfSyntax.Ascii(cmap.ToString())));
        // Written last into the resource's own Id, because it refers to the descendant font and
        // ToUnicode stream created above.
        objects.Set(Id, $"<< /Type /Font /Subtype /Type0 /BaseFont {baseFont} /Encoding /Identity-H /DescendantFonts [{descendant} 0 R] /ToUnicode {toUnicode} 0 R >>");
    }
    private readonly SortedSet<ushort> glyphs = [];
    private readonly Dictionary<ushort, string?> texts = [];
    private readonly Dictionary<(ushort Glyph, string? Text), ushort> pairCodes = [];
    /// <summary>
    /// A list index is the code; the placeholder reserves code 0, so assigned codes start at 1.
    /// </summary>
    private readonly List<(ushort Glyph, string? Text)> pairs = [(0, null)];
}
