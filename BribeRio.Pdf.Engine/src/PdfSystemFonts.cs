/*
 * Finds installed font faces and picks one for a family and style, or for a character the current
 * font lacks. The first lookup scans the system font folders once, in parallel, and reads each
 * file's name, OS/2 and head tables into small face records that later calls reuse. Find ranks the
 * matching faces by style distance and loads the first one that parses. The fallback path walks a
 * fixed family list through Find. Loaded faces, family matches and fallback results each stay in a
 * static concurrent cache, null results included.
 */
using System.Collections.Concurrent;
using System.Text;

namespace BribeRio.Pdf.Engine;

/// <summary>Finds fonts already installed on the current system.</summary>
public static class PdfSystemFonts
{
    /// <summary>
    /// Tried in this order for a missing character, and the first installed family that maps the
    /// scalar wins, so earlier entries take priority.
    /// </summary>
    static readonly string[] FallbackFamilies =
    [
        "Segoe UI", "Segoe UI Symbol", "Segoe UI Emoji", "Segoe UI Historic",
        "Arial Unicode MS", "Nirmala UI", "Leelawadee UI", "Ebrima", "Gadugi",
        "Javanese Text", "Myanmar Text", "Mongolian Baiti", "Microsoft Himalaya",
        "Microsoft Yi Baiti", "Microsoft New Tai Lue", "Microsoft Tai Le",
        "Sylfaen", "Microsoft YaHei UI", "Yu Gothic UI", "Malgun Gothic",
        "Microsoft JhengHei UI", "MS Gothic", "SimSun", "SimSun-ExtB",
        "Cambria Math", "Arial"
    ];

    /// <summary>
    /// ExecutionAndPublication makes concurrent first callers wait for one scan instead of each
    /// reading every font file.
    /// </summary>
    static readonly Lazy<Face[]> Faces = new(Scan, LazyThreadSafetyMode.ExecutionAndPublication);
    /// <summary>
    /// GetOrAdd may build extra Lazy wrappers under contention, but only the stored one is returned
    /// and evaluated, so each face is parsed at most once.
    /// </summary>
    static readonly ConcurrentDictionary<(string Path, int Index), Lazy<PdfFont>> Loaded = new();
    static readonly ConcurrentDictionary<(string Family, bool Bold, bool Italic), PdfFontMatch?> Matches = new();
    /// <summary>
    /// Keyed by the preferred font's style rather than the font itself, so fonts with the same bold
    /// and italic flags share the answer for a scalar.
    /// </summary>
    static readonly ConcurrentDictionary<(int Scalar, bool Bold, bool Italic), PdfFontMatch?> Fallbacks = new();

