/*
 * View model for editing one Berichtsgestaltung: it offers fixed choice lists for page format,
 * margins, font size, images per row and document type, plus two rebuildable lists of layouts and
 * cover images. LayoutWahl and DeckblattWahl read and write G directly rather than keeping their
 * own copy. While attached, changes to G's Layout, DeckblattBild and BilderJeReihe raise
 * notifications for the properties derived from them. Abmelden detaches from G, and Anmelden
 * reattaches and refreshes those properties.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Bearbeitet eine Berichtsgestaltung.</summary>
public partial class GestaltungVM : ObservableObject
{
    /// <summary>
    /// Called again on every use, so the layout list and PaarHinweis reflect the template layout in
    /// effect at that moment.
    /// </summary>
    readonly Func<Layout> _vorlagenLayout;
    readonly Action? _zuruecksetzen;
    /// <summary>
    /// Guards Anmelden and Abmelden so the handler is never added twice or removed when it is not
    /// attached.
    /// </summary>
    bool _angemeldet;

    public GestaltungVM(Berichtsgestaltung g, Func<Layout> vorlagenLayout, bool mitBildwahl, Action? zuruecksetzen = null)
    {
        G = g;
        _vorlagenLayout = vorlagenLayout;
        _zuruecksetzen = zuruecksetzen;
        MitBildwahl = mitBildwahl;
        LayoutsAufbauen();
        Anmelden();
    }

    public Berichtsgestaltung G { get; }
    public bool MitBildwahl { get; }
    public bool KannZuruecksetzen { get => _zuruecksetzen is not null; }

    public ObservableCollection<Wahl<Layout?>> Layouts { get; } = new();
    public IReadOnlyList<Wahl<Seitenformat>> Formate { get; } =
    [
        new(Seitenformat.A4Hoch, "A4 hoch"),
        new(Seitenformat.A4Quer, "A4 quer", "Breite Seiten für große Bilder und Bildpaare nebeneinander")
    ];
    public IReadOnlyList<Wahl<Randbreite>> Raender { get; } =
    [
        new(Randbreite.Schmal, "Schmal", "Mehr Platz für Bilder"),
        new(Randbreite.Normal, "Normal"),
        new(Randbreite.Breit, "Breit", "Platz zum Lochen und Abheften")
    ];
    public IReadOnlyList<Wahl<Schriftgrad>> Schriftgrade { get; } =
    [
        new(Schriftgrad.Klein, "Klein (90 %)"),
        new(Schriftgrad.Normal, "Normal"),
        new(Schriftgrad.Gross, "Groß (112 %)", "Besser lesbar, braucht mehr Seiten")
    ];
    /// <summary>
    /// The value 0 means no fixed count; PaarHinweis treats any value above 0 as an explicit
    /// choice.
    /// </summary>
    public IReadOnlyList<Wahl<int>> Reihen { get; } =
    [
        new(0, "Nach Layout"),
        new(1, "1 – jedes Bild ganz breit"),
        new(2, "2 nebeneinander"),
        new(3, "3 nebeneinander"),
        new(4, "4 nebeneinander")
    ];

    public IReadOnlyList<string> Dokumentarten { get; } =
    [
        "Fotodokumentation", "Einsatzbericht", "Prüfbericht", "Wartungsbericht", "Mängelbericht",
        "Abnahmeprotokoll", "Übergabeprotokoll", "Schadensbericht", "Zustandsbericht", "Baustellenbericht", "Reparaturbericht"
    ];

    public ObservableCollection<Wahl<Guid?>> DeckblattBilder { get; } = new();

    public void Anmelden()
    {
        if (_angemeldet) return;
        _angemeldet = true;
        G.PropertyChanged += GestaltungGeaendert;
        // G may have changed while detached, so the dependent selections are refreshed on
        // reattaching.
        OnPropertyChanged(nameof(LayoutWahl));
        OnPropertyChanged(nameof(DeckblattWahl));
        OnPropertyChanged(nameof(PaarHinweis));
    }

    public void Abmelden()
    {
        if (!_angemeldet) return;
        _angemeldet = false;
        G.PropertyChanged -= GestaltungGeaendert;
    }

    void GestaltungGeaendert(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(G.Layout)) OnPropertyChanged(nameof(LayoutWahl));
        if (e.PropertyName == nameof(G.DeckblattBild)) OnPropertyChanged(nameof(DeckblattWahl));
        if (e.PropertyName is nameof(G.Layout) or nameof(G.BilderJeReihe)) OnPropertyChanged(nameof(PaarHinweis));
    }

    public Wahl<Layout?>? LayoutWahl
    {
        // A null G.Layout matches the first entry; if nothing matches, the first entry is
        // returned, and null only when the list is empty.
        get => Layouts.FirstOrDefault(w => w.Wert == G.Layout) ?? Layouts.FirstOrDefault();
        // A null value leaves G.Layout unchanged; the template default is chosen through the first
        // entry, whose Wert is null.
        set { if (value is not null) G.Layout = value.Wert; }
    }

    /// <summary>Baut die Layout-Liste auf – nummeriert mit der gerade geltenden Vorlage.</summary>
    public void LayoutsAufbauen()
    {
        var k = VorlagenKatalog.Standard;
        var vorlage = _vorlagenLayout();
        Layouts.Clear();
        // The first entry has the value null and shows the current template layout's name; a
        // layout without a hint in the catalogue gets an empty hint.
        Layouts.Add(new Wahl<Layout?>(null, $"Wie Vorlage ({VorlagenKatalog.LayoutName(vorlage)})", k.Layouts.TryGetValue(vorlage, out var hinw) ? hinw : ""));
        foreach (var l in Enum.GetValues<Layout>())
            Layouts.Add(new Wahl<Layout?>(l, VorlagenKatalog.LayoutName(l), k.Layouts.TryGetValue(l, out var h) ? h : ""));
        OnPropertyChanged(nameof(LayoutWahl));
        OnPropertyChanged(nameof(PaarHinweis));
    }

    /// <summary>
    /// True when the layout that G.LayoutFuer yields for the current template layout is Paar and a
    /// fixed count per row is set, e.g. Paar with BilderJeReihe 2.
    /// </summary>
    public bool PaarHinweis => G.LayoutFuer(_vorlagenLayout()) == Layout.Paar && G.BilderJeReihe > 0;

    public Wahl<Guid?>? DeckblattWahl
    {
        get => DeckblattBilder.FirstOrDefault(w => w.Wert == G.DeckblattBild) ?? DeckblattBilder.FirstOrDefault();
        set { if (value is not null) G.DeckblattBild = value.Wert; }
    }

    public void BilderSetzen(IEnumerable<(Guid Id, string Name)> bilder)
    {
        DeckblattBilder.Clear();
        // This null entry always comes first, so DeckblattWahl still has a fallback when the
        // report has no images.
        DeckblattBilder.Add(new Wahl<Guid?>(null, "Erstes Bild des Berichts"));
        foreach (var (id, name) in bilder)
            DeckblattBilder.Add(new Wahl<Guid?>(id, name));
        OnPropertyChanged(nameof(DeckblattWahl));
    }

    /// <summary>
    /// The toolkit generates a command from this method; it does nothing when no reset callback was
    /// given.
    /// </summary>
    [RelayCommand]
    void Zuruecksetzen() => _zuruecksetzen?.Invoke();
}
