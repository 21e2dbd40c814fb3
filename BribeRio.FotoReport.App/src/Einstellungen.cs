using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BribeRio.FotoReport.App;

/// <summary>
/// Die Einstellungen des Programms als JSON-Datei (einstellungen.json) im Datenordner: Farbschema,
/// Ausgabeprofil, Navigationsbereich und die zuletzt geöffneten Berichte.
/// </summary>
public sealed class Einstellungen
{
    public const string Dateiname = "einstellungen.json";

    /// <summary>Der Datenordner für Einstellungen, Firmenprofil und eigene Vorlagen; <c>--daten</c> setzt ihn.</summary>
    public static string Ordner { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BribeRio", "FotoReport");

    /// <summary>Vorführ- und Aufnahmeläufe: nichts wird geschrieben, gesendet oder per Dialog gefragt.</summary>
    public static bool NurImSpeicher { get; set; }

    /// <summary>"dark" oder "light"; leer folgt dem Farbschema von Windows.</summary>
    public string Thema { get; set => field = value ?? ""; } = "";

    /// <summary>Schlüssel des zuletzt gewählten Ausgabeprofils.</summary>
    public string Profil { get; set => field = value ?? ""; } = "email";

    public bool Navigationsbereich { get; set; } = true;

    /// <summary>Die Ordner der zuletzt geöffneten Berichte, der neueste zuerst.</summary>
    public List<string> Zuletzt { get; set => field = value ?? []; } = [];

    /// <summary>Der Ordner, in dem neue Berichte angelegt werden.</summary>
    [JsonIgnore]
    public string ProjektordnerAufgeloest => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "BribeRio FotoReport");

    private static string Datei => Path.Combine(Ordner, Dateiname);

    /// <summary>Liest die Einstellungen; eine fehlende oder unlesbare Datei gibt die Vorgaben.</summary>
    public static Einstellungen Laden()
    {
        try
        {
            if (!NurImSpeicher && File.Exists(Datei))
                return JsonSerializer.Deserialize<Einstellungen>(File.ReadAllText(Datei)) ?? new();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            // Unlesbare Einstellungen: mit den Vorgaben weiter, das nächste Speichern ersetzt sie.
        }
        return new();
    }

    /// <summary>Schreibt die Einstellungen, außer im Speicher-Modus; ein Schreibfehler stört das Programm nicht.</summary>
    public void Speichern()
    {
        if (NurImSpeicher)
            return;
        try
        {
            Directory.CreateDirectory(Ordner);
            File.WriteAllText(Datei, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Beim nächsten Speichern wird es erneut versucht.
        }
    }

    /// <summary>Setzt den Bericht an den Anfang der Liste (ohne Doppel, höchstens 20) und speichert.</summary>
    public void MerkeZuletzt(string ordner)
    {
        Zuletzt.RemoveAll(z => string.Equals(z, ordner, StringComparison.OrdinalIgnoreCase));
        Zuletzt.Insert(0, ordner);
        if (Zuletzt.Count > 20)
            Zuletzt.RemoveRange(20, Zuletzt.Count - 20);
        Speichern();
    }
}