    /// <summary>Finds the closest installed match for a font family and style.</summary>
    public static PdfFontMatch? Find(string family, bool bold = false, bool italic = false)
    {
        ArgumentNullException.ThrowIfNull(family);
        family = family.Trim();
        if (family.Length == 0)
        {
            return null;
        }
        var target = bold ? 700 : 400;
        // The key is upper-cased so "Arial" and "ARIAL" share one cache entry, and a null result
        // is cached so a missing family is not searched again.
        return Matches.GetOrAdd(
            (family.ToUpperInvariant(), bold, italic),
            key =>
            {
                foreach (var face in Faces.Value
                    .Where(face => face.Families.Contains(family, StringComparer.OrdinalIgnoreCase))
                    .OrderBy(face => (face.Italic == italic ? 0 : 10_000) + Distance(face.Weight, target))
                    .ThenBy(face => face.Path, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(face => face.Index))
                {
                    var loaded = Load(face);
                    if (loaded is not null)
                    {
                        // The flags ask for simulated bold when bold was wanted but the face is
                        // below 600, and simulated italic when italic was wanted but the face is
                        // upright.
                        return new(loaded, bold && face.Weight < 600, italic && !face.Italic);
                    }
                }
                return null;
            });
    }

    /// <summary>Finds an installed font with the requested scalar using built-in platform fallbacks.</summary>
    public static PdfFont? FindFallback(int scalar, PdfFont preferred) =>
        FindFallbackMatch(scalar, preferred)?.Font;

    internal static PdfFontMatch? FindFallbackMatch(int scalar, PdfFont preferred)
    {
        ArgumentNullException.ThrowIfNull(preferred);
        // Checked before the cache, so a glyph the preferred font already has is returned with no
        // simulation.
        if (preferred.HasGlyph(scalar))
        {
            return new(preferred, false, false);
        }
        if (!Rune.IsValid(scalar))
        {
            return null;
        }
        return Fallbacks.GetOrAdd((scalar, preferred.IsBold, preferred.IsItalic), key =>
        {
            foreach (var family in FallbackFamilies)
            {
                var font = Find(family, key.Bold, key.Italic);
                if (font is not null && font.Font.HasGlyph(key.Scalar))
                {
                    return font;
                }
            }
            return null;
        });
    }

    /// <summary>
    /// Lower is better. For targets above 500, heavier faces cost their excess and lighter ones
    /// 1000 plus the shortfall, so target 700 gives 900→200 and 400→1300. Otherwise faces from the
    /// target up to 500 come first, then lighter, then heavier, so target 400 gives 500→100,
    /// 300→1100 and 600→2600.
    /// </summary>
    static int Distance(int weight, int target) => target > 500
        ? weight >= target ? weight - target : 1000 + target - weight
        : weight >= target && weight <= 500 ? weight - target
        : weight < target ? 1000 + target - weight : 2000 + weight;

    /// <summary>
    /// Exceptions that a broken or unreadable file can raise become a cached null, so a bad face is
    /// neither retried nor fatal.
    /// </summary>
    static PdfFont? Load(Face face) => Loaded.GetOrAdd((face.Path, face.Index), key => new(()
        =>
    {
        try
        {
            return PdfFont.FromFile(key.Path, key.Index);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or FormatException
            or NotSupportedException or ArgumentException)
        {
            return null;
        }
    })).Value;

    static IEnumerable<Face> ReadFaces(string path)
    {
        using var file = File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        var length = RandomAccess.GetLength(file);
        byte[] Read(long offset, int count)
        {
            // Bounds are checked against the file length first, so a corrupt offset or length
            // raises the truncation error instead of reading past the end.
            if (offset < 0 || count < 0 || offset + count > length)
            {
                throw Sfnt.Invalid("The font file is truncated.");
            }
            var buffer = new byte[count];
            if (RandomAccess.Read(file, buffer, offset) != count)
            {
                throw Sfnt.Invalid("The font file is truncated.");
            }
            return buffer;
        }

        var header = Read(0, 12);
        var offsets = new List<long>();
        // A collection gives a face count at byte 8, then one 32-bit offset per face, with the
        // count capped at 256. A plain font has one face at offset 0.
        if (Sfnt.U32(header, 0) == Sfnt.Collection)
        {
            var count = (int)Math.Min(Sfnt.U32(header, 8), 256u);
            var table = Read(12, count * 4);
            for (var i = 0; i < count; i++)
            {
                offsets.Add(Sfnt.U32(table, i * 4));
            }
        }
        else
        {
            offsets.Add(0);
        }

        var faces = new List<Face>();
        byte[]? directory = null;
        ushort tableCount = 0;
        // Finds the tag among the current face's 16-byte records and reads at most limit bytes of
        // that table. A missing table gives an empty array.
        byte[]? Table(string tag, int limit)
        {
            for (var i = 0; directory is not null && i < tableCount; i++)
            {
                if (Encoding.ASCII.GetString(directory, i * 16, 4) == tag)
                {
                    return Read(Sfnt.U32(directory, i * 16 + 8), (int)Math.Min(Sfnt.U32(directory, i * 16 + 12), (uint)limit));
                }
            }
            return [];
        }
        for (var faceIndex = 0; faceIndex < offsets.Count; faceIndex++)
        {
            var origin = offsets[faceIndex];
            // Table reads these shared variables, so they must be set for each face before it is
            // called.
            tableCount = Sfnt.U16(Read(origin + 4, 2), 0);
            directory = Read(origin + 12, tableCount * 16);
            // Name IDs 1, 16 and 21 are the family, typographic family and WWS family names, so a
            // face can be found under any of them.
            var families = PdfFont.ReadNames(Table("name", 1_048_576)!)
                .Where(n => n.NameId is 1 or 16 or 21)
                .Select(n => n.Value)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (families.Length == 0)
            {
                continue;
            }
            var os2 = Table("OS/2", 64)!;
            var head = Table("head", 54)!;
            var macStyle = head.Length >= 46 ? Sfnt.U16(head, 44) : 0;
            var fsSelection = os2.Length >= 64 ? Sfnt.U16(os2, 62) : 0;
            var rawWeight = os2.Length >= 6 ? Sfnt.U16(os2, 4) : 0;
            // Weights 1 to 9 are scaled to hundreds, so 7 becomes 700. A weight that is still zero
            // or above 1000 becomes 700 or 400 from the bold bits.
            var weight = rawWeight is > 0 and < 10 ? rawWeight * 100 : rawWeight;
            if (weight is <= 0 or > 1000)
            {
                weight = (macStyle & 1) != 0 || (fsSelection & 32) != 0 ? 700 : 400;
            }
            // The bold selection bit overrides a light weight class, so class 400 with bit 32 set
            // is recorded as 700.
            if ((fsSelection & 32) != 0 && weight < 600)
            {
                weight = 700;
            }
            // Italic comes from fsSelection bits 0 or 9 (mask 513) or from macStyle bit 1.
            faces.Add(new(
                path,
                faceIndex,
                families,
                weight,
                (fsSelection & 513) != 0 || (macStyle & 2) != 0));
        }
        return faces;
    }

    /// <summary>
    /// A file that throws one of the listed exceptions adds no faces, and the order of the result
    /// is not fixed.
    /// </summary>
    static Face[] Scan()
    {
        var folders = new List<string>();
        void Add(Func<string?> folder)
        {
            try
            {
                var path = folder();
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path) && !folders.Contains(path, StringComparer.OrdinalIgnoreCase))
                {
                    folders.Add(path);
                }
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                or PlatformNotSupportedException or ArgumentException)
            {
            }
        }
        Add(() => Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
        Add(() => Environment.GetEnvironmentVariable("WINDIR") is { Length: > 0 } windows ? Path.Combine(windows, "Fonts") : null);
        Add(() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts"));

        return folders
            .SelectMany(folder => Directory.EnumerateFiles(folder, "*.*").Select(path => (folder, path)))
            .Where(file => file.path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase)
                || file.path.EndsWith(".otf", StringComparison.OrdinalIgnoreCase)
                || file.path.EndsWith(".ttc", StringComparison.OrdinalIgnoreCase))
            .AsParallel()
            .SelectMany(file =>
            {
                try
                {
                    return ReadFaces(file.path);
                }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                    or FormatException or NotSupportedException or ArgumentException or IndexOutOfRangeException)
                {
                    return [];
                }
            })
            .ToArray();
    }

    sealed record Face(string Path, int Index, string[] Families, int Weight, bool Italic);
}
