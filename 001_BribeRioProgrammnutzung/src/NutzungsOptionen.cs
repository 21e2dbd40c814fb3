using System;
using System.Linq;
using System.Reflection;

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
    /// <remarks>
    /// Vorgabe ist der Metadaten-Eintrag <c>Nutzungsadresse</c> des gestarteten Programms, den der
    /// Build aus der MSBuild-Eigenschaft gleichen Namens setzt.
    /// </remarks>
    public Uri? Adresse { get; init; } = AdresseDesProgramms();

    // An empty or relative value counts as no address, so a build without the property never sends.
    private static Uri? AdresseDesProgramms()
    {
        var wert = Assembly.GetEntryAssembly()?.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "Nutzungsadresse")?.Value;
        return Uri.TryCreate(wert, UriKind.Absolute, out var adresse) ? adresse : null;
    }
}
