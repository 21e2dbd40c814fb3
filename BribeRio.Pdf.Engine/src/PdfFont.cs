/*
 * Parses an OpenType font held in memory, checks its table directory and core tables, and exposes
 * metrics, glyph advances and a character-to-glyph map for measuring and embedding text.
 * FromTrueType or FromFile picks a face and passes a byte array to the private constructor. The
 * constructor reads tables in a fixed order: maxp supplies the glyph count that loca, CFF, hmtx
 * and cmap validation depend on, and hhea sizes hmtx. MeasureText, GetGlyphId and GetAdvanceWidth
 * then read the cached advances and character map. GetNaturalText builds a reverse glyph-to-scalar
 * table on first use.
 */
using System.Numerics;
using System.Text;

namespace BribeRio.Pdf.Engine;

/// <summary>Immutable , memory-backed OpenType font.</summary>
public sealed class PdfFont
{
    /// <summary>
    /// One advance width per glyph, so its length equals the maxp glyph count; it defines
    /// GlyphCount and the valid range of glyph ids.
    /// </summary>
    private readonly ushort[] _advances;
    private readonly CharacterMap _characters;
    private readonly Dictionary<string, Sfnt.Table> _tables;
    /// <summary>
    /// Filled on the first GetNaturalText call. It is indexed by glyph id and holds the first
    /// suitable scalar mapped to that glyph, or -1.
    /// </summary>
    private int[]? _natural;

    public string Name { get; }
    public string FamilyName { get; }
    public int UnitsPerEm { get; }
    public int Ascent { get; }
    public int Descent { get; }
    public int LineGap { get; }
    public int CapHeight { get; }
    public bool IsBold { get; }
    public bool IsItalic { get; }
    public int GlyphCount => _advances.Length;
    internal byte[] FontData { get; }
    internal ulong ContentHash { get; }
    internal OpenTypeCff? Cff { get; }
    internal int[]? GlyphLocations { get; }
    /// <summary>
    /// True only when ReadCharacterMap found a platform 3, encoding 0 subtable and no usable
    /// Unicode subtable.
    /// </summary>
    internal bool IsSymbolic => _characters is SymbolCharacterMap;
    internal bool AllowsSubsetting { get; }
    internal int Weight { get; }
    internal bool IsFixedPitch { get; }
    internal bool IsSerif { get; }
    internal int XMin { get; }
    internal int YMin { get; }
    internal int XMax { get; }
    internal int YMax { get; }
    internal double ItalicAngle { get; }
    internal int UnderlinePosition { get; }
    internal int UnderlineThickness { get; }
    internal int StrikeoutPosition { get; }
    internal int StrikeoutThickness { get; }

    /// <summary>
    /// The first four bytes choose the path. The two WOFF signatures are rejected, a collection
    /// header extracts the requested face, and any other data is copied into an array the font
    /// owns.
    /// </summary>
    public static PdfFont FromTrueType(ReadOnlySpan<byte> data, int faceIndex = 0)
    {
        Sfnt.Need(data, 0, 4);
        var sfntVersion = Sfnt.U32(data, 0);
        if (sfntVersion is 0x774F4646 or 0x774F4632)
            throw new NotSupportedException("WOFF and WOFF2 fonts are not supported.");
        if (sfntVersion == Sfnt.Collection)
            return new PdfFont(Sfnt.ExtractFace(data, faceIndex));
        // A plain font file has exactly one face, so any nonzero index is out of range.
        if (faceIndex != 0)
            throw new ArgumentOutOfRangeException(nameof(faceIndex), "A single font file only has face 0.");
        return new PdfFont(data.ToArray());
    }

