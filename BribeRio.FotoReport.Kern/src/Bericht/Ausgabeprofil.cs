/*
 * Defines output profiles, each with a key, a display name, DPI, quality and pixel-limit values,
 * and a key lookup that falls back to the e-mail profile.
 */
namespace BribeRio.FotoReport.Kern.Bericht;

public sealed record Ausgabeprofil(string Schluessel, string Name, double Dpi, int Qualitaet, int MaxPixel)
{
    public static readonly Ausgabeprofil EMail = new("email", "E-Mail", 150, 72, 2000);
    public static readonly Ausgabeprofil Druck = new("druck", "Druck", 220, 88, 3600);
    public static readonly IReadOnlyList<Ausgabeprofil> Alle = new Ausgabeprofil[] { EMail, Druck };

    /// <summary>
    /// A key that matches no profile in Alle, including null, returns EMail.
    /// </summary>
    public static Ausgabeprofil Aus(string schluessel)
        => Alle.FirstOrDefault(a => a.Schluessel == schluessel) ?? EMail;
}
