/*
 * Decodes four PDF stream filters (zlib/deflate, ASCIIHex, ASCII85 and RunLength) from a whole
 * byte array into a new array. Each decoder writes through the private BoundedOutput, which
 * rejects any write that would take the total output past the caller's limit. Malformed digits,
 * missing end markers and checksum or length mismatches all raise InvalidDataException.
 */
using System.Buffers.Binary;
using System.IO.Compression;

namespace BribeRio.Pdf.Engine.Reading.Filters;

/// <summary>Bounded nonrecursive ISO 32000-2 data filters.</summary>
[System.Reflection.Obfuscation(Exclude=false,Feature="BribeRio.ReleaseAlias",ApplyToMembers=false)]
internal static class PdfLosslessFilters
{
    internal static byte[] Flate(byte[] encoded, int limit)
    {
        // Needs two header bytes, a four-byte checksum trailer and some data, method 8, a window
        // field of at most 7, and a 16-bit header that is a multiple of 31: 0x78 0x9C is 30876 =
        // 31 × 996.
        if (encoded.Length < 8 || (encoded[0] & 0x0f) != 8 || encoded[0] >> 4 > 7 || ((encoded[0] << 8) + encoded[1]) % 31 != 0)
            throw new InvalidDataException("Invalid or truncated PDF zlib stream.");
        if ((encoded[1] & 0x20) != 0) throw new NotSupportedException("Preset zlib dictionaries are not supported in PDF streams.");
        // The raw deflate body between the header and the trailer is validated first and yields
        // the expected output length, which is compared with the real result below.
        int expected = PdfDeflateValidator.Validate(encoded.AsSpan(2, encoded.Length - 6), limit);
        using var source = new MemoryStream(encoded, false);
        using var inflater = new ZLibStream(source, CompressionMode.Decompress);
        using var output = new BoundedOutput(limit);
        byte[] buffer = new byte[8192];
        // a and b accumulate the Adler-32 checksum over every decompressed byte, modulo 65521, for
        // comparison with the big-endian trailer that holds b in its high half.
        uint a = 1, b = 0;
        for (int read; (read = inflater.Read(buffer)) != 0;)
        {
            output.Write(buffer.AsSpan(0, read));
            for (int index = 0; index < read; index++) { a = (a + buffer[index]) % 65521; b = (b + a) % 65521; }
        }
        if (BinaryPrimitives.ReadUInt32BigEndian(encoded.AsSpan(encoded.Length - 4)) != ((b << 16) | a))
            throw new InvalidDataException("Invalid or truncated PDF zlib checksum.");
        byte[] result = output.ToArray();
        if (result.Length != expected) throw new InvalidDataException("PDF DEFLATE output length does not match its complete blocks.");
        return result;
    }

    internal static byte[] AsciiHex(byte[] encoded, int limit)
    {
        using var output = new BoundedOutput(limit);
        // high holds a pending first nibble, or -1 when none is pending.
        int high = -1;
        foreach (byte value in encoded)
        {
            // An odd trailing digit at the end marker is padded with a zero low nibble, so "A>"
            // yields 0xA0.
            if (value == '>') { if (high >= 0) output.WriteByte((byte)(high << 4)); return output.ToArray(); }
            if (Whitespace(value)) continue;
            int digit = value switch
            {
                >= (byte)'0' and <= (byte)'9' => value - '0',
                >= (byte)'A' and <= (byte)'F' => value - 'A' + 10,
                >= (byte)'a' and <= (byte)'f' => value - 'a' + 10,
                _ => throw new InvalidDataException("Invalid PDF ASCIIHex digit.")
            };
            if (high < 0) high = digit; else { output.WriteByte((byte)((high << 4) | digit)); high = -1; }
        }
        throw new InvalidDataException("PDF ASCIIHex stream has no end marker.");
    }

