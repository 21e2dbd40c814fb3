using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Die Satzspiegel-Maße in Punkt (1 pt = 1/72"). Aus diesen Maßen leitet die
/// Berechnung die Render-Pixel ab, damit ein Bild im Bericht so groß steht,
/// wie der Satzspiegel es vorsieht.
/// </summary>
public static class Satzmasse
{
    /// <summary>
    /// A4 at 72 pt per inch: 210 mm / 25.4 × 72 = 595.2756 pt wide, 297 mm gives 841.8898 pt high.
    /// </summary>
    public const double SeiteBreite = 595.2756;   // A4 hoch
    public const double SeiteHoehe = 841.8898;
    public const double Rand = 48, Oben = 40, Unten = 58, Spalt = 12;
    public const double GrossHoehe = 250, HalbHoehe = 190, DrittelHoehe = 124;

    /// <summary>
    /// Example: 595.2756 − 2 × 48 = 499.2756 pt; half is (499.2756 − 12) / 2 = 243.6378, third
    /// (499.2756 − 24) / 3 = 158.4252.
    /// </summary>
    public static double Inhaltsbreite => SeiteBreite - 2 * Rand;
    public static double Halbbreite => (Inhaltsbreite - Spalt) / 2;
    public static double Drittelbreite => (Inhaltsbreite - 2 * Spalt) / 3;

    /// <summary> Die Zellgröße eines Bildes im Layout. </summary>
    public static Zellgroesse Groesse(Layout layout, int index) => layout switch
    {
        Layout.Kurz => index == 0 ? Zellgroesse.Ganz : Zellgroesse.Drittel,
        Layout.Punkt or Layout.Plan => index == 0 ? Zellgroesse.Ganz : Zellgroesse.Halb,
        Layout.Galerie => Zellgroesse.Drittel,
        _ => Zellgroesse.Halb,
    };

    /// <summary> Wie <see cref="Groesse(Layout,int)"/>, aber vom Nutzer geändert. Ohne
    /// Vorgabe ([bilderJeReihe] 0) entscheidet das Layout. </summary>
    public static Zellgroesse Groesse(Layout layout, int index, int bilderJeReihe,
        BribeRio.FotoReport.Kern.Modell.Bildgroesse vonHand =
            BribeRio.FotoReport.Kern.Modell.Bildgroesse.Automatisch) => vonHand switch
    {
        BribeRio.FotoReport.Kern.Modell.Bildgroesse.Ganz => Zellgroesse.Ganz,
        BribeRio.FotoReport.Kern.Modell.Bildgroesse.Halb => Zellgroesse.Halb,
        BribeRio.FotoReport.Kern.Modell.Bildgroesse.Drittel => Zellgroesse.Drittel,
        BribeRio.FotoReport.Kern.Modell.Bildgroesse.Viertel => Zellgroesse.Viertel,
        _ => bilderJeReihe switch
        {
            1 => Zellgroesse.Ganz,
            2 => Zellgroesse.Halb,
            3 => Zellgroesse.Drittel,
            4 => Zellgroesse.Viertel,
            _ => Groesse(layout, index),
        },
    };

    /// <summary>
    /// These delegate to Standard (A4 portrait, normal margin), so its values must match the
    /// constants above.
    /// </summary>
    public static double Breite(Zellgroesse g) => Seitenmasse.Standard.Breite(g);
    public static double Hoehe(Zellgroesse g) => Seitenmasse.Standard.Hoehe(g);

    /// <summary>
    /// Die Render-Breite in Pixeln für eine Zelle: Zellgröße in Punkt → Zoll → Pixel
    /// bei der Zieldichte, gedeckelt bei <paramref name="profil"/>.MaxPixel.
    /// </summary>
    public static int Pixel(Zellgroesse g, Ausgabeprofil profil) => Seitenmasse.Standard.Pixel(g, profil);
}

/// <summary>
/// Die Satzspiegel-Maße eines konkreten Seitenformats: A4 hoch oder quer,
/// schmaler, normaler oder breiter Rand.
/// </summary>
public sealed class Seitenmasse(
    BribeRio.FotoReport.Kern.Modell.Seitenformat format,
    BribeRio.FotoReport.Kern.Modell.Randbreite rand)
{
    public static readonly Seitenmasse Standard = new(
        BribeRio.FotoReport.Kern.Modell.Seitenformat.A4Hoch,
        BribeRio.FotoReport.Kern.Modell.Randbreite.Normal);

    /// <summary> Aus der Gestaltung des Berichts. </summary>
    public static Seitenmasse Fuer(Modell.Berichtsgestaltung g) => new(g.Format, g.Rand);

    public bool Quer { get; } = format == BribeRio.FotoReport.Kern.Modell.Seitenformat.A4Quer;
    /// <summary>
    /// Landscape swaps width and height, so the content width becomes 841.8898 − 96 = 745.8898 pt
    /// at normal margin.
    /// </summary>
    public double SeiteBreite { get; } = format == BribeRio.FotoReport.Kern.Modell.Seitenformat.A4Quer
        ? Satzmasse.SeiteHoehe : Satzmasse.SeiteBreite;
    public double SeiteHoehe { get; } = format == BribeRio.FotoReport.Kern.Modell.Seitenformat.A4Quer
        ? Satzmasse.SeiteBreite : Satzmasse.SeiteHoehe;
    /// <summary>
    /// Only Normal reuses the Satzmasse constants; the other margin widths exist only here.
    /// </summary>
    public double Rand { get; } = rand switch
    {
        Modell.Randbreite.Schmal => 34, Modell.Randbreite.Breit => 64, _ => Satzmasse.Rand,
    };
    public double Oben { get; } = rand switch
    {
        Modell.Randbreite.Schmal => 30, Modell.Randbreite.Breit => 52, _ => Satzmasse.Oben,
    };
    public double Unten { get; } = rand switch
    {
        Modell.Randbreite.Schmal => 54, Modell.Randbreite.Breit => 64, _ => Satzmasse.Unten,
    };
    public double Spalt => Satzmasse.Spalt;
    public double Inhaltsbreite => SeiteBreite - 2 * Rand;
    public double DeckblattHoehe => Quer ? 250 : 330;

    /// <summary>
    /// Every value other than Ganz, Halb or Drittel gets the quarter width.
    /// </summary>
    public double Breite(Zellgroesse g) => g switch
    {
        Zellgroesse.Ganz => Inhaltsbreite,
        Zellgroesse.Halb => (Inhaltsbreite - Spalt) / 2,
        Zellgroesse.Drittel => (Inhaltsbreite - 2 * Spalt) / 3,
        _ => (Inhaltsbreite - 3 * Spalt) / 4,
    };

    /// <summary>
    /// The portrait heights equal GrossHoehe, HalbHoehe and DrittelHoehe; the quarter height has no
    /// constant.
    /// </summary>
    public double Hoehe(Zellgroesse g) => g switch
    {
        Zellgroesse.Ganz => Quer ? 300d : Satzmasse.GrossHoehe,
        Zellgroesse.Halb => Quer ? 230d : Satzmasse.HalbHoehe,
        Zellgroesse.Drittel => Quer ? 160d : Satzmasse.DrittelHoehe,
        _ => Quer ? 120 : 96,
    };

    /// <summary>
    /// The longer cell side sets the size, so the image fills the cell whether it is wide or tall.
    /// </summary>
    public int Pixel(Zellgroesse g, Ausgabeprofil profil) => Pixel(System.Math.Max(Breite(g), Hoehe(g)), profil);

    public int DeckblattPixel(Ausgabeprofil profil) => Pixel(System.Math.Max(Inhaltsbreite, DeckblattHoehe), profil);

    /// <summary>
    /// Rounding up: 499.2756 pt at 300 dpi is 2080.3 px, so 2081, unless MaxPixel is lower.
    /// </summary>
    private static int Pixel(double pt, Ausgabeprofil profil) =>
        System.Math.Min(profil.MaxPixel, (int)System.Math.Ceiling(pt / 72.0 * profil.Dpi));
}
