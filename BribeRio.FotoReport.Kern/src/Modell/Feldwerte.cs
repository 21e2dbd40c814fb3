using System.Globalization;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Werte der Vorlagenfelder je Werttyp. Gespeichert wird eine feste Form – Datum als yyyy-MM-dd,
/// Dezimalzahl mit Punkt, Ganzzahl als Ziffern, Timecode als hh:mm:ss –, angezeigt die deutsche.
/// Ein leerer Wert ist immer gültig; ob er fehlt, entscheidet die Pflicht des Feldes.
/// </summary>
public static class Feldwerte
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static bool IstGueltig(Feld feld, string wert)
        => wert.Length == 0 || IstGueltig(feld.Typ, wert) && (feld.Typ != Werttyp.Auswahl || feld.Werte.Contains(wert));

    /// <summary>Ob der Wert in der gespeicherten Form seines Typs vorliegt.</summary>
    public static bool IstGueltig(Werttyp typ, string wert) => wert.Length == 0 || typ switch
    {
        Werttyp.Datum => DateTime.TryParseExact(wert, "yyyy-MM-dd", Inv, DateTimeStyles.None, out _),
        Werttyp.Ganzzahl => long.TryParse(wert, NumberStyles.AllowLeadingSign, Inv, out _),
        Werttyp.Dezimal => decimal.TryParse(wert, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, Inv, out _),
        Werttyp.Timecode => TimeSpan.TryParseExact(wert, @"hh\:mm\:ss", Inv, out _),
        _ => true,
    };

    /// <summary>Was das Feld erwartet, für Prüfmeldungen und Eingabehilfen; leer bei freiem Text.</summary>
    public static string Hinweis(Feld feld) => feld.Typ switch
    {
        Werttyp.Datum => "Datum, z. B. 31.12.2025",
        Werttyp.Ganzzahl => "ganze Zahl",
        Werttyp.Dezimal => "Zahl, z. B. 2,5",
        Werttyp.Timecode => "Timecode hh:mm:ss",
        Werttyp.Auswahl => "einer von " + string.Join(", ", feld.Werte),
        _ => "",
    };

    /// <summary>Die Anzeigeform eines gespeicherten Werts; was nicht passt, bleibt, wie es ist.</summary>
    public static string Anzeige(Werttyp typ, string wert)
    {
        if (!IstGueltig(typ, wert)) return wert;
        return typ switch
        {
            Werttyp.Datum when wert.Length > 0 => DateTime.ParseExact(wert, "yyyy-MM-dd", Inv).ToString("dd.MM.yyyy", Inv),
            Werttyp.Dezimal => wert.Replace('.', ','),
            _ => wert,
        };
    }

    /// <summary>
    /// Die gespeicherte Form einer Eingabe. Gespeicherte Formen bleiben unverändert; was sich nicht
    /// lesen lässt, bleibt stehen, damit die Prüfung es meldet.
    /// </summary>
    public static string Normalisiere(Werttyp typ, string eingabe)
    {
        var wert = (eingabe ?? "").Trim();
        if (IstGueltig(typ, wert)) return wert;
        switch (typ)
        {
            case Werttyp.Datum when DateTime.TryParseExact(wert, ["d.M.yyyy", "d.M.yy"], Inv, DateTimeStyles.None, out var d):
                return d.ToString("yyyy-MM-dd", Inv);
            case Werttyp.Dezimal when decimal.TryParse(wert.Replace(',', '.'), NumberStyles.Float, Inv, out var z):
                return z.ToString(Inv);
            case Werttyp.Timecode when TimeSpan.TryParseExact(wert, [@"h\:mm\:ss", @"m\:ss"], Inv, out var t):
                return t.ToString(@"hh\:mm\:ss", Inv);
            default:
                return wert;
        }
    }

    /// <summary>Die Aufnahmezeit eines Bildes: die nachgetragene, sonst die der Kamera.</summary>
    public static string Zeitangabe(Original original, Bild bild)
        => bild.AufnahmezeitNachgetragen is { } n ? n.ToString("dd.MM.yyyy, HH:mm", Inv) + " (nachgetragen)"
            : original.Kamerazeit is { } k ? k.ToString("dd.MM.yyyy, HH:mm", Inv) + " (Kamerazeit)"
            : "Aufnahmezeit unbekannt";
}
