using System.Globalization;
using System.IO.Compression;
using System.Text;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>Argument checks and the lexical forms of written PDF: numbers, names, strings, zlib data.</summary>
internal static class PdfSyntax
{
    internal static void Finite(double value, string name)
    {
        if (!double.IsFinite(value)) throw new ArgumentOutOfRangeException(name, "The value must be finite.");
    }

    internal static void Positive(double value, string name)
    {
        if (!double.IsFinite(value) || value <= 0) throw new ArgumentOutOfRangeException(name, "The value must be finite and positive.");
    }

    /// <summary>
    /// Invariant, without exponent, at most six decimals: 1e-7 is written "0", 1e20 in full.
    /// A value that rounds to zero is written without its sign.
    /// </summary>
    internal static string Number(double value)
    {
        Finite(value, nameof(value));
        string text = value.ToString("0.######", CultureInfo.InvariantCulture);
        return text == "-0" ? "0" : text;
    }

    /// <summary>zlib (RFC 1950) data, as /FlateDecode expects it.</summary>
    internal static byte[] Compress(byte[] data)
    {
        using MemoryStream output = new();
        using (ZLibStream zlib = new(output, CompressionLevel.Optimal, true)) zlib.Write(data);
        return output.ToArray();
    }

    internal static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

    /// <summary>A text string in UTF-16BE with byte order mark, written in hexadecimal.</summary>
    internal static string UnicodeString(string text) =>
        "<FEFF" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(text)) + ">";

    /// <summary>
    /// A name with its slash. Each char is one byte; delimiters, '#', and bytes outside '!'..'~'
    /// are written as #xx. A char above U+00FF is written as its UTF-8 bytes.
    /// </summary>
    internal static string Name(string name)
    {
        StringBuilder result = new("/");
        foreach (char c in name)
        {
            if (c > 0xFF)
            {
                foreach (byte b in Encoding.UTF8.GetBytes(c.ToString())) result.Append('#').Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            else if (c is < '!' or > '~' or '#' or '/' or '%' or '(' or ')' or '<' or '>' or '[' or ']' or '{' or '}')
            {
                result.Append('#').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
            }
            else
            {
                result.Append(c);
            }
        }
        return result.ToString();
    }
}
