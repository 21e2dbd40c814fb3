/*
 * Turns a PdfValue tree back into PDF bytes in one MemoryStream, recursing through arrays,
 * dictionaries and streams with a depth count capped at 256. Numbers and names are formatted by
 * PdfSyntax, strings choose between literal and hexadecimal form, and all text is written as
 * ASCII.
 */
using System.Text;
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine.Reading;

/// <summary>Serializes object model values to PDF syntax.</summary>
internal static class PdfValueWriter
{
    /// <summary>
    /// Writes a value; a stream's /Length is computed from its data, whatever its dictionary
    /// says.
    /// </summary>
    internal static byte[] Serialize(PdfValue value)
    {
        using MemoryStream output = new();
        Write(output, value, 0);
        return output.ToArray();
    }

    private static void Write(MemoryStream output, PdfValue value, int depth)
    {
        // Each nested array or dictionary adds one level, since their entries are written at depth
        // plus one.
        if (depth > 256) throw new InvalidOperationException("PDF value nesting is too deep to write.");
        switch (value)
        {
            case PdfNull:
                Text(output, "null");
                break;
            case PdfBoolean boolean:
                Text(output, boolean.Value ? "true" : "false");
                break;
            case PdfNumber number:
                Text(output, PdfSyntax.Number(number.Value));
                break;
            case PdfName name:
                Text(output, PdfSyntax.Name(name.Value));
                break;
            case PdfString text:
                WriteString(output, text.Bytes);
                break;
            case PdfReference reference:
                Text(output, $"{reference.ObjectNumber} {reference.Generation} R");
                break;
            case PdfArray array:
                output.WriteByte((byte)'[');
                for (int i = 0; i < array.Items.Count; i++)
                {
                    // Single spaces separate the items and none surround them, so a two-item array
                    // comes out as [a b].
                    if (i > 0) output.WriteByte((byte)' ');
                    Write(output, array.Items[i], depth + 1);
                }
                output.WriteByte((byte)']');
                break;
            case PdfDictionary dictionary:
                WriteDictionary(output, dictionary.Entries, depth);
                break;
            case PdfStream stream:
                // Copying the entries keeps the stream's own dictionary unchanged, while the
                // written /Length always equals Data.Length and replaces any stale or indirect
                // value.
                Dictionary<string, PdfValue> entries = new(stream.Dictionary.Entries, StringComparer.Ordinal)
                {
                    ["Length"] = new PdfNumber(stream.Data.Length),
                };
                WriteDictionary(output, entries, depth);
                // The line breaks around the data are not counted in /Length.
                Text(output, "\nstream\n");
                output.Write(stream.Data);
                Text(output, "\nendstream");
                break;
            default:
                throw new InvalidOperationException("Unknown PDF value type.");
        }
    }

    private static void WriteDictionary(MemoryStream output, Dictionary<string, PdfValue> entries, int depth)
    {
        Text(output, "<<");
        foreach ((string key, PdfValue item) in entries)
        {
            // Each key is followed by one space, and nothing separates an entry from the next key.
            Text(output, PdfSyntax.Name(key) + " ");
            Write(output, item, depth + 1);
        }
        Text(output, ">>");
    }

    /// <summary>Printable ASCII is written as a literal string, anything else in hexadecimal.</summary>
    private static void WriteString(MemoryStream output, byte[] bytes)
    {
        // An empty string passes this test and is written as ().
        if (bytes.All(b => b is >= 0x20 and <= 0x7E))
        {
            output.WriteByte((byte)'(');
            foreach (byte b in bytes)
            {
                // Only parentheses and backslashes get an escape, and the reader's escape rule
                // turns each of them back into the same byte.
                if (b is (byte)'(' or (byte)')' or (byte)'\\') output.WriteByte((byte)'\\');
                output.WriteByte(b);
            }
            output.WriteByte((byte)')');
        }
        else
        {
            // Convert.ToHexString writes two uppercase digits per byte, which ReadHex accepts.
            Text(output, "<" + Convert.ToHexString(bytes) + ">");
        }
    }

    private static void Text(MemoryStream output, string text) => output.Write(Encoding.ASCII.GetBytes(text));
}
