namespace BribeRio.FotoReport.Kern.Pruefung;

// ---------------------------------------------------------------
// Pruefung / Bericht-Vollstaendigkeit
// ---------------------------------------------------------------

public enum LueckenArt
{
    /// <summary>
    /// Zero, so an unset LueckenArt reads as KeinPunkt.
    /// </summary>
    KeinPunkt = 0,

    /// <summary>Nr., Name oder Zeit/Datum fehlt.</summary>
    Berichtsfeld = 1,

    /// <summary>Art oder Zweck fehlt.</summary>
    Punktfeld = 2,

    Bildrolle = 3,

    UngueltigerWert = 4,

    /// <summary>Original-Bilddatei nicht mehr im Bildbestand.</summary>
    OriginalFehlt = 5,

    VerwaisteMarkierung = 6,

    /// <summary>
    /// This is the highest value, 7. A new kind needs 8 or above to leave existing numbers
    /// unchanged.
    /// </summary>
    Abschlussfrage = 7
}
