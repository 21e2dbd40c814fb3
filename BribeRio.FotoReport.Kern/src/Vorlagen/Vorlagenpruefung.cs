namespace BribeRio.FotoReport.Kern.Vorlagen;

/// <summary>Ergebnis von <see cref="EigeneVorlagen.Pruefe"/>: Fehler sperren das Speichern, Hinweise nicht.</summary>
public sealed record Vorlagenpruefung(IReadOnlyList<string> Fehler, IReadOnlyList<string> Hinweise)
{
    public bool Gueltig => Fehler.Count == 0;
}
