namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Ein einzelnes Feld im Berichtsinhalt: fester Bezeichner, Bezeichnung und Wert.
/// </summary>
public sealed record InhaltFeld(string Kennung, string Bezeichnung, string Wert);
