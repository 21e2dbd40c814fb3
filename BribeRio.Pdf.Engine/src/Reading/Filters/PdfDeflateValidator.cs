/*
 * Checks that a raw DEFLATE body decodes and counts its inflated bytes without producing them.
 * Validate reads each block header and hands the block to Stored, to Codes with the shared fixed
 * tables, or to Dynamic, which builds its own tables and then calls Codes. All steps share one
 * position and bit buffer through Bits and one running total through Produce, so the limit and the
 * back-reference check span every block.
 */
namespace BribeRio.Pdf.Engine.Reading.Filters;

/// <summary>
/// Walks a raw DEFLATE body (RFC 1951) without producing output: checks every block, code and
/// back reference, and returns the number of bytes it inflates to. The data must end with its
/// final block; more than the bits of the last byte after it, or output beyond the limit,
/// throws InvalidDataException.
/// </summary>
internal ref struct PdfDeflateValidator
{
    /// <summary>
    /// Codes indexes the length tables by symbol minus 257 and the distance tables by distance
    /// code. Each result is the base plus a value read from as many extra bits as the matching
    /// Extra entry gives.
    /// </summary>
    private static readonly short[] LengthBase = [3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258];
    private static readonly short[] LengthExtra = [0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0];
    private static readonly int[] DistanceBase = [1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577];
    private static readonly short[] DistanceExtra = [0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13];
    /// <summary>The order in which code length code lengths are stored.</summary>
    private static readonly byte[] Order = [16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15];

    private readonly ReadOnlySpan<byte> input;
    private readonly int limit;
    /// <summary>
    /// position is the next unread byte, and bitBuffer holds the bitCount bits already taken from
    /// earlier bytes but not yet returned, lowest first.
    /// </summary>
    private int position;
    private int bitBuffer;
    private int bitCount;
    /// <summary>
    /// Kept as a long so the running total cannot wrap before Produce compares it with limit.
    /// </summary>
    private long output;

    private PdfDeflateValidator(ReadOnlySpan<byte> input, int limit)
    {
        this.input = input;
        this.limit = limit;
    }

    internal static int Validate(ReadOnlySpan<byte> deflate, int limit)
    {
        PdfDeflateValidator state = new(deflate, limit);
        bool last;
        do
        {
            last = state.Bits(1) == 1;
            switch (state.Bits(2))
            {
                case 0: state.Stored(); break;
                case 1: state.Codes(Fixed.Value.Lengths, Fixed.Value.Distances); break;
                case 2: state.Dynamic(); break;
                default: throw Invalid("Invalid DEFLATE block type.");
            }
        }
        while (!last);
        // Leftover bits of the last byte sit in bitBuffer and are accepted, but any unread whole
        // byte is refused.
        if (state.position != deflate.Length) throw Invalid("Data follows the final DEFLATE block.");
        return (int)state.output;
    }

    /// <summary>
    /// Returns the next count bits, least significant first, and loads whole bytes only as needed.
    /// With the byte 0xB5 loaded, Bits(3) returns 5 and keeps the five upper bits for the next
    /// call.
    /// </summary>
    private int Bits(int count)
    {
        int value = bitBuffer;
        while (bitCount < count)
        {
            if (position >= input.Length) throw Invalid("Truncated DEFLATE data.");
            value |= input[position++] << bitCount;
            bitCount += 8;
        }
        bitBuffer = value >> count;
        bitCount -= count;
        return value & ((1 << count) - 1);
    }

    private void Produce(long count)
    {
        output += count;
        if (output > limit) throw Invalid("Decoded PDF stream exceeds the configured byte limit.");
    }

    private void Stored()
    {
        // A stored block starts at the next byte boundary.
        bitBuffer = 0;
        // Bits only ever loads whole bytes, so dropping the buffered bits leaves position exactly
        // at the next byte boundary.
        bitCount = 0;
        if (position + 4 > input.Length) throw Invalid("Truncated DEFLATE stored block.");
        int length = input[position] | input[position + 1] << 8;
        int complement = input[position + 2] | input[position + 3] << 8;
        // The length and its one's complement are both 16-bit little-endian and must agree before
        // any data is skipped.
        if (length != (~complement & 0xFFFF)) throw Invalid("DEFLATE stored block length does not match its complement.");
        position += 4;
        if (position + length > input.Length) throw Invalid("Truncated DEFLATE stored block.");
        position += length;
        Produce(length);
    }

    private void Codes(Huffman lengths, Huffman distances)
    {
        while (true)
        {
            int symbol = Decode(lengths);
            if (symbol < 256) { Produce(1); continue; }
            if (symbol == 256) return;
            symbol -= 257;
            if (symbol >= 29) throw Invalid("Invalid DEFLATE length code.");
            int length = LengthBase[symbol] + Bits(LengthExtra[symbol]);
            int code = Decode(distances);
            if (code >= 30) throw Invalid("Invalid DEFLATE distance code.");
            int distance = DistanceBase[code] + Bits(DistanceExtra[code]);
            // A back reference may only reach bytes already counted, including bytes produced by
            // earlier blocks.
            if (distance > output) throw Invalid("DEFLATE distance reaches before the start of the data.");
            Produce(length);
        }
    }

    private void Dynamic()
    {
        // The header gives 257 to 288 literal/length code lengths, 1 to 32 distance code lengths
        // and 4 to 19 code length code lengths. The first two counts are then range-checked.
        int literalCount = Bits(5) + 257, distanceCount = Bits(5) + 1, codeCount = Bits(4) + 4;
        if (literalCount > 286 || distanceCount > 30) throw Invalid("Invalid DEFLATE code counts.");
        Span<short> lengths = stackalloc short[320];
        for (int i = 0; i < codeCount; i++) lengths[Order[i]] = (short)Bits(3);
        // Huffman copies the counts and symbols it needs, so the loop below may safely overwrite
        // the first 19 entries of lengths.
        Huffman codeLengths = new(lengths[..19], false);
        int index = 0;
        while (index < literalCount + distanceCount)
        {
            int symbol = Decode(codeLengths);
            if (symbol < 16) { lengths[index++] = (short)symbol; continue; }
            // Symbol 16 repeats the previous length 3 to 6 times, 17 writes 3 to 10 zeros and 18
            // writes 11 to 138 zeros. A run may cross from literal lengths into distance lengths
            // because both share one table.
            short repeated = 0;
            int count;
            if (symbol == 16)
            {
                if (index == 0) throw Invalid("DEFLATE repeats a code length before the first.");
                repeated = lengths[index - 1];
                count = 3 + Bits(2);
            }
            else count = symbol == 17 ? 3 + Bits(3) : 11 + Bits(7);
            if (index + count > literalCount + distanceCount) throw Invalid("DEFLATE code lengths overrun their table.");
            while (count-- > 0) lengths[index++] = repeated;
        }
        // Without a code for the end-of-block symbol, Codes could never return.
        if (lengths[256] == 0) throw Invalid("DEFLATE block has no end code.");
        Codes(new Huffman(lengths[..literalCount], false), new Huffman(lengths.Slice(literalCount, distanceCount), false));
    }

    /// <summary>
    /// Reads one bit at a time, most significant code bit first, and after each length code minus
    /// first is the code's rank among codes of that length. With lengths A=1, B=2, C=2, a first bit
    /// of 0 gives A at once, while bits 1 then 0 give code 2, first 2 and rank 0, which is B.
    /// </summary>
    private int Decode(Huffman huffman)
    {
        // Canonical codes: the first code of each length follows the last code of the length before.
        int code = 0, first = 0, index = 0;
        for (int length = 1; length <= 15; length++)
        {
            code |= Bits(1);
            int count = huffman.Counts[length];
            if (code - count < first) return huffman.Symbols[index + code - first];
            index += count;
            first = (first + count) << 1;
            code <<= 1;
        }
        throw Invalid("Invalid DEFLATE Huffman code.");
    }

    private static InvalidDataException Invalid(string message) => new(message);

    /// <summary>
    /// Built once on first use and shared by every Validate call. Symbols 286 and 287 complete the
    /// literal code but are refused by Codes.
    /// </summary>
    private static readonly Lazy<(Huffman Lengths, Huffman Distances)> Fixed = new(() =>
    {
        short[] lengths = new short[288];
        for (int i = 0; i < 288; i++) lengths[i] = (short)(i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8);
        short[] distances = new short[30];
        Array.Fill(distances, (short)5);
        // 30 of the 32 five-bit distance codes are used, so this one code is incomplete by design.
        return (new Huffman(lengths, false), new Huffman(distances, true));
    });

    /// <summary>Counts of codes per length and the symbols ordered by code.</summary>
    private sealed class Huffman
    {
        internal readonly short[] Counts = new short[16];
        internal readonly short[] Symbols;

        /// <summary>
        /// An oversubscribed set is refused. An incomplete one is refused too, unless allowed or
        /// made of at most one one-bit code, as RFC 1951 permits for a block with one distance.
        /// </summary>
        internal Huffman(ReadOnlySpan<short> lengths, bool incompleteAllowed)
        {
            Symbols = new short[lengths.Length];
            foreach (short length in lengths) Counts[length]++;
            int left = 1;
            for (int length = 1; length <= 15; length++)
            {
                // left counts the codes still free at this length. Each step doubles it, so a
                // negative value means more codes than bit patterns.
                left = (left << 1) - Counts[length];
                if (left < 0) throw Invalid("Oversubscribed DEFLATE Huffman code.");
            }
            // An all-zero table or a single one-bit code also passes here, and decoding from an
            // empty table then fails in Decode.
            if (left > 0 && !incompleteAllowed && lengths.Length != Counts[0] + Counts[1])
                throw Invalid("Incomplete DEFLATE Huffman code.");
            Span<short> offsets = stackalloc short[16];
            // offsets[n] is where the first symbol of length n goes, so symbols are stored by
            // length and, within one length, in ascending order.
            for (int length = 1; length < 15; length++) offsets[length + 1] = (short)(offsets[length] + Counts[length]);
            for (short symbol = 0; symbol < lengths.Length; symbol++)
                if (lengths[symbol] != 0) Symbols[offsets[lengths[symbol]]++] = symbol;
        }
    }
}
