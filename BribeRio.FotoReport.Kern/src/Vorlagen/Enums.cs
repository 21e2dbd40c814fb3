/*
 * Declares the Layout and Werttyp enums, each numbered from 0 without gaps, so default(Layout) is
 * Kurz and default(Werttyp) is Text.
 */
namespace BribeRio.FotoReport.Kern.Vorlagen;

// ---------------------------------------------------------------
// Vorlagensystem
// ---------------------------------------------------------------

public enum Layout
{
    Kurz = 0,

    Paar = 1,

    /// <summary>Zeit + Text.</summary>
    Chronik = 2,

    Liste = 3,

    Punkt = 4,

    /// <summary>Bild mit Überschrift und Unterschrift.</summary>
    Galerie = 5,

    Plan = 6
}

public enum Werttyp
{
    Text = 0,
    Datum = 1,
    Ganzzahl = 2,
    Dezimal = 3,
    Timecode = 4,
    Langtext = 5,
    Auswahl = 6
}
