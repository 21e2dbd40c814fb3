namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>Was soll erzeugt werden, mit welchem Ziel, von wem.</summary>
/// <param name="Art">Kundenbericht, interner Bericht oder Auszug.</param>
/// <param name="Profil">Inhalt, Aufbau und Form.</param>
/// <param name="Firma">Firmendaten.</param>
/// <param name="Auswahl">Welche Schritte — leer heißt alle freigegebenen.</param>
/// <param name="AlsUnvollstaendigBestaetigt">
/// Der Auftraggeber hat sich zum Export als Unvollständig entschieden.
/// </param>
public sealed record Berichtsauftrag(
    AusgabeArt Art,
    Ausgabeprofil Profil,
    Firmenprofil Firma,
    IReadOnlyCollection<Guid>? Auswahl = null,
    bool AlsUnvollstaendigBestaetigt = false)
{
    /// <summary>Zeitpunkt der Auslösung.</summary>
    public DateTimeOffset Zeitpunkt { get; init; } = DateTimeOffset.Now;

    /// <summary>Der Bericht geht nach außen.</summary>
    public bool IstExtern => Art != AusgabeArt.Intern;

    /// <summary>Anzeigename der Ausgabeart.</summary>
    public string ArtText => Art switch
    {
        AusgabeArt.Kunde => "Kundenbericht",
        AusgabeArt.Intern => "Interner Bericht",
        _ => "Auszug",
    };
}
