/*
 * Parses PDF syntax from a byte range into PdfValue objects. Every method moves the one shared
 * Position, and end bounds all reading, so a reader can be confined to part of the data. ReadValue
 * dispatches on the first byte to names, strings, arrays and dictionaries, recursing with a depth
 * count; otherwise it reads a regular token as null, a boolean, a number or an indirect reference.
 * Failures throw FormatException: ReadInteger and unknown tokens leave Position at the token
 * start, while TryKeyword and the reference lookahead put it back where they began.
 */
using System.Globalization;
using System.Text;

namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// Reads PDF tokens and values from data[Position..end]. Bad syntax throws FormatException.
/// ReadValue stops after the value, so a following stream keyword is left for the caller.
/// </summary>
internal sealed class PdfTokenReader(byte[] data, int position, int end)
{
    /// <summary>Arrays and dictionaries may nest this deep.</summary>
    private const int MaximumDepth = 128;

    public PdfTokenReader(byte[] data, int position) : this(data, position, data.Length)
    {
    }

    internal int Position { get; set; } = position;

    /// <summary>
    /// These are the PDF white-space bytes: NUL, tab, line feed, form feed, carriage return and
    /// space.
    /// </summary>
    private static bool IsWhiteSpace(byte b) => b is 0 or 9 or 10 or 12 or 13 or 32;

    private static bool IsDelimiter(byte b) =>
        b is (byte)'(' or (byte)')' or (byte)'<' or (byte)'>' or (byte)'[' or (byte)']' or
            (byte)'{' or (byte)'}' or (byte)'/' or (byte)'%';

    /// <summary>
    /// Regular bytes make up keywords, numbers and names, and any delimiter or white space ends a
    /// token.
    /// </summary>
    private static bool IsRegular(byte b) => !IsWhiteSpace(b) && !IsDelimiter(b);

    /// <summary>
    /// A comment runs to the end of its line, and the line break is then skipped as white space on
    /// the next pass.
    /// </summary>
    internal void SkipWhiteSpaceAndComments()
    {
        while (Position < end)
        {
            byte b = data[Position];
            if (IsWhiteSpace(b)) Position++;
            else if (b == '%')
            {
                while (Position < end && data[Position] is not ((byte)'\r' or (byte)'\n')) Position++;
            }
            else break;
        }
    }

