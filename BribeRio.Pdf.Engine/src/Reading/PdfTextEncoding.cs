using System.Text;

namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// PDF text strings: PDFDocEncoding, UTF-16BE with byte order mark, or UTF-8 with byte order
/// mark (PDF 2.0).
/// </summary>
internal static class PdfTextEncoding
{
    /// <summary>
    /// PDFDocEncoding differs from Latin-1 only at 0x18..0x1F and 0x80..0xA0; these are the
    /// chars of those bytes. 0x9F has no char and reads as U+FFFD.
    /// </summary>
    private const string Low = "\u02D8\u02C7\u02C6\u02D9\u02DD\u02DB\u02DA\u02DC";
    private const string High =
        "\u2022\u2020\u2021\u2026\u2014\u2013\u0192\u2044\u2039\u203A\u2212\u2030\u201E\u201C\u201D\u2018" +
        "\u2019\u201A\u2122\uFB01\uFB02\u0141\u0152\u0160\u0178\u017D\u0131\u0142\u0153\u0161\u017E\uFFFD\u20AC";

    /// <summary>PDFDocEncoding when every char has a byte there, UTF-16BE otherwise.</summary>
    internal static PdfString Encode(string text)
    {
        byte[] bytes = new byte[text.Length];
        for (int i = 0; i < text.Length; i++)
        {
            int code = Byte(text[i]);
            if (code < 0)
                return new PdfString([0xFE, 0xFF, .. Encoding.BigEndianUnicode.GetBytes(text)]);
            bytes[i] = (byte)code;
        }
        return new PdfString(bytes);
    }

    internal static string Decode(PdfString text)
    {
        byte[] bytes = text.Bytes;
        if (bytes is [0xFE, 0xFF, ..])
            return Encoding.BigEndianUnicode.GetString(bytes, 2, (bytes.Length - 2) & ~1);
        if (bytes is [0xEF, 0xBB, 0xBF, ..])
            return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
        StringBuilder result = new(bytes.Length);
        foreach (byte b in bytes)
        {
            result.Append(b switch
            {
                >= 0x18 and <= 0x1F => Low[b - 0x18],
                >= 0x80 and <= 0xA0 => High[b - 0x80],
                _ => (char)b,
            });
        }
        return result.ToString();
    }

    /// <summary>The PDFDocEncoding byte of a char, or -1. Control chars other than tab, LF and CR have none.</summary>
    private static int Byte(char c)
    {
        if (c is '\t' or '\n' or '\r' or (>= ' ' and <= '~') or (> '\u00A0' and <= '\u00FF' and not '\u00AD')) return c;
        int index = Low.IndexOf(c);
        if (index >= 0) return 0x18 + index;
        index = High.IndexOf(c);
        return index >= 0 && c != '\uFFFD' ? 0x80 + index : -1;
    }
}
