using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BribeRio.FotoReport.Kern.Vorlagen;

/// <summary>Die eigenen Vorlagen des Kunden als Dateien – eine je Vorlage.</summary>
public sealed class EigeneVorlagen
{
    public const string Endung = ".frvorlage";
    public const string Art = "BribeRio FotoReport – eigene Vorlage";

    public EigeneVorlagen(string ordner) => Ordner = ordner;

    /// <summary>Der Ordner der eigenen Vorlagen (vom Aufrufer bestimmt).</summary>
    public string Ordner { get; }

    public string Pfad(string id)
    {
        if (!IstDateiname(id))
            throw new ArgumentException("Die Kennung „" + id + "“ taugt nicht als Dateiname.", nameof(id));
        return Path.Combine(Ordner, id + Endung);
    }

    /// <summary>Eine Kennung wird Teil des Dateinamens – sie darf daher keinen Pfad enthalten.</summary>
    private static bool IstDateiname(string? id)
        => !string.IsNullOrEmpty(id)
           && id.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
           && id.IndexOf(Path.DirectorySeparatorChar) < 0
           && id.IndexOf(Path.AltDirectorySeparatorChar) < 0;

    /// <summary>Lädt die eigenen Vorlagen. Eine beschädigte oder doppelt gekennzeichnete Datei wird
    /// übersprungen – alle anderen bleiben ladbar. Was übersprungen wurde, steht in
    /// <paramref name="fehler"/>.</summary>
    public List<Vorlage> Laden(List<string>? fehler = null)
    {
        var gefunden = new List<Vorlage>();
        if (!Directory.Exists(Ordner))
            return gefunden;
        // Files are read in case-insensitive name order, so when two files share an id, the one
        // whose file name sorts first is kept.
        foreach (var datei in Directory.EnumerateFiles(Ordner, "*" + Endung).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                var vorlage = Lesen(File.ReadAllText(datei, Encoding.UTF8));
                // Ids are compared ordinally, so ids that differ only in case both load.
                if (gefunden.Any(x => x.Id == vorlage.Id))
                {
                    fehler?.Add(Path.GetFileName(datei) + ": Kennung „" + vorlage.Id + "“ doppelt, übersprungen");
                    continue;
                }
                gefunden.Add(vorlage);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or FormatException or InvalidOperationException or NullReferenceException or KeyNotFoundException)
            {
                fehler?.Add(Path.GetFileName(datei) + ": " + ex.Message);
            }
        }
        // The caller gets the templates sorted by Bereich and Name, not in file order.
        return gefunden
            .OrderBy(v => v.Bereich, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(v => v.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>Speichert eine eigene Vorlage. Eignet sich auch nur zum Anlegen – das Ergebnis trägt
    /// immer das Kennzeichen eigene Vorlage und eine neue Fassung.</summary>
    public Vorlage Speichern(Vorlage v)
    {
        var fehler = Pruefe(v);
        if (!fehler.Gueltig)
            throw new InvalidOperationException("Die Vorlage ist nicht gültig: " + string.Join(" ", fehler.Fehler));
        // Every save raises the Fassung by one, with a floor of 1. For example, Fassung 0 becomes
        // 1 and 3 becomes 4, while -5 becomes 1.
        var gespeichert = v with { Eigene = true, Fassung = Math.Max(1, v.Fassung + 1) };
        Directory.CreateDirectory(Ordner);
        var pfad = Pfad(gespeichert.Id);
        // Über eine Zwischendatei schreiben: bei Absturz und Stecker gibt es keine halb geschriebene.
        var zwischen = pfad + ".tmp";
        // The ".tmp" suffix puts the temporary file outside the "*.frvorlage" search in Laden, so
        // a leftover one is never loaded.
        File.WriteAllText(zwischen, Schreiben(gespeichert), new UTF8Encoding(false));
        // Moving with overwrite replaces the previous file of this id in one step.
        File.Move(zwischen, pfad, true);
        return gespeichert;
    }

    /// <summary>Löscht eine eigene Vorlage (sie wandert in den Ordner „Gelöscht“ der Ablage).</summary>
    public void Loeschen(string id)
    {
        var pfad = Pfad(id);
        if (!File.Exists(pfad))
            return;
        // The trash is a subfolder, and Laden only searches the top folder, so deleted templates
        // are not loaded again.
        var papierkorb = Path.Combine(Ordner, "Gelöscht");
        Directory.CreateDirectory(papierkorb);
        // The trash name is only precise to the second. Deleting the same id twice within one
        // second replaces the earlier trash copy.
        var ziel = Path.Combine(papierkorb, $"{id} {DateTime.Now:yyyy-MM-dd HHmmss}{Endung}");
        File.Move(pfad, ziel, true);
    }

    /// <summary>Importiert eine Vorlage aus einer Datei. Kennt sie den Arbeitsplatz schon, bekommt die
    /// Kopie eine neue Kennung – so werden Vorlagen auch von Rechner zu Rechner weitergegeben, ohne
    /// etwas zu überschreiben.</summary>
    public Vorlage Importieren(string datei, IEnumerable<string> vorhandeneIds)
    {
        var v = Lesen(File.ReadAllText(datei, Encoding.UTF8));
        var belegt = vorhandeneIds.ToHashSet(StringComparer.Ordinal);
        // Built-in catalogue ids also count as taken, so an import can never stand in for a
        // supplied template.
        if (belegt.Contains(v.Id) || VorlagenKatalog.Standard.Finde(v.Id) is not null)
            v = v with { Id = NeueId() };
        // With Fassung 0, the import is stored as Fassung 1.
        return Speichern(v with { Fassung = 0 });
    }

    /// <summary>Schreibt eine Vorlage als .frvorlage (Export für die Weitergabe).</summary>
    public static void Exportieren(Vorlage v, string datei)
        => File.WriteAllText(datei, Schreiben(v), new UTF8Encoding(false));

    /// <summary>Die Vorlage als .frvorlage-Text (der Roundtrip dafür: <see cref="Lesen"/>).</summary>
    public static string Schreiben(Vorlage v)
    {
        var json = new JsonObject
        {
            ["schemaVersion"] = "0.1",
            ["kind"] = Art,
            ["language"] = "de-DE",
            ["saved"] = DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture),
            ["commonReportFields"] = VorlagenJson.FelderJson(v.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder),
            ["template"] = VorlagenJson.VorlageJson(v with { Eigene = true }),
        };
        if (v.Gestaltung is { } g)
            json["design"] = JsonNode.Parse(g.AlsJson(true));
        return json.ToJsonString(VorlagenJson.Eingerueckt);
    }

    /// <summary>Liest eine Vorlagendatei. Wirft <see cref="FormatException"/> bei einer Datei, die
    /// keine vollständige Vorlage ist – eine beschädigte Datei nimmt ihren Platz nicht ein.</summary>
    public static Vorlage Lesen(string json)
    {
        Vorlage vorlage;
        try
        {
            // Comments in the file are allowed and ignored.
            if (JsonNode.Parse(json, documentOptions: new() { CommentHandling = JsonCommentHandling.Skip })?.AsObject() is not { } daten)
                throw new FormatException("Die Datei enthält keine Vorlage.");
            // Only the exact string "0.1" is accepted. A missing schemaVersion reads as null and
            // is rejected.
            if ((string?)daten["schemaVersion"] != "0.1")
                throw new FormatException("Die Vorlage hat ein unbekanntes Format.");
            if (daten["template"] is not JsonObject teil)
                throw new FormatException("Die Datei enthält keine Vorlage.");
            var felder = daten["commonReportFields"] is JsonArray f ? VorlagenJson.FelderAus(f) : null;
            var design = daten["design"] is JsonObject g ? Modell.Berichtsgestaltung.AusJson(g.ToJsonString()) : null;
            // The file cannot clear the Eigene flag, because every loaded template counts as the
            // customer's own.
            vorlage = VorlagenJson.VorlageAus(teil, felder, design) with { Eigene = true };
        }
        catch (Exception ex) when (ex is NullReferenceException or InvalidOperationException or KeyNotFoundException or ArgumentException)
        {
            // Datei weicht vom Format ab – immer denselben Ausgang.
            throw new FormatException("Die Datei ist keine vollständige FotoReport-Vorlage.", ex);
        }
        // Validation failures are also a FormatException, so Laden skips such a file the same way
        // as broken JSON.
        var fehler = Pruefe(vorlage);
        if (!fehler.Gueltig)
            throw new FormatException("Die Vorlage ist unvollständig: " + string.Join(" ", fehler.Fehler));
        return vorlage;
    }

    /// <summary>Der Stand einer Vorlage – lesbar für den Berichtsfuß und den Berichtslauf. Bleibt er
    /// über zwei Ausführungen gleich, wurde die Vorlage dazwischen nicht verändert.</summary>
    public static string Stand(Vorlage v)
    {
        // The "saved" timestamp is not part of the hash, so the same content gives the same
        // fingerprint however often it is saved.
        var inhalt = new JsonObject
        {
            ["commonReportFields"] = VorlagenJson.FelderJson(v.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder),
            ["template"] = VorlagenJson.VorlageJson(v with { Eigene = true }),
        };
        // The fingerprint is the first 8 hex digits of the SHA-256, which is 4 bytes. Null
        // Berichtsfelder hash the same as the catalogue defaults they fall back to.
        var kurz = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(inhalt.ToJsonString()))).Substring(0, 8);
        return $"Eigene Vorlage · Fassung {Math.Max(1, v.Fassung)} · {kurz}";
    }

    /// <summary>
    /// The id takes 10 hex digits of a GUID, for example "eigen-" followed by ten characters from
    /// 0–9a–f. That is 40 random bits.
    /// </summary>
    public static string NeueId() => "eigen-" + Guid.NewGuid().ToString("N").Substring(0, 10);

    /// <summary>Eine neue, leere Vorlage – der Ausgangspunkt fürs Anlegen ohne Probe.</summary>
    public static Vorlage Leer(string name = "Neue Vorlage") => new(
        NeueId(), "Eigene Vorlagen", name, "", Layout.Punkt,
        new[] { new Feld("beschreibung", "Beschreibung", Werttyp.Langtext, true) },
        new[] { new Bildrolle("ubersicht", "Übersicht", 1, true), new Bildrolle("detail", "Detail", 0, false) },
        "Sind alle Angaben geprüft?")
    { Eigene = true, Berichtsfelder = VorlagenKatalog.Standard.Berichtsfelder, Gestaltung = new() };

    /// <summary>Eine Kopie einer Vorlage aus dem Katalog – der übliche Weg, eigene Angaben zu treffen,
    /// ohne die mitgelieferte Vorlage zu verändern.</summary>
    public static Vorlage KopieVon(Vorlage quelle, string? name = null) => quelle with
    {
        Id = NeueId(),
        Name = name ?? quelle.Name + " (eigene)",
        Bereich = quelle.Eigene ? quelle.Bereich : "Eigene Vorlagen",
        Eigene = true,
        Fassung = 0,
        Berichtsfelder = quelle.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder,
        Gestaltung = quelle.Gestaltung?.Kopie() ?? new(),
    };

    /// <summary>Die Fest­eingabefelder, die jeder Bericht braucht – lassen sich nicht abwählen.</summary>
    public static readonly IReadOnlyList<string> FesteBerichtsfelder
        = new[] { "berichtsnummer", "titel", "version" };

    /// <summary>Macht aus einer Bezeichnung einen Angabe-Schlüssel: klein, ohne Umlaute, ohne Leer- und
    /// Sonderzeichen. Dieselbe Bezeichnung ergibt immer denselben Schlüssel – auf jedem Rechner.
    /// Vorhandene Schlüssel werden ausgelassen und notfalls mit einer Zahl verlängert.</summary>
    public static string Schluessel(string bezeichnung, IEnumerable<string> vorhanden)
    {
        var grund = new StringBuilder();
        // Lowercasing comes first so that 'Ä' also becomes "ae". For example, "Länge (m)" gives
        // "laenge_m".
        foreach (var zeichen in (bezeichnung ?? "").Trim().ToLowerInvariant())
        {
            switch (zeichen)
            {
                case 'ä': grund.Append("ae"); continue;
                case 'ö': grund.Append("oe"); continue;
                case 'ü': grund.Append("ue"); continue;
                case 'ß': grund.Append("ss"); continue;
            }
            // Only ASCII letters and digits are kept. Any other character, including 'é', becomes
            // a single separator.
            if (zeichen is >= 'a' and <= 'z' or >= '0' and <= '9')
                grund.Append(zeichen);
            else if (grund.Length > 0 && grund[^1] != '_')
                grund.Append('_');
        }
        var basis = grund.ToString().Trim('_');
        if (basis.Length == 0)
            basis = "feld";
        // A key must not start with a digit, so "2. Etage" becomes "f_2_etage".
        if (char.IsDigit(basis[0]))
            basis = "f_" + basis;
        // The cut happens after the prefix is added. A numeric suffix can take the key past 40
        // characters.
        if (basis.Length > 40)
            basis = basis.Substring(0, 40).TrimEnd('_');
        var belegt = vorhanden.ToHashSet(StringComparer.Ordinal);
        var kandidat = basis;
        var zaehler = 2;
        // The check is ordinal and case-sensitive. For example, if "feld" and "feld_2" are taken,
        // the result is "feld_3".
        while (belegt.Contains(kandidat))
            kandidat = $"{basis}_{zaehler++}";
        return kandidat;
    }

    /// <summary>Prüft eine Vorlage, bevor sie gespeichert oder benutzt wird. Fehler sperren, Hinweise
    /// nicht – so sieht man eine leere Rolle, ohne sie speichern zu müssen.</summary>
    public static Vorlagenpruefung Pruefe(Vorlage v)
    {
        var fehler = new List<string>();
        var hinweise = new List<string>();
        if (string.IsNullOrWhiteSpace(v.Name))
            fehler.Add("Die Vorlage braucht einen Namen.");
        if (string.IsNullOrWhiteSpace(v.Id))
            fehler.Add("Die Vorlage hat keine Kennung.");
        else if (!IstDateiname(v.Id))
            fehler.Add("Die Kennung der Vorlage enthält Zeichen, die in einem Dateinamen nicht stehen dürfen.");
        if (string.IsNullOrWhiteSpace(v.Bereich))
            hinweise.Add("Ohne Bereich steht die Vorlage unter „Eigene Vorlagen“.");
        if (string.IsNullOrWhiteSpace(v.Abschlussfrage))
            fehler.Add("Die Abschlussfrage fehlt (sie wird vor der Ausgabe bestätigt).");
        PruefeFelder(v.Felder, "Angabe je Punkt", fehler);
        if (v.Felder.Count == 0)
            hinweise.Add("Ohne Angaben je Punkt hat ein Punkt nur Titel und Fotos.");
        if (v.Rollen.Count == 0)
            fehler.Add("Die Vorlage braucht mindestens eine Aufnahme (Bildrolle).");
        if (!v.Rollen.Any(r => r.Pflicht))
            hinweise.Add("Keine Aufnahme ist Pflicht – ein Punkt gilt dann auch ohne Foto als vollständig.");
        var schluessel = new HashSet<string>(StringComparer.Ordinal);
        foreach (var rolle in v.Rollen)
        {
            if (string.IsNullOrWhiteSpace(rolle.Bezeichnung))
                fehler.Add("Eine Aufnahme hat keine Bezeichnung.");
            // A blank key is reported without entering the set. A key that is already present
            // makes Add return false.
            if (string.IsNullOrWhiteSpace(rolle.Schluessel) || !schluessel.Add(rolle.Schluessel))
                fehler.Add($"Aufnahme „{rolle.Bezeichnung}“: Schlüssel fehlt oder doppelt.");
            if (rolle.Mindestens is < 0 or > 20)
                fehler.Add($"Aufnahme „{rolle.Bezeichnung}“: Mindestanzahl 0 bis 20.");
        }
        // Labels count as duplicates after trimming and ignoring case. Blank labels are left out
        // here because the check above already reports them.
        foreach (var gruppe in v.Rollen.GroupBy(r => r.Bezeichnung.Trim(), StringComparer.CurrentCultureIgnoreCase)
                                       .Where(g => g.Count() > 1 && g.Key.Length > 0))
        {
            fehler.Add($"Die Aufnahme „{gruppe.Key}“ steht doppelt.");
        }
        if (v.Layout == Layout.Paar && v.Rollen.Count < 2)
            hinweise.Add("Das Layout „Bildpaar“ stellt die ersten beiden Aufnahmen nebeneinander – mit nur einer Aufnahme wirkt es wie eine Galerie.");
        // Null Berichtsfelder are checked as the catalogue defaults, which are what Schreiben
        // writes in that case.
        var berichtsfelder = v.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder;
        PruefeFelder(berichtsfelder, "Berichtsangabe", fehler);
        foreach (var fest in FesteBerichtsfelder)
            if (!berichtsfelder.Any(f => f.Schluessel == fest))
                fehler.Add($"Die Berichtsangabe „{fest}“ fehlt (Titel, Berichtsnummer und Version braucht jeder Bericht).");
        return new(fehler, hinweise);
    }

    /// <summary>Gleiche Regeln für Angaben je Punkt und für Berichtsangaben.</summary>
    private static void PruefeFelder(IReadOnlyList<Feld> felder, string was, List<string> fehler)
    {
        var schluessel = new HashSet<string>(StringComparer.Ordinal);
        foreach (var feld in felder)
        {
            // The key is only used as the display name when the label is empty. A whitespace-only
            // label is kept as it is.
            var bezeichnung = feld.Bezeichnung.Length > 0 ? feld.Bezeichnung : feld.Schluessel;
            if (string.IsNullOrWhiteSpace(feld.Bezeichnung))
                fehler.Add($"Eine {was} hat keine Bezeichnung.");
            if (string.IsNullOrWhiteSpace(feld.Schluessel) || !schluessel.Add(feld.Schluessel))
                fehler.Add($"{was} „{bezeichnung}“: Schlüssel fehlt oder doppelt.");
            if (feld.Typ == Werttyp.Auswahl && feld.Werte.Count == 0)
                fehler.Add($"{was} „{bezeichnung}“: Die Auswahlliste braucht mindestens einen Wert.");
            // Choice values that differ only in case count as duplicates.
            if (feld.Werte.Distinct(StringComparer.CurrentCultureIgnoreCase).Count() != feld.Werte.Count)
                fehler.Add($"{was} „{bezeichnung}“: Ein Auswahlwert steht doppelt.");
            if (feld.Vorgabe.Length > 0 && !Modell.Feldwerte.IstGueltig(feld, feld.Vorgabe))
                fehler.Add($"{was} „{bezeichnung}“: Der Vorgabewert „{feld.Vorgabe}“ passt nicht zum Typ oder zur Auswahl.");
        }
        foreach (var gruppe in felder.GroupBy(f => f.Bezeichnung.Trim(), StringComparer.CurrentCultureIgnoreCase)
                                     .Where(g => g.Count() > 1 && g.Key.Length > 0))
        {
            fehler.Add($"Die {was} „{gruppe.Key}“ steht doppelt.");
        }
    }
}
