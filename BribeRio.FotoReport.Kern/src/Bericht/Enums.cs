namespace BribeRio.FotoReport.Kern.Bericht;

// ---------------------------------------------------------------
// Bericht- und Seitenpakete
// ---------------------------------------------------------------

public enum AusgabeArt
{
    /// <summary>
    /// Zero, so an unset AusgabeArt reads as Kunde.
    /// </summary>
    Kunde = 0,

    Intern = 1,

    /// <summary>Auszug: nur gewählte Fotoseiten.</summary>
    Auszug = 2,
}

public enum Zellgroesse
{
    /// <summary>
    /// Bildgroesse.Ganz is 1, not 0, so never cast between the two enums by number.
    /// </summary>
    Ganz = 0,

    /// <summary>50 %</summary>
    Halb = 1,

    /// <summary>33 %</summary>
    Drittel = 2,

    /// <summary>25 %</summary>
    Viertel = 3,
}
