namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>Ein benanntes Feld im Kopf eines Schritts.</summary>
public sealed record InhaltFeld(string Bezeichnung, string Wert);
