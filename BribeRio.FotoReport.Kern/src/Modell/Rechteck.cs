using System.Text.Json.Serialization;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Ein Bereich in Koordinaten 0..1 auf dem aufrecht gestellten Original: linke obere Ecke,
/// Breite und Höhe. Gespeichert wird es als JSON, die abgeleiteten Werte nicht.
/// </summary>
public readonly record struct Rechteck(double X, double Y, double B, double H)
{
    /// <summary>Das ganze Bild.</summary>
    public static Rechteck Ganz => new(0, 0, 1, 1);

    [JsonIgnore] public double Rechts => X + B;
    [JsonIgnore] public double Unten => Y + H;
    [JsonIgnore] public bool IstLeer => B <= 0 || H <= 0;
    [JsonIgnore] public bool IstGanz => this == Ganz;

    /// <summary>Auf das Bild beschnitten; was ganz außerhalb liegt, wird leer.</summary>
    public Rechteck Begrenzt()
    {
        double x = Math.Clamp(X, 0, 1), y = Math.Clamp(Y, 0, 1);
        double r = Math.Clamp(Rechts, 0, 1), u = Math.Clamp(Unten, 0, 1);
        return r > x && u > y ? new(x, y, r - x, u - y) : default;
    }
}
