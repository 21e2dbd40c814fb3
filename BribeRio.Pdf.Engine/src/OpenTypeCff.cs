/*
 * Parses a CFF 1.0 table far enough to find its CharStrings INDEX and check it against the glyph
 * count. For CID-keyed fonts it also builds a glyph-to-CID map from the charset. Parse walks the
 * header, Name, Top DICT, String and Global Subr INDEXes in order, because each INDEX's end is
 * where the next one starts. The object keeps the CharStrings offset so that BlankUnused can later
 * rewrite that INDEX in place in the same table bytes.
 */
using System;
using System.Collections.Generic;

namespace BribeRio.Pdf.Engine;

/// <summary>CFF 1.0 parser for OpenType tables, including CID glyph identities.</summary>
internal sealed class OpenTypeCff
{
    private readonly ushort[]? _cids;
    private readonly int _charStringsOffset;
    private OpenTypeCff(ushort[]? cids, int charStringsOffset) { _cids = cids; _charStringsOffset = charStringsOffset; }
    internal bool IsCidKeyed => _cids is not null;
    /// <summary>
    /// For a font that is not CID-keyed the glyph id is returned as its own CID; otherwise the
    /// glyph must be below the count given to Parse.
    /// </summary>
    internal ushort GetCid(ushort glyph) => _cids is null ? glyph : _cids[glyph];
    internal static OpenTypeCff Parse(ReadOnlySpan<byte> cff, int glyphCount)
    {
        Sfnt.Need(cff, 0, 4);
        if (cff[0] != 1) throw Sfnt.Invalid("Unsupported CFF major version.");
        // The header-size byte gives the position of the Name INDEX, which must hold one entry.
        int cursor = cff[2];
        if (cursor < 4) throw Sfnt.Invalid("Invalid CFF header size.");
        if (ReadIndex(cff, ref cursor).Count != 1) throw Sfnt.Invalid("An OpenType CFF table must contain exactly one font.");
        var top = ReadIndex(cff, ref cursor);
        if (top.Count != 1) throw Sfnt.Invalid("Invalid CFF Top DICT INDEX.");
        // The String and Global Subr INDEXes are read only to move the cursor past them.
        ReadIndex(cff, ref cursor); ReadIndex(cff, ref cursor);
        var dict = ReadDict(cff.Slice(top[0].Offset, top[0].Length));
        // Top DICT operator 17 holds the CharStrings offset as a single operand.
        if (!dict.TryGetValue(17, out var charStrings) || charStrings.Length != 1) throw Sfnt.Invalid("The CFF font has no CharStrings.");
        int charStringsOffset = Offset(cff, charStrings[0]);
        int position = charStringsOffset;
        if (ReadIndex(cff, ref position).Count != glyphCount) throw Sfnt.Invalid("The CFF glyph count differs from maxp.");
        // Key 1230 is the two-byte operator 12 30, which ReadDict stores as 1200 plus the second
        // byte; its absence means the font is not CID-keyed.
        if (!dict.ContainsKey(1230)) return new OpenTypeCff(null, charStringsOffset);
        int charset = dict.TryGetValue(15, out var offset) && offset.Length == 1 ? Offset(cff, offset[0]) : 0;
        var cids = new ushort[glyphCount];
        // Charset values 0 to 2 are taken as identity here, so glyph 5 maps to CID 5.
        if (charset <= 2) { for (int i = 0; i < cids.Length; i++) cids[i] = (ushort)i; return new OpenTypeCff(cids, charStringsOffset); }
        cursor = Offset(cff, charset);
        Sfnt.Need(cff, cursor, 1);
        byte format = cff[cursor++];
        // Glyph 0 is never read from the charset and keeps the default CID 0, so the loop starts
        // at 1.
        for (int i = 1; i < glyphCount;)
        {
            if (format == 0) { cids[i++] = Sfnt.U16(cff, cursor); cursor += 2; continue; }
            if (format is not (1 or 2)) throw Sfnt.Invalid("Unsupported CFF charset format.");
            ushort first = Sfnt.U16(cff, cursor);
            // Format 1 stores the range's remaining count in one byte and format 2 in two. For
            // example, first 100 with countMinusOne 2 gives the next three glyphs CIDs 100, 101
            // and 102.
            ushort countMinusOne = format == 1 ? cff[Checked(cff, cursor + 2)] : Sfnt.U16(cff, cursor + 2);
            cursor += format == 1 ? 3 : 4;
            for (int j = 0; j <= countMinusOne && i < glyphCount; j++)
            {
                if (first + j > ushort.MaxValue) throw Sfnt.Invalid("A CFF charset range exceeds 65535.");
                cids[i++] = (ushort)(first + j);
            }
        }
        return new OpenTypeCff(cids, charStringsOffset);
    }
    /// <summary>
    /// The cff array must be the same table that Parse read. Glyphs not marked in keep become a
    /// one-byte charstring 14, or stay empty if they were empty, and the INDEX is rebuilt with its
    /// original offset size.
    /// </summary>
    internal void BlankUnused(byte[] cff, bool[] keep)
    {
        int indexPosition = _charStringsOffset;
        var strings = ReadIndex(cff, ref indexPosition);
        int offsetSize = cff[_charStringsOffset + 2];
        int offsets = _charStringsOffset + 3;
        // The INDEX offsets count from the byte at end, so offset 1 is the first data byte.
        int end = offsets + (strings.Count + 1) * offsetSize - 1;
        // The old data is copied aside because the compacted writes overlap the bytes still to be
        // read.
        byte[] old = [.. cff.AsSpan(end + 1, indexPosition - end - 1)];
        int firstBody = strings.Count == 0 ? 0 : strings[0].Offset;
        int write = 1;
        for (int i = 0; i <= strings.Count; i++)
        {
            // Each offset is written big-endian in offsetSize bytes; the last one marks the new
            // data end.
            for (int j = 0; j < offsetSize; j++) cff[offsets + i * offsetSize + j] = (byte)(write >> (8 * (offsetSize - 1 - j)));
            if (i == strings.Count) break;
            (int start, int length) = strings[i];
            if (i < keep.Length && keep[i]) old.AsSpan(start - firstBody, length).CopyTo(cff.AsSpan(end + write));
            else if (length > 0) { cff[end + write] = 14; length = 1; }
            write += length;
        }
        // The tail between the new end and the old end is zeroed, so the table length and
        // everything after the INDEX stay where they were.
        cff.AsSpan(end + write, indexPosition - end - write).Clear();
    }
    private static int Checked(ReadOnlySpan<byte> data, int position) { Sfnt.Need(data, position, 1); return position; }
    private static int Offset(ReadOnlySpan<byte> cff, double value)
    {
        // DICT operands are doubles, so a fractional or NaN value is rejected as an offset.
        if (value < 0 || value >= cff.Length || value != Math.Floor(value)) throw Sfnt.Invalid("Invalid CFF offset.");
        return (int)value;
    }
    private static List<(int Offset, int Length)> ReadIndex(ReadOnlySpan<byte> data, ref int position)
    {
        ushort count = Sfnt.U16(data, position);
        // An empty INDEX is only its two-byte count, with no offset size or offsets.
        if (count == 0) { position += 2; return []; }
        Sfnt.Need(data, position + 2, 1);
        int size = data[position + 2];
        if (size is < 1 or > 4) throw Sfnt.Invalid("Invalid CFF INDEX offset size.");
        int offset = position + 3;
        Sfnt.Need(data, offset, (count + 1) * size);
        int firstData = offset + (count + 1) * size - 1;
        var result = new List<(int, int)>(count);
        long previous = ReadOffset(data, offset, size);
        if (previous != 1) throw Sfnt.Invalid("A CFF INDEX must start at offset 1.");
        for (int i = 1; i <= count; i++)
        {
            long next = ReadOffset(data, offset + i * size, size);
            if (next < previous) throw Sfnt.Invalid("CFF INDEX offsets are not ordered.");
            // With offsets 1 and 4, the first entry starts at firstData + 1 and is 3 bytes long.
            result.Add(((int)(firstData + previous), (int)(next - previous)));
            previous = next;
        }
        if (firstData + previous > data.Length) throw Sfnt.Invalid("A CFF INDEX lies outside its table.");
        position = (int)(firstData + previous);
        return result;
    }
    private static long ReadOffset(ReadOnlySpan<byte> data, int position, int size)
    {
        long value = 0;
        for (int i = 0; i < size; i++) value = (value << 8) | data[position + i];
        return value;
    }
    private static Dictionary<int, double[]> ReadDict(ReadOnlySpan<byte> data)
    {
        var result = new Dictionary<int, double[]>();
        var operands = new List<double>();
        int cursor = 0;
        while (cursor < data.Length)
        {
            byte b = data[cursor++];
            // Bytes 0 to 21 are operators and take all operands gathered since the last operator.
            if (b <= 21)
            {
                int op = b;
                if (b == 12) { Sfnt.Need(data, cursor, 1); op = 1200 + data[cursor++]; }
                result[op] = [.. operands]; operands.Clear();
            }
            else if (b == 28) { operands.Add(Sfnt.I16(data, cursor)); cursor += 2; }
            else if (b == 29) { operands.Add(unchecked((int)Sfnt.U32(data, cursor))); cursor += 4; }
            else if (b == 30) { cursor = SkipReal(data, cursor, operands); }
            else if (b is >= 32 and <= 246) operands.Add(b - 139);
            else if (b is >= 247 and <= 250) { Sfnt.Need(data, cursor, 1); operands.Add((b - 247) * 256 + data[cursor++] + 108); }
            else if (b is >= 251 and <= 254) { Sfnt.Need(data, cursor, 1); operands.Add(-(b - 251) * 256 - data[cursor++] - 108); }
            else throw Sfnt.Invalid("Invalid CFF DICT operand.");
            // More than 48 operands before an operator makes the DICT invalid.
            if (operands.Count > 48) throw Sfnt.Invalid("Too many CFF DICT operands.");
        }
        return result;
    }
    /// <summary>
    /// A real number is read nibble by nibble until a nibble of 0xf and is added as NaN. This keeps
    /// the operand count right, and Offset rejects it.
    /// </summary>
    private static int SkipReal(ReadOnlySpan<byte> data, int position, List<double> operands)
    {
        byte b;
        do { Sfnt.Need(data, position, 1); b = data[position++]; }
        while ((b & 0x0f) != 0x0f && (b & 0xf0) != 0xf0);
        operands.Add(double.NaN);
        return position;
    }
}
