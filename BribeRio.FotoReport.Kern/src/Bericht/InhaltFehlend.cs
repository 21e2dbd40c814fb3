namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>Ein fehlender vorgeschriebener Schritt.</summary>
public sealed record InhaltFehlend(string Rolle, string Grund);
