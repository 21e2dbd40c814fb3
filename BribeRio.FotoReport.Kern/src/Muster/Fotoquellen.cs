namespace BribeRio.FotoReport.Kern.Muster;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Ein Eintrag der Fotoquellen-Liste: Herkunft, Urheber und Lizenz eines Musterbilds.
/// </summary>
public sealed record Fotoquelle(
    [property: JsonPropertyName("bereich")] string Bereich,
    [property: JsonPropertyName("datei")] string Datei,
    [property: JsonPropertyName("titel")] string Titel,
    [property: JsonPropertyName("urheber")] string Urheber,
    [property: JsonPropertyName("lizenz")] string Lizenz,
    [property: JsonPropertyName("lizenz_url")] string LizenzUrl,
    [property: JsonPropertyName("seite")] string Seite,
    [property: JsonPropertyName("original")] string Original,
    [property: JsonPropertyName("bearbeitung")] string Bearbeitung)
{
    /// <summary>Bereich und Dateiname ohne Endung.</summary>
    public string Name => Bereich + "/" + Path.GetFileNameWithoutExtension(Datei);

    /// <summary>CC BY verlangt eine Namensnennung, gemeinfreie Bilder nicht; `CC BY-SA` und `CC BY-NC` erfüllen die
    /// Pflicht ebenfalls.</summary>
    public bool MitNamensnennung => Lizenz.StartsWith("CC BY", StringComparison.Ordinal);

    /// <summary>Der Nachweistext unter dem eingefügten Bild: Urheber und Lizenz, sonst „gemeinfrei".</summary>
    public string Nachweis => MitNamensnennung ? "Foto: " + Urheber + ", " + Lizenz : "gemeinfrei";
}

/// <summary>Ein Hinweisschild im Bildmaterial.</summary>
public readonly record struct Schild(Modell.Rechteck Feld, string Text = "", SchildArt Art = SchildArt.Etikett, string? Farbe = null);
