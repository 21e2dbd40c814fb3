namespace BribeRio.Programmnutzung;

/// <summary>Ausgang eines Sendeversuchs der Programmnutzung.</summary>
public enum MeldeErgebnis
{
    /// <summary>
    /// Numbering follows declaration order; NichtFaellig is zero and the default.
    /// </summary>
    NichtFaellig,
    OhneZustimmung,
    Gesperrt,
    Belegt,
    Angenommen,
    Verworfen,
    SpaeterErneut,
}
