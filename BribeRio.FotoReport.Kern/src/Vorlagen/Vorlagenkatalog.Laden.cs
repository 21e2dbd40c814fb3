/*
 * Turns catalog JSON into immutable template records, checking the content while it reads, and
 * maps the JSON type and layout strings to their enums. The shipped catalog is read lazily from an
 * embedded resource through LadeEingebettet, which hands the text to Lesen. Lesen reads the
 * layouts first, so that each template's layout can be checked against them. It then builds fields
 * and photo roles through the shared helpers Felder, Text and Optional. Content errors raise
 * FormatException, and a short hash of the text becomes the check value that Stand shows next to
 * the schema version.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace BribeRio.FotoReport.Kern.Vorlagen;

/// <summary>
/// Vorlagenbeschreibungen als Daten.
/// Eine neue Vorlage entsteht durch einen Eintrag im Katalog, nicht durch eine
/// neue Funktion: die eingebettete Standardliste und eigene Vorlagen (gleiche Form).
/// </summary>
public sealed class VorlagenKatalog
{
    /// <summary>
    /// The first access to Standard reads and parses the embedded resource. Later accesses reuse
    /// the same instance.
    /// </summary>
    private static readonly Lazy<VorlagenKatalog> _standard = new(LadeEingebettet);

    /// <summary>Der mit der Anwendung ausgelieferte Katalog.</summary>
    public static VorlagenKatalog Standard => _standard.Value;

    public required string SchemaVersion { get; init; }
    public required IReadOnlyList<Feld> Berichtsfelder { get; init; }
    public required IReadOnlyDictionary<Layout, string> Layouts { get; init; }
    public required IReadOnlyList<Vorlage> Vorlagen { get; init; }
    public required IReadOnlyList<string> Hinweise { get; init; }
    /// <summary>
    /// Holds the first eight lowercase hex digits of a SHA-256 hash over the catalog text, as
    /// computed at the end of Lesen.
    /// </summary>
    public required string Pruefwert { get; init; }

    /// <summary>
    /// Vorlagen der Kernfamilie.
    /// </summary>
    public static readonly IReadOnlyList<string> Kernvorlagen =
        ["einsatz", "vorher_nachher", "reparatur", "transportschaden", "maengel", "kanalreinigung"];

    /// <summary>
    /// Uses an exact, case-sensitive match against the list, so "Einsatz" is not a core template.
    /// </summary>
    public static bool IstKernvorlage(string id) => Kernvorlagen.Contains(id);

    private static VorlagenKatalog LadeEingebettet()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // The manifest name must match exactly. A missing resource throws
        // InvalidOperationException, not FormatException.
        using var stream = assembly.GetManifestResourceStream("vorlagen.json")
            ?? throw new InvalidOperationException("Der eingebettete Vorlagenkatalog fehlt.");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return Lesen(reader.ReadToEnd());
    }

    /// <summary>Liest einen Katalog aus seinem JSON-Text.</summary>
    public static VorlagenKatalog Lesen(string json)
    {
        // Comments in the JSON are skipped. Malformed JSON throws a JsonException before any
        // checks run.
        using var dokument = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
        var wurzel = dokument.RootElement;
        var version = Text(wurzel, "schemaVersion");
        // The version is compared as an exact string, so "0.10" is rejected as well.
        if (version != "0.1")
        {
            throw new FormatException($"Vorlagenkatalog im Schema {version} wird nicht unterstützt (erwartet 0.1).");
        }

        var layouts = new Dictionary<Layout, string>();
        foreach (var eintrag in wurzel.GetProperty("layouts").EnumerateObject())
        {
            // A null value is stored as an empty description. A repeated layout name overwrites
            // the earlier entry.
            layouts[LayoutAus(eintrag.Name)] = eintrag.Value.GetString() ?? "";
        }

        // "Berichtsdaten" only labels the shared fields in error messages. Inside templates, the
        // template id takes this role.
        var berichtsfelder = Felder(wurzel.GetProperty("commonReportFields"), "Berichtsdaten");
        var vorlagen = new List<Vorlage>();
        // Ids are compared ordinally, so "Einsatz" and "einsatz" count as two different templates.
        var gesehen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var v in wurzel.GetProperty("templates").EnumerateArray())
        {
            var id = Text(v, "id");
            if (!gesehen.Add(id))
            {
                throw new FormatException($"Vorlage „{id}“ steht doppelt im Katalog.");
            }

            var layout = LayoutAus(Text(v, "layout"));
            // This check only works because the layouts dictionary is filled before the templates
            // are read.
            if (!layouts.ContainsKey(layout))
            {
                throw new FormatException($"Vorlage „{id}“: Layout ohne Beschreibung.");
            }

            var felder = Felder(v.GetProperty("fields"), id);
            var rollen = new List<Bildrolle>();
            var rollenGesehen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var r in v.GetProperty("photoRoles").EnumerateArray())
            {
                var schluessel = Text(r, "key");
                if (!rollenGesehen.Add(schluessel))
                {
                    throw new FormatException($"Vorlage „{id}“: Bildrolle „{schluessel}“ doppelt.");
                }
                // A missing key throws KeyNotFoundException, and a non-numeric value throws
                // InvalidOperationException. Zero is accepted.
                var mindest = r.GetProperty("minForComplete").GetInt32();
                if (mindest < 0)
                {
                    throw new FormatException($"Vorlage „{id}“: Bildrolle „{schluessel}“ mit negativer Mindestzahl.");
                }
                rollen.Add(new Bildrolle(schluessel, Text(r, "label"), mindest,
                    r.GetProperty("requiredOrReasonIfUnavailable").GetBoolean())
                {
                    Hinweis = Optional(r, "hint"),
                });
            }
            // A template needs at least one photo role, but its field list may be empty.
            if (rollen.Count == 0)
            {
                throw new FormatException($"Vorlage „{id}“ hat keine Bildrolle.");
            }

            vorlagen.Add(new Vorlage(id, Text(v, "group"), Text(v, "name"), Text(v, "purpose"),
                layout, felder, rollen, Text(v, "reviewQuestion")));
        }

        // The notes are optional. Null entries become empty strings.
        var hinweise = wurzel.TryGetProperty("notes", out var n)
            ? n.EnumerateArray().Select(x => x.GetString() ?? "").ToList()
            : new List<string>();

        // CRLF is first turned into LF, so the same file gives the same value under either line
        // ending. Comments and whitespace still count, so reformatting changes the value. Of the
        // 64 hex digits, only the first eight are kept.
        var pruef = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json.Replace("\r\n", "\n"))))[..8].ToLowerInvariant();

        return new VorlagenKatalog
        {
            SchemaVersion = version,
            Berichtsfelder = berichtsfelder,
            Layouts = layouts,
            Vorlagen = vorlagen,
            Hinweise = hinweise,
            Pruefwert = pruef,
        };
    }

    /// <summary>
    /// The wo parameter is only the prefix for error messages, either the template id or
    /// "Berichtsdaten".
    /// </summary>
    private static List<Feld> Felder(JsonElement liste, string wo)
    {
        var felder = new List<Feld>();
        var gesehen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var f in liste.EnumerateArray())
        {
            var schluessel = Text(f, "key");
            if (!gesehen.Add(schluessel))
            {
                throw new FormatException($"{wo}: Feld „{schluessel}“ doppelt.");
            }
            var typ = TypAus(Text(f, "valueType"));
            // A missing or non-array options entry gives an empty list. Null and empty strings are
            // dropped, so ["", "a"] becomes ["a"].
            var optionen = f.TryGetProperty("options", out var o) && o.ValueKind == JsonValueKind.Array
                ? o.EnumerateArray().Select(x => x.GetString() ?? "").Where(x => x.Length > 0).ToList()
                : new List<string>();
            // A choice field whose options are all empty fails here too, because those entries
            // were filtered out above.
            if (typ == Werttyp.Auswahl && optionen.Count == 0)
            {
                throw new FormatException($"{wo}: Auswahlfeld „{schluessel}“ ohne Werte.");
            }
            felder.Add(new Feld(schluessel, Text(f, "label"), typ,
                f.GetProperty("requiredForComplete").GetBoolean())
            {
                Hilfe = Optional(f, "hint"),
                Werte = optionen,
                Vorgabe = Optional(f, "default"),
            });
        }
        return felder;
    }

    /// <summary>
    /// Lists each group once, however many templates share it.
    /// </summary>
    public IEnumerable<string> Bereiche => Vorlagen.Select(v => v.Bereich).Distinct();

    public Vorlage? Finde(string id) => Vorlagen.FirstOrDefault(v => v.Id == id);

    /// <summary>
    /// Unlike Finde, which returns null, a missing id raises an exception here.
    /// </summary>
    public Vorlage Hole(string id) => Finde(id) ?? throw new KeyNotFoundException($"Vorlage „{id}“ gibt es im Katalog nicht.");

    /// <summary>Schemaversion und Prüfwert für die Anzeige.</summary>
    public string Stand => $"{SchemaVersion} · {Pruefwert}";

    private static string Text(JsonElement e, string name)
    {
        // A property that is present but holds null or a number fails just like a missing one.
        if (!e.TryGetProperty(name, out var p) || p.ValueKind != JsonValueKind.String)
        {
            throw new FormatException($"Im Vorlagenkatalog fehlt „{name}“.");
        }
        return p.GetString()!;
    }

    /// <summary>
    /// Returns an empty string when the property is missing or is not a string, so optional text is
    /// never null.
    /// </summary>
    private static string Optional(JsonElement e, string name) =>
        e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() ?? "" : "";

    /// <summary>
    /// TypAus and TypText are inverse to each other for the seven types. Unknown strings fail as a
    /// catalog format error.
    /// </summary>
    public static Werttyp TypAus(string typ) => typ switch
    {
        "text" => Werttyp.Text,
        "date" => Werttyp.Datum,
        "int" => Werttyp.Ganzzahl,
        "decimal" => Werttyp.Dezimal,
        "timecode" => Werttyp.Timecode,
        "longtext" => Werttyp.Langtext,
        "choice" => Werttyp.Auswahl,
        _ => throw new FormatException($"Unbekannter Feldtyp „{typ}“."),
    };

    public static string TypText(Werttyp typ) => typ switch
    {
        Werttyp.Text => "text",
        Werttyp.Datum => "date",
        Werttyp.Ganzzahl => "int",
        Werttyp.Dezimal => "decimal",
        Werttyp.Timecode => "timecode",
        Werttyp.Langtext => "longtext",
        Werttyp.Auswahl => "choice",
        _ => throw new ArgumentOutOfRangeException(nameof(typ)),
    };

    /// <summary>
    /// Values without a display name fall back to the enum member name instead of throwing.
    /// </summary>
    public static string TypName(Werttyp typ) => typ switch
    {
        Werttyp.Text => "Text (eine Zeile)",
        Werttyp.Langtext => "Text (mehrzeilig)",
        Werttyp.Datum => "Datum",
        Werttyp.Ganzzahl => "Ganze Zahl",
        Werttyp.Dezimal => "Zahl mit Komma",
        Werttyp.Timecode => "Timecode",
        Werttyp.Auswahl => "Auswahlliste",
        _ => typ.ToString(),
    };
    public static string LayoutName(Layout l) => l switch
    {
        Layout.Kurz => "Kurzbericht",
        Layout.Paar => "Bildpaar",
        Layout.Chronik => "Chronik",
        Layout.Liste => "Liste",
        Layout.Punkt => "Punkt",
        Layout.Galerie => "Galerie",
        Layout.Plan => "Plan",
        _ => l.ToString(),
    };

    /// <summary>
    /// The strings must be exact and lowercase, so "Kurz" is rejected.
    /// </summary>
    public static Layout LayoutAus(string layout) => layout switch
    {
        "kurz" => Layout.Kurz,
        "paar" => Layout.Paar,
        "chronik" => Layout.Chronik,
        "liste" => Layout.Liste,
        "punkt" => Layout.Punkt,
        "galerie" => Layout.Galerie,
        "plan" => Layout.Plan,
        _ => throw new FormatException($"Unbekanntes Layout „{layout}“."),
    };
    /// <summary>
    /// Lowercasing the enum name gives, for example, "galerie" for Layout.Galerie. This round-trips
    /// with LayoutAus for the seven layouts handled there.
    /// </summary>
    public static string LayoutText(Layout layout) => layout.ToString().ToLowerInvariant();
}
