namespace BribeRio.Programmnutzung;

/// <summary>
/// Die Einwilligung dieses Rechners.
/// </summary>
public enum Einwilligung
{
    /// <summary>Noch keine Entscheidung.</summary>
    Offen,
    /// <summary>Der Rechner meldet.</summary>
    Ja,
    /// <summary>Der Rechner meldet nicht.</summary>
    Nein,
}
