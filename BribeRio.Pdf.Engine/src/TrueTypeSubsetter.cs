using System.Buffers.Binary;

namespace BribeRio.Pdf.Engine;

/// <summary>
/// Builds the font files a document embeds. Subsets keep every glyph id: unused glyphs only lose
/// their outlines, so the CIDToGIDMap and the CFF CIDs still name the original glyphs.
/// </summary>
internal static class TrueTypeSubsetter
{
    /// <summary>
    /// The tables a renderer reads from an embedded font. Layout tables such as GSUB, GPOS and
    /// kern are left out, because the text arrives already shaped.
    /// </summary>
    private static readonly HashSet<string> Embedded = new(StringComparer.Ordinal)
    {
        "CFF ", "OS/2", "cmap", "cvt ", "fpgm", "gasp", "glyf", "head", "hhea", "hmtx", "loca", "maxp", "name", "post", "prep",
    };

    /// <summary>
    /// Six capitals hashed from the font and the glyph ids, so the same subset of the same font
    /// always gets the same tag.
    /// </summary>
    internal static string Tag(PdfFont font, SortedSet<ushort> subset)
    {
        ulong hash = FontHash.Add(FontHash.Seed, font.ContentHash);
        foreach (ushort glyph in subset) hash = FontHash.Add(hash, glyph);
        char[] tag = new char[6];
        for (int i = 0; i < tag.Length; i++, hash /= 26) tag[i] = (char)('A' + (int)(hash % 26));
        return new string(tag);
    }

    /// <summary>
    /// Rebuilds glyf and loca with empty entries for unused glyphs. Offsets only shrink, so the
    /// font's loca format still fits and head needs no new indexToLocFormat.
    /// </summary>
    internal static byte[] Subset(PdfFont font, SortedSet<ushort> subset)
    {
        int[] locations = font.GlyphLocations ?? throw new InvalidOperationException("The font has no TrueType outlines.");
        ReadOnlySpan<byte> glyf = font.Table("glyf");
        bool[] keep = Keep(font, subset);
        // A composite draws its components, so they stay as well, down to every nesting level.
        Stack<int> pending = new(Enumerable.Range(0, keep.Length).Where(glyph => keep[glyph]));
        while (pending.TryPop(out int glyph))
        {
            ReadOnlySpan<byte> bytes = glyf[locations[glyph]..locations[glyph + 1]];
            // A negative contour count marks a composite. Its component records follow the 10-byte
            // header, and flag 0x20 says another record follows.
            if (bytes.IsEmpty || Sfnt.I16(bytes, 0) >= 0) continue;
            for (int position = 10, flags = 0x20; (flags & 0x20) != 0;)
            {
                flags = Sfnt.U16(bytes, position);
                ushort component = Sfnt.U16(bytes, position + 2);
                // Flag 0x01 widens both arguments to words. Flags 0x08, 0x40 and 0x80 add a scale
                // of 2, 4 or 8 bytes.
                position += 4 + ((flags & 0x01) != 0 ? 4 : 2) + ((flags & 0x08) != 0 ? 2 : (flags & 0x40) != 0 ? 4 : (flags & 0x80) != 0 ? 8 : 0);
                if (!keep[component])
                {
                    keep[component] = true;
                    pending.Push(component);
                }
            }
        }
        // indexToLocFormat 0 stores halved offsets. Its glyphs all have even lengths, so the new
        // offsets stay even.
        bool longOffsets = Sfnt.I16(font.Table("head"), 50) == 1;
        byte[] loca = new byte[(keep.Length + 1) * (longOffsets ? 4 : 2)];
        using MemoryStream glyphs = new();
        for (int glyph = 0; glyph <= keep.Length; glyph++)
        {
            if (longOffsets) BinaryPrimitives.WriteUInt32BigEndian(loca.AsSpan(glyph * 4), (uint)glyphs.Length);
            else BinaryPrimitives.WriteUInt16BigEndian(loca.AsSpan(glyph * 2), (ushort)(glyphs.Length / 2));
            if (glyph < keep.Length && keep[glyph]) glyphs.Write(glyf[locations[glyph]..locations[glyph + 1]]);
        }
        return Build(font, new() { ["glyf"] = glyphs.ToArray(), ["loca"] = loca });
    }

    /// <summary>
    /// The whole OpenType font for a FontFile3 /OpenType stream, whose CFF table keeps its length
    /// and blanks unused charstrings. Without a subset, because the font forbids subsetting, the
    /// font file is embedded unchanged.
    /// </summary>
    internal static byte[] OpenType(PdfFont font, SortedSet<ushort>? subset)
    {
        if (subset == null) return font.FontData;
        OpenTypeCff cff = font.Cff ?? throw new InvalidOperationException("The font has no CFF outlines.");
        // BlankUnused rewrites the bytes in place, so it gets a copy of the table Parse read.
        byte[] table = font.Table("CFF ").ToArray();
        cff.BlankUnused(table, Keep(font, subset));
        return Build(font, new() { ["CFF "] = table });
    }

    private static bool[] Keep(PdfFont font, SortedSet<ushort> subset)
    {
        // Glyph 0 is .notdef, which renderers draw for a missing glyph, so it always keeps its
        // outline.
        bool[] keep = new bool[font.GlyphCount];
        keep[0] = true;
        foreach (ushort glyph in subset) keep[glyph] = true;
        return keep;
    }

    /// <summary>
    /// Sfnt.Write recomputes the table checksums, the offsets and head.checkSumAdjustment.
    /// </summary>
    private static byte[] Build(PdfFont font, Dictionary<string, byte[]> replaced) =>
        Sfnt.Write(Sfnt.U32(font.FontData, 0), [.. font.TableTags.Where(Embedded.Contains).Select(tag => (tag, replaced.GetValueOrDefault(tag) ?? font.Table(tag).ToArray()))]);
}
