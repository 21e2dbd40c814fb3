/*
 * Converts templates, their fields and their photo roles to and from JSON nodes. Schreiben wraps
 * one template in a document that also holds a schema version, a stand string, a layout
 * description and shared report fields, and writes it indented. Lesen reads the same shape back
 * into a Kopie. The template and the shared fields list use the same field conversion. Layout and
 * value types go through VorlagenKatalog text mappings, and optional attributes are written only
 * when they are non-empty.
 */
namespace BribeRio.FotoReport.Kern.Vorlagen;

using System.Text.Json;
using System.Text.Json.Nodes;

using BribeRio.FotoReport.Kern.Modell;

public static class VorlagenJson
{
    internal static readonly JsonSerializerOptions Eingerueckt = new() { WriteIndented = true };

    public static string Schreiben(
        Vorlage v,
        string stand,
        string layoutBeschreibung,
        IReadOnlyList<Feld> berichtsfelder)
    {
        JsonObject wurzel = new()
        {
            ["schemaVersion"] = "0.1",
            ["stand"] = stand,
            ["layoutDescription"] = layoutBeschreibung,
            ["commonReportFields"] = FelderJson(berichtsfelder),
            ["template"] = VorlageJson(v),
        };
        return wurzel.ToJsonString(Eingerueckt);
    }

    public static Kopie Lesen(string json)
    {
        // Parse and AsObject throw if the text is not a JSON object, and a missing
        // commonReportFields or template fails when AsArray or AsObject is called on it.
        JsonObject wurzel = JsonNode.Parse(json)!.AsObject();
        List<Feld> berichtsfelder = FelderAus(wurzel["commonReportFields"]!.AsArray());
        Vorlage v = VorlageAus(wurzel["template"]!.AsObject());
        // A missing stand or layoutDescription becomes an empty string, and schemaVersion is not
        // checked.
        return new Kopie(
            v,
            (string?)wurzel["stand"] ?? "",
            (string?)wurzel["layoutDescription"] ?? "",
            berichtsfelder);
    }

    public static JsonObject VorlageJson(Vorlage v)
    {
        JsonObject o = new()
        {
            ["id"] = v.Id,
            ["group"] = v.Bereich,
            ["name"] = v.Name,
            ["purpose"] = v.Zweck,
            ["layout"] = VorlagenKatalog.LayoutText(v.Layout),
            ["fields"] = FelderJson(v.Felder),
            ["photoRoles"] = RollenJson(v.Rollen),
            ["reviewQuestion"] = v.Abschlussfrage,
        };
        // For a template that is not custom, the custom and version keys are omitted, and
        // VorlageAus reads their absence as false and 0.
        if (v.Eigene)
        {
            o["custom"] = true;
            o["version"] = v.Fassung;
        }
        return o;
    }

    /// <summary>
    /// The fields and photoRoles keys must be present because AsArray is called on them. The string
    /// properties get no empty-string fallback here, unlike in FelderAus. Berichtsfelder and
    /// Gestaltung are not stored in the JSON, so they come only from the optional arguments.
    /// </summary>
    public static Vorlage VorlageAus(
        JsonObject t,
        IReadOnlyList<Feld>? berichtsfelder = null,
        Berichtsgestaltung? gestaltung = null) => new(
        (string)t["id"]!,
        (string)t["group"]!,
        (string)t["name"]!,
        (string)t["purpose"]!,
        VorlagenKatalog.LayoutAus((string?)t["layout"]),
        FelderAus(t["fields"]!.AsArray()),
        RollenAus(t["photoRoles"]!.AsArray()),
        (string)t["reviewQuestion"]!)
    {
        Eigene = (bool?)t["custom"] ?? false,
        Fassung = (int?)t["version"] ?? 0,
        Berichtsfelder = berichtsfelder,
        Gestaltung = gestaltung,
    };

    public static JsonArray FelderJson(IEnumerable<Feld> felder) =>
        new([.. felder.Select(f =>
        {
            JsonObject o = new()
            {
                ["key"] = f.Schluessel,
                ["label"] = f.Bezeichnung,
                ["valueType"] = VorlagenKatalog.TypText(f.Typ),
                ["requiredForComplete"] = f.Pflicht,
            };
            // The hint, options and default keys are left out when empty, and FelderAus turns
            // their absence back into empty values.
            if (f.Hilfe.Length > 0)
                o["hint"] = f.Hilfe;
            if (f.Werte.Count > 0)
                o["options"] = new JsonArray([.. f.Werte.Select(w => JsonValue.Create(w))]);
            if (f.Vorgabe.Length > 0)
                o["default"] = f.Vorgabe;
            return o;
        })]);

    /// <summary>
    /// Every key is optional on read: a missing string becomes empty and a missing
    /// requiredForComplete becomes false.
    /// </summary>
    public static List<Feld> FelderAus(JsonArray a) =>
        a.Select(f => new Feld(
            (string?)f!["key"] ?? "",
            (string?)f["label"] ?? "",
            VorlagenKatalog.TypAus((string?)f["valueType"]),
            (bool?)f["requiredForComplete"] ?? false)
        {
            // In the options list, null or empty entries are dropped, so ["a", "", null] reads
            // back as ["a"].
            Hilfe = (string?)f["hint"] ?? "",
            Werte = f["options"] is JsonArray opts
                ? [.. opts.Select(x => (string?)x ?? "").Where(x => x.Length > 0)]
                : [],
            Vorgabe = (string?)f["default"] ?? "",
        }).ToList();

    public sealed record Kopie(
        Vorlage Vorlage,
        string Stand,
        string LayoutBeschreibung,
        IReadOnlyList<Feld> Berichtsfelder);

    public static JsonArray RollenJson(IEnumerable<Bildrolle> rollen) =>
        new([.. rollen.Select(r =>
        {
            JsonObject o = new()
            {
                ["key"] = r.Schluessel,
                ["label"] = r.Bezeichnung,
                ["minForComplete"] = r.Mindestens,
                ["requiredOrReasonIfUnavailable"] = r.PflichtOderGrund,
            };
            if (r.Hinweis.Length > 0)
                o["hint"] = r.Hinweis;
            return o;
        })]);

    /// <summary>
    /// key, label, minForComplete and requiredOrReasonIfUnavailable are cast directly without
    /// defaults, so only hint is optional.
    /// </summary>
    public static List<Bildrolle> RollenAus(JsonArray a) =>
        a.Select(r => new Bildrolle(
            (string)r!["key"]!,
            (string)r["label"]!,
            (int)r["minForComplete"]!,
            (bool)r["requiredOrReasonIfUnavailable"]!)
        {
            Hinweis = (string?)r["hint"] ?? "",
        }).ToList();
}
