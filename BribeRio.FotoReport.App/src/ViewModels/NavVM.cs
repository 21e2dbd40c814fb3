namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Das Ziel eines Punkts der Navigation.</summary>
public enum NavZiel
{
    /// <summary>Reine Gruppenüberschrift ohne Ziel.</summary>
    Gruppe,
    /// <summary>Neuer Bericht: wählt den ersten Bereich der Vorlagenansicht.</summary>
    NeuerBericht,
    /// <summary>Ein Bereich der Vorlagenansicht.</summary>
    Bereich,
    /// <summary>Bericht öffnen: die zuletzt geöffneten Berichte.</summary>
    Oeffnen,
    /// <summary>Beispiele: fertige fiktive Berichte zu jeder Vorlage.</summary>
    Beispiele,
    /// <summary>Der offene Bericht.</summary>
    Bericht,
    /// <summary>Vorschau und Ausgabe.</summary>
    Ausgabe,
    /// <summary>
    /// The company profile; choosing it while the profile is already shown does nothing.
    /// </summary>
    Firma,
    /// <summary>Vorlage anlegen oder anpassen: nur vorhanden, solange die Vorlagenbearbeitung offen ist.</summary>
    Vorlage,
}

/// <summary>
/// Ein Punkt der Navigation: ein anklickbarer Eintrag samt Zählwert oder eine reine Gruppenüberschrift.
/// </summary>
public sealed class NavEintrag
{
    public NavEintrag(NavZiel ziel, string titel, string? hinweis = null)
    { Ziel = ziel; Titel = titel; Hinweis = hinweis; }

    public NavZiel Ziel { get; }
    public string Titel { get; set; }
    public string? Hinweis { get; set; }
    /// <summary>
    /// Empty by default; HauptVM fills it with digits in invariant culture.
    /// </summary>
    public string Anzahl { get; set; } = "";
    public BereichEintrag? Bereich { get; set; }

    /// <summary>
    /// Group entries never navigate when selected.
    /// </summary>
    public bool IstGruppe => Ziel == NavZiel.Gruppe;
}
