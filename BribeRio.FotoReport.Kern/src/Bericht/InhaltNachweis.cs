namespace BribeRio.FotoReport.Kern.Bericht;
/// <summary>Der Nachweisstreifen eines Fotos.</summary>
/// <param name="Dateiname">Name der abgelegten Datei.</param>
/// <param name="Importzeit">Zeitpunkt der Ablage.</param>
/// <param name="Kamerazeit">Aufnahmezeit der Kamera, falls vorhanden.</param>
/// <param name="Kamera">Kamera und Objektiv.</param>
/// <param name="Sha256">Prüfsumme des Originals.</param>
/// <param name="HatteOrtsdaten">Ob die Ausgangsdatei Standortdaten trug.</param>
/// <param name="OriginalUnveraendert">Ob das Original unverändert bestätigt ist.</param>
public sealed record InhaltNachweis(
    string Dateiname,
    string Importzeit,
    string Kamerazeit,
    string Kamera,
    string Sha256,
    bool HatteOrtsdaten,
    bool OriginalUnveraendert);
