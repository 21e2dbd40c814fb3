using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Das Firmenprofil — Logo, Name, Anschrift, Kontakt, Fußzeile, Akzentfarbe.
/// Es liegt als JSON in einem Ordner (firma.json + logo.png/.jpg) und ist bewusst
/// klein gehalten: von Hand lesbar und im Zweifel von Hand editierbar.
/// </summary>
public sealed class Firmenprofil
{
    public string Name { get; set; } = "";
    public string Anschrift { get; set; } = "";
    public string Kontakt { get; set; } = "";
    public string Fusszeile { get; set; } = "";
    /// <summary> Akzentfarbe als "#1E74D2". </summary>
    public string Farbe { get; set; } = "#10233F";
    /// <summary>
    /// The logo is kept out of firma.json and stored as a separate image file.
    /// </summary>
    [JsonIgnore] public byte[]? Logo { get; set; }

    public Firmenprofil Kopie() => new()
    {
        Name = Name, Anschrift = Anschrift, Kontakt = Kontakt,
        Fusszeile = Fusszeile, Farbe = Farbe,
        Logo = Logo is null ? null : (byte[])Logo.Clone(),
    };

    public (byte R, byte G, byte B) FarbeRgb()
    {
        // Leading spaces and the '#' are stripped, so "#1E74D2" and " 1E74D2" both give
        // 30,116,210.
        var hex = (Farbe ?? "").Trim().TrimStart('#');
        if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, null, out var wert))
            return ((byte)(wert >> 16), (byte)(wert >> 8), (byte)wert);
        // Anything that is not exactly six hex digits falls back to 16,35,63, the RGB of the
        // default "#10233F".
        return (16, 35, 63);
    }

    /// <summary> Lädt das Profil aus einem Ordner (firma.json + logo.png/.jpg). </summary>
    public static Firmenprofil Laden(string ordner)
    {
        var p = new Firmenprofil();
        try
        {
            var datei = Path.Combine(ordner, "firma.json");
            if (File.Exists(datei))
                p = JsonSerializer.Deserialize<Firmenprofil>(File.ReadAllText(datei)) ?? p;
            foreach (var n in new[] { "logo.png", "logo.jpg" })
            {
                var l = Path.Combine(ordner, n);
                // If both files exist, the PNG wins.
                if (File.Exists(l)) { p.Logo = File.ReadAllBytes(l); break; }
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Defektes oder gesperrtes Profil → bisher gelesener Stand, speichern bleibt möglich.
        }
        return p;
    }

    public void Speichern(string ordner)
    {
        Directory.CreateDirectory(ordner);
        File.WriteAllText(Path.Combine(ordner, "firma.json"),
            JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        // Both old logo files are removed, so a stale PNG cannot win over a newly saved JPG on the
        // next load.
        foreach (var n in new[] { "logo.png", "logo.jpg" })
        {
            var alt = Path.Combine(ordner, n);
            if (File.Exists(alt)) File.Delete(alt);
        }
        if (Logo is { Length: > 0 })
        {
            // Only the JPEG start marker FF D8 counts; every other format is written under the
            // .png name.
            var jpg = Logo.Length > 3 && Logo[0] == 0xFF && Logo[1] == 0xD8;
            File.WriteAllBytes(Path.Combine(ordner, jpg ? "logo.jpg" : "logo.png"), Logo);
        }
    }
}
