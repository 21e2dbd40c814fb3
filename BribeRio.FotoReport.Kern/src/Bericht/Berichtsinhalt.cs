using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Der Berichtsinhalt ist eine je Prüfung berechnete SICHT
/// aus Stammdaten, Prüfungsdaten, Bibliothek und Bilddaten:
/// Berichtskopf, Prüfpunkte mit ihren Feldern und Bildern, Lücken, Abschlussfrage.
/// </summary>
public sealed record Berichtsinhalt(
    AusgabeArt Art,
    string ArtText,
    string ProfilName,
    string Vorlagenname,
    string Vorlagenstand,
    Layout Layout,
    string Titel,
    string Berichtsnummer,
    string Version,
    IReadOnlyList<InhaltFeld> Kopf,
    IReadOnlyList<InhaltPunkt> Punkte,
    bool Vollstaendig,
    IReadOnlyList<string> Luecken,
    string Abschlussfrage,
    bool AbschlussfrageBestaetigt,
    Firmenprofil Firma,
    DateTimeOffset Zeitpunkt,
    string Programm,
    double Dpi,
    IReadOnlyList<string>? AuszugAus = null)
{
    /// <summary>Berichtsgestaltung aus dem Profil — nur für die Zeichnung.</summary>
    public Berichtsgestaltung Gestaltung { get; init; } = new();

    /// <summary>Deckblattbild; zählt zu den Ableitungen, nicht zu den Bildern der Prüfpunkte.</summary>
    public InhaltBild? Deckblattbild { get; init; }

    /// <summary>Alle Bilder des Berichts in der gedruckten Reihenfolge.</summary>
    public IEnumerable<InhaltBild> AlleBilder => Punkte.SelectMany(p => p.Bilder);

    /// <summary>Alle von diesem Bericht abgeleiteten Dateien: die Bilderseiten plus Deckblatt.</summary>
    public IEnumerable<InhaltBild> AlleAbleitungen =>
        Deckblattbild is null ? AlleBilder : AlleBilder.Append(Deckblattbild);
}