    public static PdfFont FromFile(string path, int faceIndex = 0)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return FromTrueType(File.ReadAllBytes(path), faceIndex);
    }

    private PdfFont(byte[] data)
    {
        FontData = data;
        // The hash covers the whole byte array and also supplies the fallback PostScript name.
        ContentHash = FontHash.Add(FontHash.Seed, data);
        _tables = Sfnt.ReadDirectory(data);
        // Sorts non-empty tables by offset; each must end at or before the next one starts. For
        // example, a table at 100 with length 50 ends at 150, so a following table at 140
        // overlaps. The sum is taken as long so it cannot wrap.
        var ordered = _tables.Values.Where(static table => table.Length != 0).OrderBy(static table => table.Offset).ToArray();
        for (var i = 1; i < ordered.Length; ++i)
            if ((long)ordered[i - 1].Offset + ordered[i - 1].Length > ordered[i].Offset)
                throw Sfnt.Invalid("Font tables overlap.");
        // TrueType outlines need both glyf and loca. Without them a CFF table is required, and a
        // font with only CFF2 gets NotSupportedException rather than an invalid-font error.
        var hasGlyf = _tables.ContainsKey("glyf") && _tables.ContainsKey("loca");
        if (!hasGlyf && !_tables.ContainsKey("CFF "))
            throw _tables.ContainsKey("CFF2")
                ? new NotSupportedException("CFF2 outlines are not supported.")
                : Sfnt.Invalid("The font has neither TrueType nor CFF outlines.");

        // The 54-byte minimum covers indexToLocFormat and glyphDataFormat at offsets 50 and 52.
        // The version and the magic number at offset 12 must both match.
        var head = Required("head", 54);
        if (Sfnt.U32(head, 0) != 0x00010000 || Sfnt.U32(head, 12) != 0x5F0F3CF5)
            throw Sfnt.Invalid("Invalid font head header.");
        UnitsPerEm = Sfnt.U16(head, 18);
        if (UnitsPerEm is < 16 or > 16384)
            throw Sfnt.Invalid("Invalid font unitsPerEm.");
        XMin = Sfnt.I16(head, 36);
        YMin = Sfnt.I16(head, 38);
        XMax = Sfnt.I16(head, 40);
        YMax = Sfnt.I16(head, 42);
        if (XMin > XMax || YMin > YMax)
            throw Sfnt.Invalid("Invalid font bounding box.");
        // Bit 0 (bold) and bit 1 (italic) act later as fallbacks when OS/2 is absent or its weight
        // is out of range.
        var macStyle = Sfnt.U16(head, 44);

        var maxp = Required("maxp", 6);
        var maxpVersion = Sfnt.U32(maxp, 0);
        // TrueType outlines require maxp version 1.0 with its full 32-byte body; CFF fonts accept
        // version 0.5 or 1.0.
        if (hasGlyf ? maxpVersion != 0x00010000 || maxp.Length < 32 : maxpVersion != 0x00005000 && maxpVersion != 0x00010000)
            throw Sfnt.Invalid("Invalid maxp table version.");
        var glyphCount = Sfnt.U16(maxp, 4);
        if (glyphCount == 0)
            throw Sfnt.Invalid("The font has no glyphs.");
        if (hasGlyf)
        {
            if (Sfnt.I16(head, 52) != 0)
                throw Sfnt.Invalid("Unsupported TrueType glyphDataFormat.");
            // Format 0 stores halved 16-bit offsets and format 1 stores 32-bit offsets;
            // ReadGlyphLocations decodes both.
            var format = Sfnt.I16(head, 50);
            if (format is not 0 and not 1)
                throw Sfnt.Invalid("Invalid indexToLocFormat.");
            GlyphLocations = ReadGlyphLocations(glyphCount, format);
        }
        else
        {
            Cff = OpenTypeCff.Parse(Required("CFF ", 4), glyphCount);
        }

        var hhea = Required("hhea", 36);
        // Requires hhea version 1.0 and metricDataFormat 0.
        if (Sfnt.U32(hhea, 0) != 0x00010000 || Sfnt.I16(hhea, 32) != 0)
            throw Sfnt.Invalid("Invalid horizontal metrics header.");
        var metricCount = Sfnt.U16(hhea, 34);
        if (metricCount == 0 || metricCount > glyphCount)
            throw Sfnt.Invalid("Invalid numberOfHMetrics.");
        // hmtx holds metricCount four-byte advance/bearing pairs followed by two-byte bearings for
        // the remaining glyphs. With 10 glyphs and 3 metrics that is 3*4 + 7*2 = 26 bytes.
        var hmtx = Required("hmtx", metricCount * 4 + (glyphCount - metricCount) * 2);
        _advances = new ushort[glyphCount];
        // Glyphs past the last full metric reuse its advance. With metricCount 3, glyph 7 reads
        // offset min(7, 2)*4 = 8.
        for (var glyph = 0; glyph < glyphCount; ++glyph)
            _advances[glyph] = Sfnt.U16(hmtx, Math.Min(glyph, metricCount - 1) * 4);

        var os2 = Optional("OS/2");
        // A present OS/2 table must reach 68 bytes because fields up to offset 62 are read
        // unconditionally.
        if (os2.Length != 0 && os2.Length < 68)
            throw Sfnt.Invalid("The OS/2 table is truncated.");
        var fsType = os2.Length != 0 ? Sfnt.U16(os2, 8) : 0;
        // An fsType low nibble of 2 (restricted license) or bit 0x0200 (bitmap-only embedding)
        // forbids embedding outlines. Bit 0x0100 forbids subsetting.
        if ((fsType & 0x0F) == 2 || (fsType & 0x0200) != 0)
            throw new NotSupportedException("The font's embedding permissions prohibit embedding outline data.");
        AllowsSubsetting = (fsType & 0x0100) == 0;
        var selection = os2.Length != 0 ? Sfnt.U16(os2, 62) : 0;
        Weight = os2.Length != 0 ? Sfnt.U16(os2, 4) : 0;
        // Weights 1 to 9 are treated as hundreds, so 7 becomes 700. Zero, negative or above-1000
        // values fall back to 700 or 400 from the macStyle bold bit.
        if (Weight is > 0 and < 10)
            Weight *= 100;
        if (Weight is <= 0 or > 1000)
            Weight = (macStyle & 1) != 0 ? 700 : 400;
        IsBold = (selection & 0x20) != 0 || Weight >= 700 || (os2.Length == 0 && (macStyle & 1) != 0);
        // Mask 0x201 covers the fsSelection italic bit 0 and oblique bit 9.
        IsItalic = (selection & 0x201) != 0 || (macStyle & 2) != 0;
        // Byte 30 is the class half of sFamilyClass; classes 1 to 7, except 6, count as serif.
        var familyClass = os2.Length != 0 ? os2[30] : 0;
        IsSerif = familyClass is >= 1 and <= 7 and not 6;
        (Ascent, Descent, LineGap) = LineMetrics(hhea, os2, selection);
        // sCapHeight at offset 88 exists only in OS/2 version 2 or later tables of at least 90
        // bytes. Otherwise the ascent stands in.
        CapHeight = os2.Length >= 90 && Sfnt.U16(os2, 0) >= 2 && Sfnt.I16(os2, 88) > 0 ? Sfnt.I16(os2, 88) : Ascent;
        StrikeoutThickness = os2.Length != 0 ? Sfnt.I16(os2, 26) : 0;
        StrikeoutPosition = os2.Length != 0 ? Sfnt.I16(os2, 28) : 0;
        // If either strikeout value is not positive, both are replaced. For unitsPerEm 1000 that
        // gives thickness 50 and position 300.
        if (StrikeoutThickness <= 0 || StrikeoutPosition <= 0)
        {
            StrikeoutThickness = Math.Max(1, UnitsPerEm / 20);
            StrikeoutPosition = UnitsPerEm * 3 / 10;
        }

        var post = Optional("post");
        if (post.Length >= 16)
        {
            // italicAngle is a signed 16.16 fixed-point value, so the raw bits are reinterpreted
            // as int before scaling. 0xFFF40000 becomes -12.0.
            ItalicAngle = unchecked((int)Sfnt.U32(post, 4)) / 65536.0;
            UnderlinePosition = Sfnt.I16(post, 8);
            UnderlineThickness = Sfnt.I16(post, 10);
            IsFixedPitch = Sfnt.U32(post, 12) != 0;
        }
        // Also applies when post is absent or short, since the thickness then stays 0. For 1000
        // units that gives position -100 and thickness 50.
        if (UnderlineThickness <= 0)
        {
            UnderlinePosition = -UnitsPerEm / 10;
            UnderlineThickness = Math.Max(1, UnitsPerEm / 20);
        }

        var names = ReadNames(Optional("name"));
        // Prefers name ID 6 (PostScript name), then 4 (full name), then 1 (family).
        var postScript = Best(names, 6) ?? Best(names, 4) ?? Best(names, 1);
        // Keeps printable ASCII only and drops PDF delimiter characters and '#'. If nothing
        // remains, the name becomes "Font" plus the 16 hex digits of the content hash.
        var sanitized = postScript is null ? "" : new string([.. postScript.Where(static c => c is >= '!' and <= '~' && !"[](){}<>/%#".Contains(c))]);
        Name = sanitized.Length != 0 ? sanitized : $"Font{ContentHash:X16}";
        // Typographic family (ID 16) wins over the legacy family (ID 1).
        FamilyName = Best(names, 16) ?? Best(names, 1) ?? Name;

        var cmap = Optional("cmap");
        // Without a cmap every lookup yields glyph 0, so every character counts as missing.
        _characters = cmap.Length == 0 ? new BmpCharacterMap(new ushort[65536]) : ReadCharacterMap(cmap, glyphCount);
    }

    public double MeasureText(string text, double fontSize) => MeasureText(text, fontSize, null);

    /// <summary>
    /// Plain text takes the fast path: total advance units are scaled by size/unitsPerEm and
    /// spacing is added per UTF-16 unit. Other text is shaped with fallback fonts, and spacing is
    /// added only for glyphs with a nonnegative id. For example, "ab" at 500 units each, size 12
    /// and 1000 units/em gives 12; spacing 1 gives 14; 50% scaling gives 7.
    /// </summary>
    public double MeasureText(string text, double fontSize, PdfTextStyle? style)
    {
        ArgumentNullException.ThrowIfNull(text);
        if (!double.IsFinite(fontSize) || fontSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(fontSize), "Font size must be finite and positive.");
        style ??= PdfTextStyle.Normal;
        style.Validate();

        double width = 0;
        if (IsPlain(text, out var units))
            width = units * fontSize / UnitsPerEm + text.Length * style.CharacterSpacing;
        else
            foreach (var glyph in PdfTextShaper.Shape(text, this, PdfMissingGlyphPolicy.Fallback))
                width += glyph.Advance * fontSize / glyph.Font.UnitsPerEm
                         + (glyph.Glyph < 0 ? 0 : style.CharacterSpacing);
        // Scaling is applied after spacing, so the spacing is scaled too.
        width *= style.HorizontalScaling / 100.0;
        if (!double.IsFinite(width))
            throw new ArgumentOutOfRangeException(nameof(fontSize), "The resulting text width is not finite.");
        return width;
    }

    /// <summary>
    /// Allows the fast path only for characters from 0x20 to below 0x300, excluding C1 controls and
    /// the soft hyphen; combining marks start at 0x300. Any unmapped character returns false so the
    /// shaper can substitute. Units are summed as long.
    /// </summary>
    private bool IsPlain(string text, out long units)
    {
        units = 0;
        foreach (var character in text)
        {
            if (character < 0x20 || character is >= '\x7F' and < '\xA0' or '\xAD' || character >= 0x300)
                return false;
            var glyph = _characters.Lookup(character);
            if (glyph == 0)
                return false;
            units += _advances[glyph];
        }
        return true;
    }

    public double GetLineHeight(double fontSize)
    {
        if (!double.IsFinite(fontSize) || fontSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(fontSize), "Font size must be finite and positive.");
        // Descent is negative, so subtracting it adds depth. For 800/-200/90 at 1000 units/em and
        // size 10 the result is 10.9.
        return (Ascent - Descent + LineGap) * fontSize / UnitsPerEm;
    }

    public ushort GetGlyphId(int unicodeScalar)
    {
        // Surrogate code points and out-of-range values report glyph 0 instead of throwing.
        if (!Rune.IsValid(unicodeScalar))
            return 0;
        return _characters.Lookup(unicodeScalar);
    }

    public bool HasGlyph(int unicodeScalar) => GetGlyphId(unicodeScalar) != 0;

    public int GetAdvanceWidth(ushort glyphId)
    {
        if (glyphId >= _advances.Length)
            throw new ArgumentOutOfRangeException(nameof(glyphId));
        return _advances[glyphId];
    }

    internal string? GetNaturalText(ushort glyph)
    {
        // The first caller builds the table. Concurrent callers may each run the factory, but only
        // one array is kept. Enumeration order decides which scalar wins, and private-use and
        // control scalars are never chosen.
        var natural = LazyInitializer.EnsureInitialized(ref _natural, () =>
        {
            var result = new int[_advances.Length];
            Array.Fill(result, -1);
            foreach (var (scalar, mapped) in _characters.Enumerate())
                if (mapped != 0 && result[mapped] < 0 && !IsPrivateUse(scalar) && !Rune.IsControl(new Rune(scalar)))
                    result[mapped] = scalar;
            return result;
        })!;
        if (glyph >= natural.Length || natural[glyph] < 0)
            return null;
        var scalar = natural[glyph];
        // Latin ligature presentation forms expand to their letters, so extracted text reads as
        // ordinary characters.
        return scalar switch
        {
            0xFB00 => "ff",
            0xFB01 => "fi",
            0xFB02 => "fl",
            0xFB03 => "ffi",
            0xFB04 => "ffl",
            0xFB05 or 0xFB06 => "st",
            _ => char.ConvertFromUtf32(scalar),
        };
    }

    /// <summary>
    /// Unknown tags yield an empty span rather than an exception.
    /// </summary>
    internal ReadOnlySpan<byte> Table(string tag) =>
        _tables.TryGetValue(tag, out var table) ? FontData.AsSpan(table.Offset, table.Length) : [];

    internal bool HasTable(string tag) => _tables.ContainsKey(tag);

    internal IEnumerable<string> TableTags => _tables.Keys;

    /// <summary>
    /// Covers the BMP private use area and everything from plane 15 up.
    /// </summary>
    private static bool IsPrivateUse(int scalar) =>
        scalar is >= 0xE000 and <= 0xF8FF or >= 0xF0000;

    /// <summary>
    /// Tries sources in order. Typo metrics are used when OS/2 is version 4+ and fsSelection bit
    /// 0x80 is set. Win metrics come next, with the line gap set to any extra height hhea gives
    /// beyond the win height. Then hhea, then the bounding box, and finally an 80/20 split of the
    /// em.
    /// </summary>
    private (int Ascent, int Descent, int LineGap) LineMetrics(ReadOnlySpan<byte> hhea, ReadOnlySpan<byte> os2, int selection)
    {
        var hheaAscent = Sfnt.I16(hhea, 4);
        var hheaDescent = Sfnt.I16(hhea, 6);
        var hheaLine = Math.Max(0, (int)Sfnt.I16(hhea, 8));
        if (os2.Length >= 78)
        {
            var typoAscent = Sfnt.I16(os2, 68);
            var typoDescent = Sfnt.I16(os2, 70);
            var typoLine = Math.Max(0, (int)Sfnt.I16(os2, 72));
            var win = checked(Sfnt.U16(os2, 74) + Sfnt.U16(os2, 76));
            if (Sfnt.U16(os2, 0) >= 4 && (selection & 0x80) != 0 && typoAscent > typoDescent && typoAscent > 0)
                return (typoAscent, typoDescent, typoLine);
            // Example: hhea 1000/-300/200 spans 1500 and win ascent plus descent is 1250, so the
            // gap is 250. If hhea spans less than the win height, the gap is 0.
            if (Sfnt.U16(os2, 74) > 0 && win > 0)
                return (Sfnt.U16(os2, 74), -Sfnt.U16(os2, 76), Math.Max(0, hheaAscent - hheaDescent + hheaLine - win));
        }
        if (hheaAscent > hheaDescent && hheaAscent > 0)
            return (hheaAscent, hheaDescent, hheaLine);
        // A bounding-box descent is clamped to zero or below. With 1000 units/em the last fallback
        // is 800 and -200.
        return YMax > 0 && YMax > YMin
            ? (YMax, Math.Min(0, YMin), 0)
            : (UnitsPerEm * 4 / 5, -UnitsPerEm / 5, 0);
    }

    /// <summary>
    /// Reads count+1 offsets, doubling short-format entries. Offsets must not decrease or pass the
    /// end of glyf, and any nonempty glyph needs at least 10 bytes. For example, short entries 0
    /// and 5 give a 10-byte glyph.
    /// </summary>
    private int[] ReadGlyphLocations(int count, int format)
    {
        var expected = (count + 1) * (format == 0 ? 2 : 4);
        var loca = Required("loca", expected);
        var glyf = Required("glyf", 0);
        var locations = new int[count + 1];
        uint previous = 0;
        for (var i = 0; i <= count; ++i)
        {
            var value = format == 0 ? (uint)Sfnt.U16(loca, i * 2) * 2 : Sfnt.U32(loca, i * 4);
            if (value < previous || value > (uint)glyf.Length)
                throw Sfnt.Invalid("Invalid glyph location offset.");
            if (value != previous && value - previous < 10)
                throw Sfnt.Invalid("A nonempty glyph is shorter than its header.");
            locations[i] = checked((int)value);
            previous = value;
        }
        TrueTypeGlyphValidator.Validate(glyf, locations);
        return locations;
    }

    /// <summary>
    /// Considers only Unicode records (platform 0 encodings 0–4, platform 3 encodings 1 and 10) and
    /// the symbol record (3, 0). A repeated platform/encoding pair is rejected. Formats other than
    /// 4 and 12 are skipped, and subtables shared by several records are parsed once, keyed by
    /// offset.
    /// </summary>
    private static CharacterMap ReadCharacterMap(ReadOnlySpan<byte> data, int glyphCount)
    {
        if (Sfnt.U16(data, 0) != 0)
            throw Sfnt.Invalid("Invalid cmap version.");
        var subtableCount = Sfnt.U16(data, 2);
        var records = 4 + subtableCount * 8;
        Sfnt.Need(data, 0, records);
        CharacterMap? preferred = null;
        CharacterMap? symbol = null;
        var preference = -1;
        var parsed = new Dictionary<uint, CharacterMap>();
        var encodings = new HashSet<(ushort, ushort)>();
        for (var i = 0; i < subtableCount; ++i)
        {
            var record = 4 + i * 8;
            var platform = Sfnt.U16(data, record);
            var encoding = Sfnt.U16(data, record + 2);
            var offset = Sfnt.U32(data, record + 4);
            // The offset must lie past the record array and leave room for the two-byte format
            // field.
            if (offset < records || (ulong)offset + 2 > (ulong)data.Length)
                throw Sfnt.Invalid("A cmap subtable offset lies outside its table.");
            var symbolRecord = platform == 3 && encoding == 0;
            var unicodeRecord = platform == 0 && encoding <= 4 || platform == 3 && encoding is 1 or 10;
            if (!unicodeRecord && !symbolRecord)
                continue;
            if (!encodings.Add((platform, encoding)))
                throw Sfnt.Invalid("Duplicate Unicode cmap encoding record.");
            var subtable = data[(int)offset..];
            var format = Sfnt.U16(subtable, 0);
            if (format is not 4 and not 12)
                continue;
            if (!parsed.TryGetValue(offset, out var map))
            {
                map = format == 4 ? ReadFormat4(subtable, glyphCount) : ReadFormat12(subtable, glyphCount);
                parsed.Add(offset, map);
            }
            if (symbolRecord)
            {
                symbol = map;
                continue;
            }
            // Format 12 adds 10 and Windows adds 1; the highest rank wins and ties keep the
            // earlier record. (0,3) format 4 ranks 0, (3,1) format 4 ranks 1, and (3,10) format 12
            // ranks 11.
            var rank = (format == 12 ? 10 : 0) + (platform == 3 ? 1 : 0);
            if (rank > preference)
            {
                preferred = map;
                preference = rank;
            }
        }
        // A symbol map is used only when no Unicode subtable was parsed.
        return preferred ?? (symbol is null ? new BmpCharacterMap(new ushort[65536]) : new SymbolCharacterMap(symbol));
    }

    /// <summary>
    /// Layout after the 14-byte header: endCode array, two-byte pad, startCode, idDelta,
    /// idRangeOffset, then glyphIdArray. The stored value is twice the segment count. For a stored
    /// value of 4: endCodes at 14, pad at 18, startCodes at 20, deltas at 24, offsets at 28 and
    /// glyph array at 32.
    /// </summary>
    private static CharacterMap ReadFormat4(ReadOnlySpan<byte> data, int glyphCount)
    {
        Sfnt.Need(data, 0, 16);
        var length = Sfnt.U16(data, 2);
        Sfnt.Need(data, 0, length);
        if (length < 16 || (length & 1) != 0)
            throw Sfnt.Invalid("Invalid cmap format 4 length.");
        data = data[..length];
        var segments = Sfnt.U16(data, 6);
        if (segments == 0 || (segments & 1) != 0)
            throw Sfnt.Invalid("Invalid cmap segment count.");
        var count = segments / 2;
        var glyphArrayStart = 16 + count * 8;
        Sfnt.Need(data, 0, glyphArrayStart);
        var endCodes = 14;
        var startCodes = endCodes + count * 2 + 2;
        var deltas = startCodes + count * 2;
        var offsets = deltas + count * 2;
        if (Sfnt.U16(data, endCodes + count * 2) != 0)
            throw Sfnt.Invalid("Invalid cmap reserved padding.");
        var map = new ushort[0x10000];
        var previousEnd = -1;
        for (var i = 0; i < count; ++i)
        {
            var start = Sfnt.U16(data, startCodes + i * 2);
            var end = Sfnt.U16(data, endCodes + i * 2);
            if (start > end || start <= previousEnd)
                throw Sfnt.Invalid("cmap segments overlap or are not ordered.");
            var delta = Sfnt.I16(data, deltas + i * 2);
            var rangeOffset = Sfnt.U16(data, offsets + i * 2);
            if ((rangeOffset & 1) != 0)
                throw Sfnt.Invalid("Unaligned cmap glyph array offset.");
            // idRangeOffset is measured from the position of its own slot.
            var arrayOffset = offsets + i * 2 + rangeOffset;
            // The spec's idRangeOffset == 0 fast path never indexes glyphIdArray, so don't validate those bounds.
            if (rangeOffset != 0 && (arrayOffset < glyphArrayStart || arrayOffset + (end - start + 1) * 2 > data.Length))
                throw Sfnt.Invalid("cmap glyph array offset lies outside its subtable.");
            for (int code = start; code <= end; ++code)
            {
                int glyph;
                if (rangeOffset == 0)
                {
                    // Delta arithmetic wraps modulo 65536: code 0x41 with delta -29 gives glyph
                    // 36.
                    glyph = (code + delta) & 0xFFFF;
                }
                else
                {
                    var raw = Sfnt.U16(data, arrayOffset + (code - start) * 2);
                    // A zero entry stays missing; other entries also receive the delta.
                    glyph = raw == 0 ? 0 : (raw + delta) & 0xFFFF;
                }
                if (glyph >= glyphCount)
                    throw Sfnt.Invalid("cmap references a glyph outside maxp.");
                map[code] = checked((ushort)glyph);
            }
            previousEnd = end;
        }
        // The last segment must be the 0xFFFF..0xFFFF sentinel.
        if (Sfnt.U16(data, startCodes + (count - 1) * 2) != 0xFFFF || previousEnd != 0xFFFF)
            throw Sfnt.Invalid("cmap format 4 has no final sentinel segment.");
        return new BmpCharacterMap(map);
    }

    /// <summary>
    /// A run of consecutive scalars mapped to consecutive glyphs, starting at Glyph.
    /// </summary>
    private readonly record struct MapGroup(int Start, int End, ushort Glyph);

    /// <summary>
    /// Requires a zero reserved field, an exact length of 16 + 12 bytes per group, and strictly
    /// ascending groups that stay within Unicode and avoid the surrogate block. Each group's last
    /// glyph must be below the glyph count, so the ushort cast always fits. For example, 0x41–0x5A
    /// from glyph 3 ends at glyph 28 and needs at least 29 glyphs.
    /// </summary>
    private static CharacterMap ReadFormat12(ReadOnlySpan<byte> data, int glyphCount)
    {
        Sfnt.Need(data, 0, 16);
        if (Sfnt.U16(data, 2) != 0)
            throw Sfnt.Invalid("Invalid cmap format 12 reserved value.");
        var length = Sfnt.U32(data, 4);
        if (length < 16 || length > (uint)data.Length)
            throw Sfnt.Invalid("Invalid cmap format 12 length.");
        var groupsCount = Sfnt.U32(data, 12);
        if (16UL + groupsCount * 12UL != length)
            throw Sfnt.Invalid("Invalid cmap format 12 group count.");
        var groups = new MapGroup[(int)groupsCount];
        long previousEnd = -1;
        for (var i = 0; i < groups.Length; ++i)
        {
            var record = 16 + i * 12;
            var start = Sfnt.U32(data, record);
            var end = Sfnt.U32(data, record + 4);
            var glyph = Sfnt.U32(data, record + 8);
            if (start > end || start <= previousEnd || end > 0x10FFFF || start <= 0xDFFF && end >= 0xD800)
                throw Sfnt.Invalid("Invalid or overlapping cmap format 12 character range.");
            if ((ulong)glyph + end - start >= (ulong)glyphCount)
                throw Sfnt.Invalid("cmap format 12 references a glyph outside maxp.");
            groups[i] = new MapGroup((int)start, (int)end, (ushort)glyph);
            previousEnd = end;
        }
        return new GroupCharacterMap(groups);
    }

    internal readonly record struct NameRecord(ushort Platform, ushort Encoding, ushort Language, ushort NameId, string Value);

    /// <summary>
    /// An absent table gives an empty list. Format 1 appends a language-tag record array, and the
    /// string storage must start after it. Only UTF-16 records (Unicode, and Windows encodings 0, 1
    /// and 10) and Mac encoding 0 are decoded. Values are trimmed of NULs and spaces, and empty
    /// ones are dropped.
    /// </summary>
    internal static List<NameRecord> ReadNames(ReadOnlySpan<byte> data)
    {
        var records = new List<NameRecord>();
        if (data.Length == 0)
            return records;
        var format = Sfnt.U16(data, 0);
        if (format is not 0 and not 1)
            throw Sfnt.Invalid("Invalid name table format.");
        var count = Sfnt.U16(data, 2);
        var storage = Sfnt.U16(data, 4);
        var recordsEnd = 6 + count * 12;
        Sfnt.Need(data, 0, recordsEnd);
        if (format == 1)
        {
            var languages = Sfnt.U16(data, recordsEnd);
            recordsEnd += 2 + languages * 4;
            Sfnt.Need(data, 0, recordsEnd);
        }
        if (storage < recordsEnd || storage > data.Length)
            throw Sfnt.Invalid("Invalid name string storage offset.");

        // Invalid sequences raise DecoderFallbackException, which skips just that record.
        var utf16 = new UnicodeEncoding(bigEndian: true, byteOrderMark: false, throwOnInvalidBytes: true);
        for (var i = 0; i < count; ++i)
        {
            var record = 6 + i * 12;
            var platform = Sfnt.U16(data, record);
            var encoding = Sfnt.U16(data, record + 2);
            var length = Sfnt.U16(data, record + 8);
            var offset = storage + Sfnt.U16(data, record + 10);
            Sfnt.Need(data, offset, length);
            var utf16Record = platform == 0 || platform == 3 && encoding is 0 or 1 or 10;
            var latin = platform == 1 && encoding == 0;
            if (!utf16Record && !latin)
                continue;
            var bytes = data.Slice(offset, length);
            string value;
            if (utf16Record)
            {
                if ((bytes.Length & 1) != 0)
                    continue;
                try
                {
                    value = utf16.GetString(bytes);
                }
                catch (DecoderFallbackException)
                {
                    continue;
                }
            }
            else
            {
                // Mac encoding 0 strings are decoded as Latin-1 here.
                value = Encoding.Latin1.GetString(bytes);
            }
            value = value.Trim('\0', ' ');
            if (value.Length > 0)
                records.Add(new NameRecord(platform, encoding, Sfnt.U16(data, record + 4), Sfnt.U16(data, record + 6), value));
        }
        return records;
    }

    /// <summary>
    /// Scores Windows 10, Unicode 5 and Mac 0, plus 1 for US English (0x0409) or Mac language 0;
    /// ties keep the first record. Mac English scores 1, Windows German 10 and Windows US English
    /// 11, so the last wins.
    /// </summary>
    internal static string? Best(List<NameRecord> names, int nameId)
    {
        string? best = null;
        var bestScore = -1;
        foreach (var name in names)
        {
            if (name.NameId != nameId)
                continue;
            var score = (name.Platform == 3 ? 10 : name.Platform == 0 ? 5 : 0)
                        + (name.Language == 0x0409 || name.Platform == 1 && name.Language == 0 ? 1 : 0);
            if (score > bestScore)
            {
                best = name.Value;
                bestScore = score;
            }
        }
        return best;
    }

    /// <summary>
    /// A missing table throws; a present one must hold at least minimum bytes.
    /// </summary>
    private ReadOnlySpan<byte> Required(string name, int minimum)
    {
        if (!_tables.TryGetValue(name, out var table))
            // Spec: "A font which does not contain entries for required tables for a given font type is invalid."
            throw Sfnt.Invalid($"Required font table '{name}' is absent.");
        var span = FontData.AsSpan(table.Offset, table.Length);
        Sfnt.Need(span, 0, minimum);
        return span;
    }

    /// <summary>
    /// Absent tables give an empty span, and callers treat Length 0 as absent.
    /// </summary>
    private ReadOnlySpan<byte> Optional(string name) =>
        _tables.TryGetValue(name, out var table) ? FontData.AsSpan(table.Offset, table.Length) : [];

    /// <summary>
    /// Lookup returns 0 for unmapped scalars; Enumerate yields only pairs with a nonzero glyph.
    /// </summary>
    private abstract class CharacterMap
    {
        public abstract ushort Lookup(int scalar);
        public abstract IEnumerable<(int, ushort)> Enumerate();
    }

    /// <summary>
    /// A 65536-entry array indexed by BMP code point. Scalars above 0xFFFF map to 0, and surrogate
    /// code points are never enumerated.
    /// </summary>
    private sealed class BmpCharacterMap(ushort[] glyphs) : CharacterMap
    {
        public override ushort Lookup(int scalar) => scalar > 0xFFFF ? (ushort)0 : glyphs[scalar];

        public override IEnumerable<(int, ushort)> Enumerate()
        {
            for (var scalar = 0; scalar < glyphs.Length; ++scalar)
                if (glyphs[scalar] != 0 && (scalar < 0xD800 || scalar > 0xDFFF))
                    yield return (scalar, glyphs[scalar]);
        }
    }

    /// <summary>
    /// Symbol fonts often place glyphs at 0xF000 plus a byte value, so a missed lookup from 0x20 to
    /// 0xFF retries there: 'A' (0x41) tries 0xF041.
    /// </summary>
    private sealed class SymbolCharacterMap(CharacterMap map) : CharacterMap
    {
        public override ushort Lookup(int scalar)
        {
            var glyph = map.Lookup(scalar);
            return glyph == 0 && scalar is >= 0x20 and <= 0xFF ? map.Lookup(0xF000 + scalar) : glyph;
        }

        public override IEnumerable<(int, ushort)> Enumerate() => map.Enumerate();
    }

    /// <summary>
    /// Binary search over groups that ReadFormat12 has checked to be sorted and non-overlapping. In
    /// the group 0x41–0x5A from glyph 3, 'C' (0x43) maps to glyph 5.
    /// </summary>
    private sealed class GroupCharacterMap(MapGroup[] groups) : CharacterMap
    {
        public override ushort Lookup(int scalar)
        {
            var low = 0;
            var high = groups.Length - 1;
            while (low <= high)
            {
                var middle = low + (high - low) / 2;
                var group = groups[middle];
                if (scalar < group.Start) high = middle - 1;
                else if (scalar > group.End) low = middle + 1;
                else return (ushort)(group.Glyph + scalar - group.Start);
            }
            return 0;
        }

        /// <summary>
        /// Yields scalars in ascending order, which decides the first-wins choice in
        /// GetNaturalText.
        /// </summary>
        public override IEnumerable<(int, ushort)> Enumerate()
        {
            foreach (var group in groups)
                for (var scalar = group.Start; scalar <= group.End; ++scalar)
                {
                    var glyph = group.Glyph + scalar - group.Start;
                    if (glyph != 0)
                        yield return (scalar, (ushort)glyph);
                }
        }
    }
}
