/*
 * Parses and rebuilds TrueType/OpenType font containers. ReadDirectory checks a table directory
 * and maps each tag to the byte range of its table. ExtractFace uses ReadDirectory to find one
 * face inside a collection, copies that face's tables and hands them to Write. Write then lays out
 * a new standalone font with sorted records, table data aligned to four bytes and recomputed
 * checksums. Need, U16 and U32 do bounds-checked big-endian reads, so truncated input throws
 * FormatException through Invalid.
 */
using System.Buffers.Binary;

namespace BribeRio.Pdf.Engine;

/// <summary>Validation and serialisation for TrueType/OpenType SFNT containers.</summary>
internal static class Sfnt
{
    internal const uint TrueType = 0x00010000;
    internal const uint AppleTrueType = 0x74727565;
    internal const uint CffSignature = 0x4F54544F;
    internal const uint Collection = 0x74746366;

    /// <summary>Reads a complete table directory, including ASCII case-sensitive table tags.</summary>
    internal static Dictionary<string, Table> ReadDirectory(ReadOnlySpan<byte> data, int start = 0)
    {
        // The 12-byte header holds the version word, the table count at offset 4, and search
        // fields that are not read here.
        Need(data, start, 12);
        uint version = U32(data, start);
        if (version is not TrueType and not CffSignature and not AppleTrueType)
            throw Invalid("The font is not a TrueType or OpenType sfnt file.");

        ushort count = U16(data, start + 4);
        if (count == 0) throw Invalid("The font has no tables.");
        // Each directory record is 16 bytes: tag, checksum, offset and length. For example, 3
        // tables at start 0 end the directory at byte 60, and checked turns an overflowing end
        // into OverflowException.
        int end = checked(start + 12 + count * 16);
        Need(data, 0, end);

        Dictionary<string, Table> tables = new(StringComparer.Ordinal);
        for (int i = start + 12; i < end; i += 16)
        {
            string tag = System.Text.Encoding.ASCII.GetString(data.Slice(i, 4));
            uint offset = U32(data, i + 8);
            uint length = U32(data, i + 12);
            // Rejects any table that runs past the data, with the sum taken in ulong so offset
            // plus length cannot wrap. Also rejects any non-empty table that overlaps this face's
            // header and directory.
            if (offset + (ulong)length > (uint)data.Length ||
                (length != 0 && offset < (uint)end && offset + length > (uint)start))
            {
                throw Invalid($"Table '{tag}' lies outside the font data.");
            }
            // Tags are compared ordinally, so tags that differ only in case count as distinct
            // tables.
            if (!tables.TryAdd(tag, new Table((int)offset, (int)length)))
                throw Invalid($"Duplicate font table '{tag}'.");
        }
        return tables;
    }

    /// <summary>Extracts a single font face from a non-nested OpenType collection.</summary>
    internal static byte[] ExtractFace(ReadOnlySpan<byte> data, int faceIndex)
    {
        // The collection header is a tag, a version at offset 4 and a face count at offset 8,
        // followed by one 32-bit face offset per face from byte 12.
        Need(data, 0, 12);
        uint version = U32(data, 4);
        if (version is not 0x00010000 and not 0x00020000)
            throw Invalid("Unsupported font collection version.");

        uint faces = U32(data, 8);
        if (faces == 0 || faces > ushort.MaxValue) throw Invalid("Invalid font collection face count.");
        Need(data, 12, checked((int)faces * 4));
        if ((uint)faceIndex >= faces)
            throw new ArgumentOutOfRangeException(nameof(faceIndex), $"The collection has {faces} faces.");

        uint offset = U32(data, 12 + faceIndex * 4);
        // Face offsets and the table offsets inside a face's directory are both absolute within
        // the collection, so the face is read in place and its tables are copied out.
        if (offset > int.MaxValue - 12) throw Invalid("A collection face lies outside the file.");
        uint signature = U32(data, (int)offset);
        var tables = new List<(string Tag, byte[] Data)>();
        foreach (var (tag, table) in ReadDirectory(data, (int)offset))
            tables.Add((tag, data.Slice(table.Offset, table.Length).ToArray()));
        // Write gives every table a new offset relative to the new single-face file.
        return Write(signature, tables);
    }