    internal static byte[] Ascii85(byte[] encoded, int limit)
    {
        using var output = new BoundedOutput(limit);
        // group accumulates base-85 digits of the current tuple and count says how many it holds.
        ulong group = 0;
        int count = 0;
        Span<byte> quartet = stackalloc byte[4];
        for (int index = 0; index < encoded.Length; index++)
        {
            byte value = encoded[index];
            if (Whitespace(value)) continue;
            if (value == '~')
            {
                if (++index >= encoded.Length || encoded[index] != '>') throw new InvalidDataException("Invalid PDF ASCII85 end marker.");
                // A single leftover digit cannot encode even one byte.
                if (count == 1) throw new InvalidDataException("Incomplete PDF ASCII85 tuple.");
                if (count > 1)
                {
                    int significant = count - 1;
                    // A final tuple of n digits is padded with digit 84 to five and keeps only n−1
                    // bytes: two digits yield one byte.
                    for (; count < 5; count++) group = group * 85 + 84;
                    if (group > uint.MaxValue) throw new InvalidDataException("PDF ASCII85 tuple overflows four bytes.");
                    BinaryPrimitives.WriteUInt32BigEndian(quartet, (uint)group);
                    output.Write(quartet[..significant]);
                }
                return output.ToArray();
            }
            if (value == 'z')
            {
                // The zero abbreviation stands for four zero bytes and is allowed only between
                // tuples.
                if (count != 0) throw new InvalidDataException("PDF ASCII85 zero abbreviation occurs inside a tuple.");
                output.WriteRepeat(0, 4);
                continue;
            }
            if (value is < (byte)'!' or > (byte)'u') throw new InvalidDataException("Invalid PDF ASCII85 digit.");
            group = group * 85 + (uint)(value - '!');
            if (++count == 5)
            {
                // Five base-85 digits reach 85^5 − 1 = 4437053124, above uint.MaxValue, so the
                // group must be checked before the cast.
                if (group > uint.MaxValue) throw new InvalidDataException("PDF ASCII85 tuple overflows four bytes.");
                BinaryPrimitives.WriteUInt32BigEndian(quartet, (uint)group);
                output.Write(quartet);
                group = 0;
                count = 0;
            }
        }
        throw new InvalidDataException("PDF ASCII85 stream has no end marker.");
    }

    internal static byte[] RunLength(byte[] encoded, int limit)
    {
        using var output = new BoundedOutput(limit);
        for (int index = 0; index < encoded.Length;)
        {
            // A length byte of 0–127 copies the next length+1 bytes; 129–255 repeats the next byte
            // 257−length times (255 gives 2, 129 gives 128); 128 ends the data.
            byte length = encoded[index++];
            if (length == 128) return output.ToArray();
            if (length < 128)
            {
                int count = length + 1;
                if (encoded.Length - index < count) throw new InvalidDataException("Truncated PDF RunLength literal packet.");
                output.Write(encoded.AsSpan(index, count));
                index += count;
            }
            else
            {
                if (index == encoded.Length) throw new InvalidDataException("Truncated PDF RunLength repeat packet.");
                output.WriteRepeat(encoded[index++], 257 - length);
            }
        }
        throw new InvalidDataException("PDF RunLength stream has no end marker.");
    }

    private static bool Whitespace(byte value) => value is 0 or 9 or 10 or 12 or 13 or 32;

    /// <summary>
    /// Accumulates decoded bytes and enforces the byte limit before every write.
    /// </summary>
    private sealed class BoundedOutput(int limit) : IDisposable
    {
        private readonly MemoryStream _stream = new();
        internal void Reserve(int additional)
        {
            // Comparing with the remaining room also rejects negative counts and avoids
            // overflowing length plus count.
            if (additional < 0 || additional > limit - _stream.Length) throw new InvalidDataException("Decoded PDF stream exceeds the configured byte limit.");
            int requested = (int)_stream.Length + additional;
            // Capacity doubles from at least 256 but is capped at the limit: with limit 1000,
            // capacity 512 and 600 bytes needed, it becomes 1000 rather than 1024.
            if (requested > _stream.Capacity) _stream.Capacity = (int)Math.Min(limit, Math.Max(requested, Math.Max(256L, (long)_stream.Capacity * 2)));
        }
        internal void Write(ReadOnlySpan<byte> bytes) { Reserve(bytes.Length); _stream.Write(bytes); }
        internal void WriteByte(byte value) { Reserve(1); _stream.WriteByte(value); }
        internal void WriteRepeat(byte value, int count) { Reserve(count); for (int index = 0; index < count; index++) _stream.WriteByte(value); }
        internal byte[] ToArray() => _stream.ToArray();
        public void Dispose() => _stream.Dispose();
    }
}
