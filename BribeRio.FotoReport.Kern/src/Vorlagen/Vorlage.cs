using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Vorlagen;

/// <summary>
/// Eine Vorlagenbeschreibung: Angaben, Bildrollen, Layout und Abschlussfrage.
/// </summary>
public sealed record Vorlage(
    string Id,
    string Bereich,
    string Name,
    string Zweck,
    Layout Layout,
    IReadOnlyList<Feld> Felder,
    IReadOnlyList<Bildrolle> Rollen,
    string Abschlussfrage)
{
    /// <summary>
    /// Lesen never sets this, so it stays false.
    /// </summary>
    public bool Eigene { get; init; }
    /// <summary>
    /// Lesen never sets this, so it stays 0.
    /// </summary>
    public int Fassung { get; init; }

    /// <summary>Zusätzliche Berichtsangaben der Vorlage.</summary>
    public IReadOnlyList<Feld>? Berichtsfelder { get; init; }

    /// <summary>Die Berichtsgestaltung der Vorlage.</summary>
    public Berichtsgestaltung? Gestaltung { get; init; }

    /// <summary>Pflichtrollen: für die Bewertung mit „vollständig“.</summary>
    public IEnumerable<Bildrolle> Hauptaufnahmen => Rollen.Where(r => r.Pflicht);

    /// <summary>
    /// Returns the first match. Keys are unique when loaded by Lesen.
    /// </summary>
    public Bildrolle? Rolle(string schluessel) => Rollen.FirstOrDefault(r => r.Schluessel == schluessel);

    /// <summary>
    /// Returns the first match. Keys are unique when loaded by Lesen.
    /// </summary>
    public Feld? FeldMit(string schluessel) => Felder.FirstOrDefault(f => f.Schluessel == schluessel);
}
