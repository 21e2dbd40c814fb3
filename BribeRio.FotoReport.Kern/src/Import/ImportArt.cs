namespace BribeRio.FotoReport.Kern.Import;

// ---------------------------------------------------------------
// Eignungsprüfung beim Import
// ---------------------------------------------------------------

public enum ImportArt
{
    /// <summary>
    /// Zero, so an unset ImportArt reads as Uebernommen.
    /// </summary>
    Uebernommen = 0,

    /// <summary>Gleicher Name, anderer Inhalt.</summary>
    GleicherNameAndererInhalt = 1,

    /// <summary>Gleiche Prüfsumme → Duplikat.</summary>
    Dublette = 2,

    Unlesbar = 3,

    FormatFolgt = 4,

    Uebersprungen = 5,
}
