namespace BribeRio.Programmnutzung;

/// <summary>
/// Einstellungen eines <see cref="NutzungsMelder"/>.
/// </summary>
public sealed class NutzungsOptionen
{
    /// <summary>Der Zustand wird nur gelesen: nichts wird geschrieben und nichts gesendet.</summary>
    public bool NurLesen { get; init; }

    /// <summary>Ob ohne Entscheidung (<see cref="Einwilligung.Offen"/>) schon gesendet wird.</summary>
    public bool StandardSenden { get; init; }

    /// <summary>
    /// Wohin die Meldungen gehen. Ohne Adresse ist es eine Entwicklungsfassung, die nie sendet.
    /// </summary>
    public Uri? Adresse { get; init; }
}
