/*
 * Undoes the TIFF predictor (2) or the PNG predictors (10–15) on decoded stream bytes, reading
 * Predictor, Colors, BitsPerComponent and Columns through the integer callback with their
 * defaults. Predictor 1 returns the input unchanged. Row and pixel byte sizes are derived and
 * checked against the limit before any decoding. TIFF is undone per sample on a copy, while PNG
 * strips each row's filter-type byte and rebuilds bytes from already decoded neighbours.
 */
using System.Buffers.Binary;

namespace BribeRio.Pdf.Engine.Reading.Filters;

/// <summary>PNG and TIFF image predictors with complete byte and sample coverage.</summary>
[System.Reflection.Obfuscation(Exclude=false,Feature="BribeRio.ReleaseAlias",ApplyToMembers=false)]
internal static class PdfPredictors
{
    internal static byte[] Decode(byte[] bytes, Func<string, int, int> integer, int limit)
    {
        int predictor = integer("Predictor", 1);
        if (predictor == 1) return bytes;
        if (predictor != 2 && predictor is < 10 or > 15) throw new InvalidDataException("Invalid PDF predictor.");
        int colors = integer("Colors", 1), bits = integer("BitsPerComponent", 8), columns = integer("Columns", 1);
        if (colors <= 0 || columns <= 0 || bits is not (1 or 2 or 4 or 8 or 16)) throw new InvalidDataException("Invalid PDF predictor dimensions or component depth.");
        long samples = (long)colors * columns;
        // Ensures a row's bit count fits within limit×8 bits before computing the row's byte size.
        if (samples > (long)limit * 8 / bits) throw new InvalidDataException("PDF predictor row exceeds the configured byte limit.");
        // Row and pixel sizes round up to whole bytes: 3 colours, 5 columns and 4 bits give 60
        // bits, an 8-byte row and 2 bytes per pixel.
        int row = (int)((samples * bits + 7) / 8);
        int bytesPerPixel = (int)(((long)colors * bits + 7) / 8);
        if (row == 0 || row > limit) throw new InvalidDataException("Invalid PDF predictor row size.");
        if (predictor == 2)
        {
            if (bytes.Length % row != 0) throw new InvalidDataException("Truncated PDF TIFF predictor row.");
            byte[] result = bytes.ToArray(); int mask = (1 << bits) - 1;
            for (int rowStart = 0; rowStart < result.Length; rowStart += row)
                for (long column = colors; column < samples; column++)
                {
                    int value = ReadSample(result, rowStart, column * bits, bits) + ReadSample(result, rowStart, (column - colors) * bits, bits);
                    WriteSample(result, rowStart, column * bits, bits, value & mask);
                }
            return result;
        }
        // Each PNG row carries one leading filter-type byte, so 10 rows of 8 bytes arrive as 90
        // bytes, whichever of 10–15 was given.
        long encodedRow = row + 1;
        if (bytes.Length % encodedRow != 0) throw new InvalidDataException("Truncated PDF PNG predictor row.");
        byte[] output = new byte[checked((int)(bytes.Length / encodedRow * row))];
        for (int source = 0, destination = 0; source < bytes.Length;)
        {
            byte filter = bytes[source++];
            if (filter > 4) throw new InvalidDataException("Invalid PDF PNG row filter.");
            for (int index = 0; index < row; index++)
            {
                // Neighbours before the first pixel or above the first row count as zero; the
                // others come from output already decoded.
                int left = index < bytesPerPixel ? 0 : output[destination + index - bytesPerPixel];
                int up = destination < row ? 0 : output[destination + index - row];
                int upperLeft = destination < row || index < bytesPerPixel ? 0 : output[destination + index - row - bytesPerPixel];
                // Average uses integer division, and the byte cast below wraps the sum modulo 256.
                int prediction = filter switch { 0 => 0, 1 => left, 2 => up, 3 => (left + up) / 2, 4 => Paeth(left, up, upperLeft), _ => 0 };
                output[destination + index] = unchecked((byte)(bytes[source++] + prediction));
            }
            destination += row;
        }
        return output;
    }

    private static int ReadSample(byte[] bytes, int row, long bitOffset, int bits)
    {
        int index = row + (int)(bitOffset >> 3);
        // Sub-byte samples are packed from the high bits down: with 2 bits at bit offset 2, the
        // shift is 8−2−2 = 4.
        return bits == 16 ? (bytes[index] << 8) | bytes[index + 1] : (bytes[index] >> (8 - bits - (int)(bitOffset & 7))) & ((1 << bits) - 1);
    }

    private static void WriteSample(byte[] bytes, int row, long bitOffset, int bits, int value)
    {
        int index = row + (int)(bitOffset >> 3);
        if (bits == 16) { bytes[index] = (byte)(value >> 8); bytes[index + 1] = (byte)value; return; }
        int shift = 8 - bits - (int)(bitOffset & 7), mask = ((1 << bits) - 1) << shift;
        // Only the sample's own bits are cleared and replaced, and the byte's other samples are
        // kept.
        bytes[index] = (byte)((bytes[index] & ~mask) | (value << shift));
    }

    private static int Paeth(int left, int up, int upperLeft)
    {
        // Chooses the neighbour closest to left + up − upperLeft, preferring left and then up on
        // ties.
        int p = left + up - upperLeft, a = Math.Abs(p - left), b = Math.Abs(p - up), c = Math.Abs(p - upperLeft);
        return a <= b && a <= c ? left : b <= c ? up : upperLeft;
    }
}