    /// <summary>An optionally signed integer; a real or anything else throws.</summary>
    internal long ReadInteger()
    {
        SkipWhiteSpaceAndComments();
        int start = Position;
        string token = RegularToken();
        if (!long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long value))
        {
            // Position goes back to the token start, after the skipped white space, so the caller
            // sees where the bad token began.
            Position = start;
            throw Error("Expected an integer.");
        }
        return value;
    }

    /// <summary>Reads the keyword when it comes next, leaving the position right after it; otherwise nothing moves.</summary>
    internal bool TryKeyword(string keyword)
    {
        int start = Position;
        SkipWhiteSpaceAndComments();
        // The byte after the keyword must not be regular, so TryKeyword("R") does not match a
        // token such as Rx.
        if (Position + keyword.Length <= end &&
            Encoding.ASCII.GetString(data, Position, keyword.Length) == keyword &&
            (Position + keyword.Length == end || !IsRegular(data[Position + keyword.Length])))
        {
            Position += keyword.Length;
            return true;
        }
        Position = start;
        return false;
    }

    internal string ReadKeyword()
    {
        SkipWhiteSpaceAndComments();
        string token = RegularToken();
        // An empty token means the next byte is a delimiter or the data has ended.
        if (token.Length == 0) throw Error("Expected a keyword.");
        return token;
    }

    internal PdfValue ReadValue() => ReadValue(0);

    private PdfValue ReadValue(int depth)
    {
        // Limits recursion on nested arrays and dictionaries, and the public overload starts at
        // zero.
        if (depth > MaximumDepth) throw Error("PDF objects are nested too deeply.");
        SkipWhiteSpaceAndComments();
        if (Position >= end) throw Error("Unexpected end of PDF data.");
        byte b = data[Position];
        switch (b)
        {
            case (byte)'/':
                Position++;
                return new PdfName(ReadName());
            case (byte)'(':
                Position++;
                return new PdfString(ReadLiteral());
            case (byte)'[':
            {
                Position++;
                List<PdfValue> items = [];
                while (true)
                {
                    SkipWhiteSpaceAndComments();
                    if (Position >= end) throw Error("Unterminated PDF array.");
                    if (data[Position] == ']') { Position++; return new PdfArray(items); }
                    items.Add(ReadValue(depth + 1));
                }
            }
            case (byte)'<':
                // A double < opens a dictionary, and a single one falls through to a hexadecimal
                // string.
                if (Position + 1 < end && data[Position + 1] == '<')
                {
                    Position += 2;
                    Dictionary<string, PdfValue> entries = new(StringComparer.Ordinal);
                    while (true)
                    {
                        SkipWhiteSpaceAndComments();
                        if (Position + 1 < end && data[Position] == '>' && data[Position + 1] == '>')
                        {
                            Position += 2;
                            return new PdfDictionary(entries);
                        }
                        // Only names can be keys, and a missing >> at the end of the data also
                        // lands here.
                        if (Position >= end || data[Position] != '/') throw Error("Expected a name as dictionary key.");
                        Position++;
                        string key = ReadName();
                        // A repeated key keeps its last value.
                        entries[key] = ReadValue(depth + 1);
                    }
                }
                Position++;
                return new PdfString(ReadHex());
        }
        int start = Position;
        string token = RegularToken();
        switch (token)
        {
            case "null": return PdfNull.Instance;
            case "true": return new PdfBoolean(true);
            case "false": return new PdfBoolean(false);
            // An empty token here means a delimiter that cannot start a value, such as ), ], >, {
            // or }.
            case "":
                throw Error("Unexpected PDF delimiter.");
        }
        // A number too long for a double parses as infinity, which no writer can put out again.
        if (!double.TryParse(token, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out double number) || !double.IsFinite(number))
        {
            Position = start;
            throw Error($"Unexpected PDF token '{token}'.");
        }
        // "n g R" is a reference when both are unsigned integers and R follows; otherwise the
        // lookahead is undone.
        if (IsUnsignedInteger(token))
        {
            // For 12 0 R this yields reference 12 0. For 12 0 obj, 12 [ or 12 -1 R, the number 12
            // is returned and the reader stands right after it.
            int afterNumber = Position;
            SkipWhiteSpaceAndComments();
            string generation = RegularToken();
            if (IsUnsignedInteger(generation) && TryKeyword("R") &&
                int.TryParse(token, CultureInfo.InvariantCulture, out int objectNumber) &&
                int.TryParse(generation, CultureInfo.InvariantCulture, out int generationNumber))
                return new PdfReference(objectNumber, generationNumber);
            // TryKeyword has already undone its own move, and this line also undoes reading the
            // generation token.
            Position = afterNumber;
        }
        return new PdfNumber(number);
    }

    /// <summary>
    /// Signs and decimal points disqualify a token, so +1 0 R is read as the number 1, with the
    /// rest left for later calls.
    /// </summary>
    private static bool IsUnsignedInteger(string token) => token.Length > 0 && token.All(char.IsAsciiDigit);

    private string RegularToken()
    {
        int start = Position;
        while (Position < end && IsRegular(data[Position])) Position++;
        // Latin-1 maps each byte to one char, so the token length equals its byte count.
        return Encoding.Latin1.GetString(data, start, Position - start);
    }

    /// <summary>Undoes #xx escapes; each byte becomes one char.</summary>
    private string ReadName()
    {
        StringBuilder name = new();
        while (Position < end && IsRegular(data[Position]))
        {
            byte b = data[Position++];
            if (b == '#')
            {
                // Exactly two hex digits must follow #, so /A#20B reads as A B, while a lone # or
                // #G1 throws.
                if (Position + 2 > end || !byte.TryParse(Encoding.ASCII.GetString(data, Position, 2),
                        NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out b))
                    throw Error("Invalid escape in PDF name.");
                Position += 2;
            }
            name.Append((char)b);
        }
        return name.ToString();
    }

    /// <summary>
    /// Unescaped parentheses must balance, so (a(b)c) yields a(b)c. Escaped ones take the backslash
    /// branch and leave the nesting count unchanged.
    /// </summary>
    private byte[] ReadLiteral()
    {
        List<byte> bytes = [];
        int nesting = 0;
        while (true)
        {
            if (Position >= end) throw Error("Unterminated PDF string.");
            byte b = data[Position++];
            if (b == '(') nesting++;
            else if (b == ')' && nesting-- == 0) return [.. bytes];
            else if (b == '\r')
            {
                // Any end of line inside a string reads as a single line feed.
                if (Position < end && data[Position] == '\n') Position++;
                b = (byte)'\n';
            }
            else if (b == '\\')
            {
                if (Position >= end) throw Error("Unterminated PDF string.");
                b = data[Position++];
                // An escape not listed below keeps its character and drops the backslash, so \(
                // gives ( and \q gives q.
                switch (b)
                {
                    case (byte)'n': b = (byte)'\n'; break;
                    case (byte)'r': b = (byte)'\r'; break;
                    case (byte)'t': b = (byte)'\t'; break;
                    case (byte)'b': b = (byte)'\b'; break;
                    case (byte)'f': b = (byte)'\f'; break;
                    case (byte)'\r':
                        // A backslash before an end of line continues the string on the next line.
                        if (Position < end && data[Position] == '\n') Position++;
                        continue;
                    case (byte)'\n':
                        continue;
                    // At most three octal digits are taken, so \53 gives byte 43 and \0053 gives
                    // byte 5 followed by the character 3.
                    case >= (byte)'0' and <= (byte)'7':
                        int value = b - '0';
                        for (int digits = 1; digits < 3 && Position < end && data[Position] is >= (byte)'0' and <= (byte)'7'; digits++)
                            value = value * 8 + data[Position++] - '0';
                        // An octal code above 255 keeps its low byte.
                        b = (byte)value;
                        break;
                }
            }
            bytes.Add(b);
        }
    }

    private byte[] ReadHex()
    {
        List<byte> bytes = [];
        int high = -1;
        while (true)
        {
            if (Position >= end) throw Error("Unterminated PDF hexadecimal string.");
            byte b = data[Position++];
            if (b == '>') break;
            // White space between digits is ignored, so <4 1> equals <41>.
            if (IsWhiteSpace(b)) continue;
            int digit = b switch
            {
                >= (byte)'0' and <= (byte)'9' => b - '0',
                >= (byte)'A' and <= (byte)'F' => b - 'A' + 10,
                >= (byte)'a' and <= (byte)'f' => b - 'a' + 10,
                _ => throw Error("Invalid digit in PDF hexadecimal string."),
            };
            // Digits pair up as high then low nibble. With <901> the first pair gives 0x90, and
            // the lone 1 stays in high for the step after the loop.
            if (high < 0) high = digit;
            else { bytes.Add((byte)(high << 4 | digit)); high = -1; }
        }
        // An odd last digit counts as followed by 0.
        if (high >= 0) bytes.Add((byte)(high << 4));
        return [.. bytes];
    }

    private static FormatException Error(string message) => new(message);
}
