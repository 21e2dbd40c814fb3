namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Ein Prüfpunkt im Berichtsinhalt: Nummer, Titel, die
/// Feldwerte, die zugeordneten Bilder, die leeren Felder und die Hinweise der Lücken.
/// </summary>
public sealed record InhaltPunkt(
    string Kennung,
    int Nummer,
    string Titel,
    IReadOnlyList<InhaltFeld> Felder,
    IReadOnlyList<InhaltBild> Bilder,
    IReadOnlyList<InhaltFehlend> Fehlend,
    IReadOnlyList<string> Luecken,
    string? InterneNotiz = null,
    bool NichtFreigegeben = false)
{
    /// <summary>
    /// Neue Seite: im Werte-Ausdruck beginnt der Prüfpunkt auf einer eigenen Seite.
    /// </summary>
    public bool NeueSeite { get; init; }
}