    internal static byte[] Write(uint signature, IReadOnlyCollection<(string Tag, byte[] Data)> tables)
    {
        // Records are written in ordinal tag order, and searchRange becomes the largest power of
        // two not above the count. For example, 5 tables give searchRange 4 and log 2, so the
        // header fields hold 64 and 16.
        var ordered = tables.OrderBy(t => t.Tag, StringComparer.Ordinal).ToArray();
        int n = ordered.Length;
        int searchRange = 1, log = 0;
        while (searchRange * 2 <= n) { searchRange *= 2; log++; }

        // The size is computed in long: header, then records, then each table rounded up to a
        // multiple of four. The zero-initialised array supplies the padding bytes.
        long length = 12L + n * 16;
        foreach (var table in ordered) length += (table.Data.Length + 3L) & ~3L;
        if (length > int.MaxValue) throw new NotSupportedException("The font is too large.");

        byte[] output = new byte[(int)length];
        BinaryPrimitives.WriteUInt32BigEndian(output, signature);
        BinaryPrimitives.WriteUInt16BigEndian(output.AsSpan(4), (ushort)n);
        BinaryPrimitives.WriteUInt16BigEndian(output.AsSpan(6), (ushort)(searchRange * 16));
        BinaryPrimitives.WriteUInt16BigEndian(output.AsSpan(8), (ushort)log);
        BinaryPrimitives.WriteUInt16BigEndian(output.AsSpan(10), (ushort)((n - searchRange) * 16));

        int dataPosition = 12 + n * 16;
        int head = -1;
        for (int i = 0; i < n; i++)
        {
            var (tag, data) = ordered[i];
            data.CopyTo(output, dataPosition);
            // The checksum-adjustment field at offset 8 of head is zeroed before any checksum is
            // taken, so neither head's own checksum nor the whole-file sum includes it.
            if (tag == "head" && data.Length >= 12)
            {
                head = dataPosition;
                output.AsSpan(dataPosition + 8, 4).Clear();
            }
            int record = 12 + i * 16;
            System.Text.Encoding.ASCII.GetBytes(tag.AsSpan(), output.AsSpan(record, 4));
            // Each table checksum covers the table's padded length.
            BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(record + 4), Checksum(output.AsSpan(dataPosition, (data.Length + 3) & ~3)));
            BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(record + 8), (uint)dataPosition);
            BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(record + 12), (uint)data.Length);
            dataPosition += (data.Length + 3) & ~3;
        }

        // Once all tables are placed, the adjustment is set to the sfnt checksum constant minus
        // the whole-file checksum. This step is skipped when there is no head table of at least 12
        // bytes.
        if (head >= 0)
            BinaryPrimitives.WriteUInt32BigEndian(output.AsSpan(head + 8), 0xB1B0AFBAu - Checksum(output));
        return output;
    }

    /// <summary>
    /// Adds big-endian 32-bit words, zero-padding a trailing partial word on the right. For
    /// example, bytes 01 02 03 04 05 give 0x01020304 + 0x05000000 = 0x06020304.
    /// </summary>
    internal static uint Checksum(ReadOnlySpan<byte> data)
    {
        uint sum = 0;
        int aligned = data.Length & ~3;
        for (int i = 0; i < aligned; i += 4) sum += BinaryPrimitives.ReadUInt32BigEndian(data.Slice(i, 4));
        if (aligned < data.Length)
        {
            Span<byte> tail = stackalloc byte[4];
            tail.Clear();
            data[aligned..].CopyTo(tail);
            sum += BinaryPrimitives.ReadUInt32BigEndian(tail);
        }
        return sum;
    }

    internal static void Need(ReadOnlySpan<byte> data, int offset, int length)
    {
        // Compares length with the space left after offset instead of adding the two, so the check
        // itself cannot overflow.
        if (offset < 0 || length < 0 || offset > data.Length || length > data.Length - offset)
            throw Invalid("The font table is truncated.");
    }

    internal static ushort U16(ReadOnlySpan<byte> data, int offset)
    {
        Need(data, offset, 2);
        return BinaryPrimitives.ReadUInt16BigEndian(data.Slice(offset, 2));
    }

    internal static short I16(ReadOnlySpan<byte> data, int offset) => unchecked((short)U16(data, offset));

    internal static uint U32(ReadOnlySpan<byte> data, int offset)
    {
        Need(data, offset, 4);
        return BinaryPrimitives.ReadUInt32BigEndian(data.Slice(offset, 4));
    }

    internal static FormatException Invalid(string message) => new(message);

    /// <summary>
    /// Absolute byte offset and length of a table within the span given to ReadDirectory.
    /// </summary>
    internal readonly record struct Table(int Offset, int Length);
}
