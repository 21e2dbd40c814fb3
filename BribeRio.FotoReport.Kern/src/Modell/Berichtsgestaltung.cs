using System.Text.Json;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Gestaltung des Berichts (Aussehen, nicht der Inhalt). Das Layout der
/// Vorlage gilt nur als Vorschlag (<see cref="LayoutFuer"/>).</summary>
public sealed class Berichtsgestaltung : Beobachtbar
{
    /// <summary>
    /// Enums are stored by name. An unknown name in stored JSON throws a JsonException and yields
    /// the defaults. Null values are written too, for example a null Layout.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
        WriteIndented = false,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
    };

    private Vorlagen.Layout? _layout;
    public Vorlagen.Layout? Layout { get => _layout; set => Setze(ref _layout, value); }
    private Seitenformat _format;
    private Randbreite _rand = Randbreite.Normal;
    private Schriftgrad _schrift = Schriftgrad.Normal;
    private int _bilderJeReihe;
    public Seitenformat Format { get => _format; set => Setze(ref _format, value); }
    public Randbreite Rand { get => _rand; set => Setze(ref _rand, value); }
    public Schriftgrad Schrift { get => _schrift; set => Setze(ref _schrift, value); }

    /// <summary>Anzahl der Bilder nebeneinander in einer Reihe, begrenzt auf
    /// 0 bis 4.</summary>
    public int BilderJeReihe
    {
        get => _bilderJeReihe;
        // Values outside the range are cut to it: 6 becomes 4 and -1 becomes 0.
        set => Setze(ref _bilderJeReihe, Math.Clamp(value, 0, 4));
    }

    private bool _deckblatt;
    private Guid? _deckblattBild;
    public bool Deckblatt { get => _deckblatt; set => Setze(ref _deckblatt, value); }

    /// <summary>Eigenes Bild für das Deckblatt.</summary>
    public Guid? DeckblattBild { get => _deckblattBild; set => Setze(ref _deckblattBild, value); }
    /// <summary>
    /// These defaults also apply to every design that AusJson falls back to.
    /// </summary>
    private bool _uebersicht = true;
    private bool _punktNeueSeite;
    private bool _berichtsdaten = true;
    private bool _vorlagenvermerk = true;
    private bool _vorlagenname = true;
    private bool _bildkennung = true;
    private bool _bildrolle = true;
    private bool _aufnahmezeit = true;
    private bool _bildbeschreibung = true;
    public bool Uebersicht { get => _uebersicht; set => Setze(ref _uebersicht, value); }
    public bool PunktNeueSeite { get => _punktNeueSeite; set => Setze(ref _punktNeueSeite, value); }

    /// <summary>Zeile mit Erstellungs-/Änderungsdatum unter dem Projekttitel.</summary>
    public bool Berichtsdaten { get => _berichtsdaten; set => Setze(ref _berichtsdaten, value); }

    /// <summary>Vermerk der Vorlage im Bericht.</summary>
    public bool Vorlagenvermerk { get => _vorlagenvermerk; set => Setze(ref _vorlagenvermerk, value); }

    /// <summary>Vorlagenname in der Dokumentkennung des Berichts.</summary>
    public bool Vorlagenname { get => _vorlagenname; set => Setze(ref _vorlagenname, value); }

    /// <summary>Kennung der Bilder vor der Kurzbeschreibung.</summary>
    public bool Bildkennung { get => _bildkennung; set => Setze(ref _bildkennung, value); }

    /// <summary>Bildrolle zwischen Kennung und Kurzbeschreibung.</summary>
    public bool Bildrolle { get => _bildrolle; set => Setze(ref _bildrolle, value); }

    /// <summary>Kamerazeitpunkt der Bilder (Datum und Uhrzeit).</summary>
    public bool Aufnahmezeit { get => _aufnahmezeit; set => Setze(ref _aufnahmezeit, value); }

    /// <summary>Langtext, oder Kurztext wenn kein Langtext vorhanden ist.</summary>
    public bool Bildbeschreibung { get => _bildbeschreibung; set => Setze(ref _bildbeschreibung, value); }
    private string _dokumentart = "";
    private string _einleitung = "";
    private string _schlusstext = "";
    private bool _unterschrift;
    private string _unterschriftLinks = "";
    private string _unterschriftRechts = "";

    /// <summary>Dokumentart (leer = „Fotodokumentation“).</summary>
    public string Dokumentart { get => _dokumentart; set => Setze(ref _dokumentart, (value ?? "").Trim()); }

    /// <summary>Einleitungstext statt des Vorlagentextes; leer = Vorlagentext.</summary>
    public string Einleitung { get => _einleitung; set => Setze(ref _einleitung, (value ?? "").TrimEnd()); }

    /// <summary>Schlusstext des Berichts.</summary>
    public string Schlusstext { get => _schlusstext; set => Setze(ref _schlusstext, (value ?? "").TrimEnd()); }

    /// <summary>Abschnitt mit Unterschrift am Schluss des Berichts.</summary>
    public bool Unterschrift { get => _unterschrift; set => Setze(ref _unterschrift, value); }

    /// <summary>Beschriftung der Unterschrift links – leer = „Ort, Datum“.</summary>
    public string UnterschriftLinks { get => _unterschriftLinks; set => Setze(ref _unterschriftLinks, (value ?? "").Trim()); }

    /// <summary>Beschriftung der Unterschrift rechts – leer = „Unterschrift“.</summary>
    public string UnterschriftRechts { get => _unterschriftRechts; set => Setze(ref _unterschriftRechts, (value ?? "").Trim()); }

    /// <summary>
    /// These texts are derived from the stored value. They are kept out of the JSON and so out of
    /// GleichWie.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string DokumentartText => Dokumentart.Length > 0 ? Dokumentart : "Fotodokumentation";

    [System.Text.Json.Serialization.JsonIgnore]
    public string UnterschriftLinksText => UnterschriftLinks.Length > 0 ? UnterschriftLinks : "Ort, Datum";

    [System.Text.Json.Serialization.JsonIgnore]
    public string UnterschriftRechtsText => UnterschriftRechts.Length > 0 ? UnterschriftRechts : "Unterschrift";

    /// <summary>Wirksames Layout: die eigene Wahl oder der Vorschlag
    /// der Vorlage.</summary>
    public Vorlagen.Layout LayoutFuer(Vorlagen.Layout vorlagenLayout) => Layout ?? vorlagenLayout;

    public Berichtsgestaltung Kopie()
    {
        var k = new Berichtsgestaltung();
        k.UebernehmeVon(this);
        return k;
    }

    /// <summary>
    /// Every property must be listed here. A property left out stays at its default in Kopie and in
    /// AlsJson(true), and GleichWie would then compare the wrong value. The assignments go through
    /// the setters, so trimming and the clamp apply again.
    /// </summary>
    public void UebernehmeVon(Berichtsgestaltung o)
    {
        Layout = o.Layout; Format = o.Format; Rand = o.Rand; Schrift = o.Schrift;
        BilderJeReihe = o.BilderJeReihe;
        Deckblatt = o.Deckblatt; DeckblattBild = o.DeckblattBild;
        Uebersicht = o.Uebersicht; PunktNeueSeite = o.PunktNeueSeite;
        Berichtsdaten = o.Berichtsdaten;
        Vorlagenvermerk = o.Vorlagenvermerk; Vorlagenname = o.Vorlagenname; Bildkennung = o.Bildkennung;
        Bildrolle = o.Bildrolle; Aufnahmezeit = o.Aufnahmezeit;
        Bildbeschreibung = o.Bildbeschreibung;
        Dokumentart = o.Dokumentart; Einleitung = o.Einleitung;
        Schlusstext = o.Schlusstext;
        Unterschrift = o.Unterschrift;
        UnterschriftLinks = o.UnterschriftLinks; UnterschriftRechts = o.UnterschriftRechts;
    }

    /// <summary>
    /// Both sides are serialized the same way without the cover image. Two designs that differ only
    /// in DeckblattBild therefore count as equal.
    /// </summary>
    public bool GleichWie(Berichtsgestaltung o) => AlsJson(true) == o.AlsJson(true);

    /// <summary>Serialisiert die Gestaltung. Das Deckblattbild wird auf
    /// Wunsch ausgeklammert.</summary>
    public string AlsJson(bool ohneBild = false)
    {
        // Without a request, or without an image to drop, this serializes directly and makes no
        // copy.
        if (!ohneBild || DeckblattBild is null) return JsonSerializer.Serialize(this, Json);
        // The cover image is removed on a copy, so this instance keeps its DeckblattBild.
        var k = Kopie();
        k.DeckblattBild = null;
        return JsonSerializer.Serialize(k, Json);
    }

    /// <summary>Gestaltung aus gespeichertem JSON; ungültiges wird zu den
    /// Standardwerten.</summary>
    public static Berichtsgestaltung AusJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return new();
        try
        {
            // The JSON literal null deserializes to null and becomes the defaults as well.
            var b = JsonSerializer.Deserialize<Berichtsgestaltung>(json, Json) ?? new();
            // Passing the value through the setter again keeps it within 0 to 4. For example, a
            // stored 7 becomes 4.
            b.BilderJeReihe = b.BilderJeReihe;
            return b;
        }
        catch (JsonException) { return new(); }
    }
}
