namespace BribeRio.FotoReport.Kern.Bericht;


/// <summary>
/// Sätze und Absätze (z.B. für minimale Sätze/ Seitenumbruch)
/// </summary>
public sealed record Satzeintrag (
    int Seite, 
    string Art, 
    string Kennung, 
    double Y, 
    double Hoehe,
    double X = 0, 
    double Breite = 0, 
    string Punkt = "");
