/*
 * Declares the model enums, each numbered explicitly from 0 without gaps, so each type's default
 * value is its first member, such as A4Hoch.
 */
namespace BribeRio.FotoReport.Kern.Modell;

// ---------------------------------------------------------------
// Modell-Enums.
// ---------------------------------------------------------------

public enum Seitenformat
{
    A4Hoch = 0,
    A4Quer = 1
}

public enum Randbreite
{
    Schmal = 0,
    Normal = 1,
    Breit = 2
}

public enum Schriftgrad
{
    Klein = 0,
    Normal = 1,
    Gross = 2
}

public enum Bildgroesse
{
    /// <summary>
    /// Automatisch takes 0, so Ganz to Viertel run 1 to 4, one above the same names in Zellgroesse.
    /// </summary>
    Automatisch = 0,
    Ganz = 1,
    Halb = 2,
    Drittel = 3,
    Viertel = 4
}

public enum AnmerkungsArt
{
    Pfeil = 0,
    Kreis = 1,
    Rahmen = 2,
    Text = 3,
    Nummer = 4,
    Detail = 5
}

public enum Markierungsfarbe
{
    Rot = 0,
    Gelb = 1,
    Weiss = 2,
    Schwarz = 3,
    Blau = 4
}
