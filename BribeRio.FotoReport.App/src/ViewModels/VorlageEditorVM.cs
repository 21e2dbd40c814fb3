/*
 * Holds one template in an editor: the general values, the per-point fields, the photo roles and
 * the report fields live in observable lists of entry view models, with one selection per section.
 * The add, move, remove and building-block commands work on whichever section is selected, and
 * every edit ends in Geaendert. Geaendert marks the template unsaved, validates a freshly built
 * Vorlage through EigeneVorlagen.Pruefe, and restarts a 500 ms timer. When that timer fires,
 * MusterseiteNeu renders sample pages off the UI thread. Baue is the single point that turns the
 * editor state into a Vorlage for validation, saving, export and preview. The constructor fills
 * everything while _laedt is set, so loading does not count as an edit.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Der Vorlagen-Editor: die Vorlage links, rechts die Musterseite, wie sie gedruckt wird.
/// Die Musterseite nimmt, was man im Reiter „Seitengestaltung“ einstellt, und die Inhalte,
/// die man links eintippt, nach einer kurzen Pause auf.
/// </summary>
public partial class VorlageEditorVM : ObservableObject
{
    private readonly HauptVM _haupt;
    /// <summary>
    /// The view to return to when leaving. The constructor never stores another VorlageEditorVM
    /// here; it takes over that editor's own target instead.
    /// </summary>
    private readonly object _zurueck;
    /// <summary>
    /// Debounce timer for the sample page. Each change restarts it, and its tick stops it before
    /// redrawing, so one redraw follows a pause of 500 ms.
    /// </summary>
    private readonly DispatcherTimer _musterUhr;
    /// <summary>
    /// Source of the newest sample page run. A new run cancels the previous one and replaces it,
    /// and finishing runs compare against it to know whether they are still current.
    /// </summary>
    private CancellationTokenSource? _musterLauf;
    // solange der Aufbau läuft, gilt nichts als geändert
    private bool _laedt = true;

    public string Id { get; }
    /// <summary>
    /// Set in the constructor and replaced after each successful save. The private setter raises no
    /// change notification, so JetztSpeichern raises it by hand.
    /// </summary>
    public string Herkunft { get; private set; }
    public HauptVM Haupt => _haupt;
    /// <summary>
    /// The editor's own copy of the page design. Its changes count as edits through the
    /// PropertyChanged handler wired in the constructor, and Baue hands out a further copy of it.
    /// </summary>
    public Berichtsgestaltung G { get; }
    public GestaltungVM Gestaltung { get; }

    // die Inhalte, Schritt für Schritt: die Leiste links zeigt immer nur einen davon
    public IReadOnlyList<AbschnittEintrag> Abschnitte { get; }

    /// <summary>
    /// Each Zeigt flag compares the selected section. All of them are refreshed together when
    /// GewaehlterAbschnitt changes, as listed on its attribute.
    /// </summary>
    public bool ZeigtAllgemein => GewaehlterAbschnitt.Abschnitt == VorlagenAbschnitt.Allgemein;
    public bool ZeigtAngaben => GewaehlterAbschnitt.Abschnitt == VorlagenAbschnitt.Angaben;
    public bool ZeigtAufnahmen => GewaehlterAbschnitt.Abschnitt == VorlagenAbschnitt.Aufnahmen;
    public bool ZeigtBerichtsangaben => GewaehlterAbschnitt.Abschnitt == VorlagenAbschnitt.Berichtsangaben;
    public bool ZeigtGestaltung => GewaehlterAbschnitt.Abschnitt == VorlagenAbschnitt.Gestaltung;
    /// <summary>
    /// True for the three sections that show a list of entries; KannNeu reuses it.
    /// </summary>
    public bool ZeigtListe => ZeigtAngaben || ZeigtAufnahmen || ZeigtBerichtsangaben;
    /// <summary>
    /// Empty when the catalogue has no description for the current layout.
    /// </summary>
    public string LayoutBeschreibung =>
        VorlagenKatalog.Standard.Layouts.GetValueOrDefault(Layout, "");

    // Vorgaben vor eigenen Namen, keine doppelten und keine leeren
    public IReadOnlyList<string> Bereiche =>
        [.. VorlagenKatalog.Standard.Bereiche
            .Concat(_haupt.EigeneVorlagenListe.Select(v => v.Bereich))
            .Append("Eigene Vorlagen")
            .Where(b => b.Length > 0)
            .Distinct()];

    /// <summary>
    /// One choice per value of the Layout enum, in enum order, with an empty description where the
    /// catalogue has none.
    /// </summary>
    public IReadOnlyList<Wahl<Layout>> Layouts { get; } =
        [.. Enum.GetValues<Layout>().Select(l => new Wahl<Layout>(l,
            VorlagenKatalog.LayoutName(l),
            VorlagenKatalog.Standard.Layouts.TryGetValue(l, out var text) ? text : ""))];

    // ------------------------------------------------------------------ Inhalt

    public ObservableCollection<FeldEintragVM> Felder { get; } = [];
    public ObservableCollection<RolleEintragVM> Rollen { get; } = [];
    /// <summary>
    /// Header fields of the report. Entries marked IstFest stay in this list, because KannEntfernen
    /// refuses them.
    /// </summary>
    public ObservableCollection<FeldEintragVM> Berichtsfelder { get; } = [];

    // ------------------------------------------------------------------ Anzeige

    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusRechts))]
    private int fassung;
    /// <summary>
    /// Besides the flags and texts listed here, OnGewaehlterAbschnittChanged refreshes the three
    /// list commands, whose CanExecute depends on the section.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigtAllgemein), nameof(ZeigtAngaben), nameof(ZeigtAufnahmen),
        nameof(ZeigtBerichtsangaben), nameof(ZeigtGestaltung), nameof(ZeigtListe), nameof(StatusLinks), nameof(KannNeu), nameof(NeuText))]
    private AbschnittEintrag gewaehlterAbschnitt;
    /// <summary>
    /// Each of the three selections refreshes Hoch, Runter and Entfernen, because their CanExecute
    /// reads the selection of the current section.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFeld))]
    [NotifyCanExecuteChangedFor(nameof(HochCommand), nameof(RunterCommand), nameof(EntfernenCommand))]
    private FeldEintragVM? gewaehltesFeld;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatRolle))]
    [NotifyCanExecuteChangedFor(nameof(HochCommand), nameof(RunterCommand), nameof(EntfernenCommand))]
    private RolleEintragVM? gewaehlteRolle;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatBerichtsfeld))]
    [NotifyCanExecuteChangedFor(nameof(HochCommand), nameof(RunterCommand), nameof(EntfernenCommand))]
    private FeldEintragVM? gewaehltesBerichtsfeld;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusRechts))]
    private bool ungespeichert;
    /// <summary>
    /// Starts with empty error and hint lists, so StatusMitte and Meldungen have a value before the
    /// constructor's first Pruefen runs.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusMitte), nameof(Gueltig))]
    private Vorlagenpruefung pruefung = new([], []);
    /// <summary>
    /// Set while a sample page run is in progress; in the finally block only the newest run clears
    /// it.
    /// </summary>
    [ObservableProperty]
    private bool musterLaeuft;

    /// <summary>
    /// Holds at most three rendered pages from the latest run that got through to the end.
    /// </summary>
    public ObservableCollection<Seitenbild> Musterseiten { get; } = [];

    // Bausteine aus allen Vorlagen, je Bezeichnung ein Eintrag samt den Vorlagen, aus denen
    // er stammt; einmal berechnet und danach gemerkt.
    private IReadOnlyList<Wahl<Feld>>? _feldBausteine;
    private IReadOnlyList<Wahl<Bildrolle>>? _rollenBausteine;

    /// <summary>
    /// Static, because the type list depends only on the enum and the catalogue names.
    /// </summary>
    public static readonly IReadOnlyList<Wahl<Werttyp>> Feldtypen =
        [.. Enum.GetValues<Werttyp>().Select(t => new Wahl<Werttyp>(t, VorlagenKatalog.TypName(t), ""))];

    /// <summary>
    /// Groups by name and type together, so one name used with two types gives two entries.
    /// Grouping compares names exactly, while sorting ignores case. The standard catalogue comes
    /// first, so its field is the value when a group contains one. Example: a name found in five
    /// templates shows "aus A, B, C, D …"; with four or fewer, all names appear and no ellipsis.
    /// Because of ??=, templates saved later are not picked up while this editor lives.
    /// </summary>
    public IReadOnlyList<Wahl<Feld>> FeldBausteine => _feldBausteine ??=
        [.. VorlagenKatalog.Standard.Vorlagen.Concat(_haupt.EigeneVorlagenListe).SelectMany(v => v.Felder.Select(f => (v, f)))
            .GroupBy(x => (x.f.Bezeichnung, x.f.Typ))
            .OrderBy(g => g.Key.Bezeichnung, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => new Wahl<Feld>(g.First().f, g.Key.Bezeichnung + " (" + VorlagenKatalog.TypName(g.Key.Typ) + ")",
                "aus " + string.Join(", ", g.Select(x => x.v.Name).Distinct().Take(4))
                    + (g.Select(x => x.v.Name).Distinct().Count() > 4 ? " …" : "")))];

    /// <summary>
    /// Same scheme as FeldBausteine, but grouped by name alone. Two roles with one name from
    /// different templates therefore merge into one entry, whose value is the first one found.
    /// </summary>
    public IReadOnlyList<Wahl<Bildrolle>> RollenBausteine => _rollenBausteine ??=
        [.. VorlagenKatalog.Standard.Vorlagen.Concat(_haupt.EigeneVorlagenListe).SelectMany(v => v.Rollen.Select(r => (v, r)))
            .GroupBy(x => x.r.Bezeichnung)
            .OrderBy(g => g.Key, StringComparer.CurrentCultureIgnoreCase)
            .Select(g => new Wahl<Bildrolle>(g.First().r, g.Key,
                "aus " + string.Join(", ", g.Select(x => x.v.Name).Distinct().Take(4))
                    + (g.Select(x => x.v.Name).Distinct().Count() > 4 ? " …" : "")))];

    /// <summary>
    /// A pick-once property for a selector. The getter always returns null; the setter applies the
    /// chosen block and then raises the change, so the bound control reads null again and the same
    /// block can be picked a second time.
    /// </summary>
    public Wahl<Feld>? FeldBaustein
    {
        get => null;
        set
        {
            if (value is not null) FeldUebernehmen(value.Wert);
            OnPropertyChanged(nameof(FeldBaustein));
        }
    }

    /// <summary>
    /// Same pick-once pattern for photo roles.
    /// </summary>
    public Wahl<Bildrolle>? RollenBaustein
    {
        get => null;
        set
        {
            if (value is not null) RolleUebernehmen(value.Wert);
            OnPropertyChanged(nameof(RollenBaustein));
        }
    }

    public bool HatFeld => GewaehltesFeld is not null;
    public bool HatRolle => GewaehlteRolle is not null;
    public bool HatBerichtsfeld => GewaehltesBerichtsfeld is not null;
    public bool Gueltig => Pruefung.Gueltig;

    // erst die Fehler, dann die Hinweise
    public IReadOnlyList<Pruefmeldung> Meldungen => [
        .. Pruefung.Fehler.Select(g => new Pruefmeldung(g, true)),
        .. Pruefung.Hinweise.Select(h => new Pruefmeldung(h, false))];
    /// <summary>
    /// Falls back to a placeholder when the name is blank after trimming.
    /// </summary>
    public string Titelzeile => "Vorlage „" + (Name.Trim().Length > 0 ? Name.Trim() : "Ohne Namen") + "“";
    public string StatusLinks => GewaehlterAbschnitt.Abschnitt switch
    {
        VorlagenAbschnitt.Angaben => "Angaben, die je Punkt ausgefüllt werden. Pflichtangaben entscheiden, ob ein Punkt vollständig ist.",
        VorlagenAbschnitt.Aufnahmen => "Fotos, die je Punkt erwartet werden. Pflichtaufnahmen fehlen sichtbar, bis sie zugeordnet oder begründet sind.",
        VorlagenAbschnitt.Berichtsangaben => "Angaben im Kopf des Berichts. Titel, Berichtsnummer und Version hat jeder Bericht.",
        VorlagenAbschnitt.Gestaltung => "So beginnen neue Berichte dieser Vorlage; im Bericht lässt sich alles noch einzeln ändern.",
        _ => "Name, Bereich, Zweck, Layout und Abschlussfrage. Rechts die Musterseite mit Beispielwerten.",
    };

    // Fußzeile Mitte: das Ergebnis der Prüfung
    public string StatusMitte => Pruefung.Gueltig
        ? (Pruefung.Hinweise.Count == 0 ? "Vorlage gültig" : $"Vorlage gültig · {Pruefung.Hinweise.Count} {(Pruefung.Hinweise.Count == 1 ? "Hinweis" : "Hinweise")}")
        : (Pruefung.Fehler.Count == 1
            ? "1 Fehler – Speichern erst nach Korrektur"
            : $"{Pruefung.Fehler.Count} Fehler – Speichern erst nach Korrektur");
    /// <summary>
    /// Shows the stored version number only while no edit is pending.
    /// </summary>
    public string StatusRechts => Ungespeichert ? "Nicht gespeichert" : $"Gespeichert · Fassung {Fassung}";

    // ------------------------------------------------------------------ Anlegen

    public VorlageEditorVM(HauptVM haupt, Vorlage vorlage, object zurueck, string? herkunft = null)
    {
        _haupt = haupt;
        // aus einem Editor heraus geöffnet, geht es dorthin zurück, wohin jener zurückging;
        // tiefer als eine Ebene wird nicht gestapelt.
        _zurueck = zurueck is VorlageEditorVM frueher ? frueher._zurueck : zurueck;
        Id = vorlage.Id;
        // Fassung 0 marks a template that has never been saved; it decides Herkunft here and
        // Ungespeichert at the end of the constructor.
        Fassung = vorlage.Fassung;
        Herkunft = herkunft ?? (vorlage.Fassung > 0
            ? $"Eigene Vorlage, Fassung {vorlage.Fassung}"
            : "Neue eigene Vorlage, noch nicht gespeichert");

        // The backing fields are set directly, so the change handlers do not run. OnLayoutChanged
        // would call Gestaltung, which does not exist yet at this point, and OnNameChanged would
        // report a header change to the main view.
        name = vorlage.Name;
        bereich = vorlage.Bereich;
        zweck = vorlage.Zweck;
        abschlussfrage = vorlage.Abschlussfrage;
        layout = vorlage.Layout;

        // Entries taken from the template come in with schluesselFest set, the same state
        // JetztSpeichern gives every entry after a save; entries added later start without it.
        foreach (var f in vorlage.Felder)
            Felder.Add(new FeldEintragVM(this, Felder, f, schluesselFest: true));
        foreach (var r in vorlage.Rollen)
            Rollen.Add(new RolleEintragVM(this, Rollen, r, schluesselFest: true));
        // A template without its own report fields starts from the catalogue's standard set. Keys
        // listed in EigeneVorlagen.FesteBerichtsfelder are marked fixed and cannot be removed.
        foreach (var f in vorlage.Berichtsfelder ?? VorlagenKatalog.Standard.Berichtsfelder)
            Berichtsfelder.Add(new FeldEintragVM(this, Berichtsfelder, f, schluesselFest: true,
                istFest: EigeneVorlagen.FesteBerichtsfelder.Contains(f.Schluessel)));

        // Seitengestaltung der Vorlage mit einem freien Blatt; das Deckblattbild einer
        // belegten Vorlage hat hier nichts zu suchen, jeder Bericht bringt sein eigenes
        G = (vorlage.Gestaltung ?? new()).Kopie();
        G.DeckblattBild = null;
        // The layout is passed as a delegate, so the design view model always reads the editor's
        // current layout; OnLayoutChanged asks it to rebuild its layout lists.
        Gestaltung = new GestaltungVM(G, () => Layout, mitBildwahl: false, null);
        // Every design change counts as an edit, but while _laedt is true Geaendert ignores it.
        G.PropertyChanged += (_, _) => Geaendert();

        // The order here is relied upon: Pruefen, FeldNeu, RolleNeu, JetztSpeichern and the
        // building-block methods address the sections by index 0 to 3.
        Abschnitte =
        [
            new(VorlagenAbschnitt.Allgemein, "Allgemein"),
            new(VorlagenAbschnitt.Angaben, "Angaben je Punkt"),
            new(VorlagenAbschnitt.Aufnahmen, "Aufnahmen"),
            new(VorlagenAbschnitt.Berichtsangaben, "Angaben zum Bericht"),
            new(VorlagenAbschnitt.Gestaltung, "Seitengestaltung"),
        ];
        // den Abschnitt vor den Auswahlen setzen: deren Befehle lesen ihn schon
        gewaehlterAbschnitt = Abschnitte[0];
        GewaehltesFeld = Felder.FirstOrDefault();
        GewaehlteRolle = Rollen.FirstOrDefault();
        // Prefers the first removable report field, so Entfernen is usable from the start; only if
        // all fields are fixed does it fall back to the first one.
        GewaehltesBerichtsfeld = Berichtsfelder.FirstOrDefault(f => !f.IstFest) ?? Berichtsfelder.FirstOrDefault();

        // Background priority lets input and layout go first. The tick fires on the UI thread,
        // where Musterseiten may be changed.
        _musterUhr = new DispatcherTimer(DispatcherPriority.Background)
        { Interval = TimeSpan.FromMilliseconds(500) };
        // Stopping first makes the timer fire once per pause; the next Geaendert starts it again.
        _musterUhr.Tick += (_, _) => { _musterUhr.Stop(); MusterseiteNeu(); };

        // From here on, changes count as edits. The first check and sample page then run directly
        // instead of waiting for the timer.
        _laedt = false;
        // A never-saved template counts as unsaved from the start, so DarfVerlassen asks before it
        // is left.
        Ungespeichert = vorlage.Fassung == 0;
        Pruefen();
        MusterseiteNeu();
    }

    // ------------------------------------------------------------------ Laufzeit

    [ObservableProperty]
    private string name = "";
    [ObservableProperty]
    private string bereich = "";
    [ObservableProperty]
    private string zweck = "";
    [ObservableProperty]
    private string abschlussfrage = "";
    [ObservableProperty]
    private Layout layout;

    partial void OnGewaehlterAbschnittChanged(AbschnittEintrag value)
    {
        HochCommand.NotifyCanExecuteChanged();
        RunterCommand.NotifyCanExecuteChanged();
        EntfernenCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Besides counting as an edit, a name change updates the title and asks the main view to
    /// refresh its header.
    /// </summary>
    partial void OnNameChanged(string value) { OnPropertyChanged(nameof(Titelzeile)); _haupt.KopfzeileMelden(); Geaendert(); }
    partial void OnBereichChanged(string value) => Geaendert();
    partial void OnZweckChanged(string value) => Geaendert();
    partial void OnAbschlussfrageChanged(string value) => Geaendert();
    /// <summary>
    /// A new layout changes its description and the layout choices offered by the design view
    /// model.
    /// </summary>
    partial void OnLayoutChanged(Layout value)
    { OnPropertyChanged(nameof(LayoutBeschreibung)); Gestaltung.LayoutsAufbauen(); Geaendert(); }

    /// <summary>
    /// True when the entry sits in the report field list rather than in Felder.
    /// </summary>
    public bool IstBerichtsfeld(FeldEintragVM f) => Berichtsfelder.Contains(f);

    /// <summary>
    /// Central entry point for every edit. It marks the template unsaved, validates at once so
    /// messages follow each keystroke, and restarts the timer. Example: three changes 200 ms apart
    /// give one redraw, 500 ms after the third.
    /// </summary>
    public void Geaendert()
    {
        if (_laedt) return;
        Ungespeichert = true;
        Pruefen();
        _musterUhr.Stop();
        _musterUhr.Start();
    }

    /// <summary>
    /// Validates a freshly built template, then updates the counters and error marks per section.
    /// The marks come from searching the error texts for words, so they depend on the wording
    /// EigeneVorlagen.Pruefe uses; the design section at index 4 never gets a mark.
    /// </summary>
    private void Pruefen()
    {
        Pruefung = EigeneVorlagen.Pruefe(Baue());
        OnPropertyChanged(nameof(Meldungen));
        Abschnitte[1].Zahl = Felder.Count.ToString(CultureInfo.InvariantCulture);
        Abschnitte[2].Zahl = Rollen.Count.ToString(CultureInfo.InvariantCulture);
        Abschnitte[3].Zahl = Berichtsfelder.Count.ToString(CultureInfo.InvariantCulture);
        Abschnitte[0].HatFehler = FehlerMit("Namen", "Abschlussfrage", "Kennung");
        Abschnitte[1].HatFehler = FehlerMit("Angabe je Punkt");
        Abschnitte[2].HatFehler = FehlerMit("Aufnahme");
        Abschnitte[3].HatFehler = FehlerMit("Berichtsangabe");
    }

    // ob ein Fehler der Prüfung eines der Worte enthält
    private bool FehlerMit(params string[] worte)
        => Pruefung.Fehler.Any(f => worte.Any(w => f.Contains(w, StringComparison.Ordinal)));

    // ------------------------------------------------------------------ Inhalt

    [RelayCommand]
    private void Neu() { switch (GewaehlterAbschnitt.Abschnitt) { case VorlagenAbschnitt.Aufnahmen: RolleNeu(); break;
        // The report-field case is handled inline, because FeldNeu and RolleNeu also switch the
        // section. The name is set after adding, against the existing names compared
        // case-insensitively, so a second new entry becomes "Neue Berichtsangabe 2".
        case VorlagenAbschnitt.Berichtsangaben: { var x = new FeldEintragVM(this, Berichtsfelder, new("", "", Werttyp.Text, false)); Berichtsfelder.Add(x); x.Bezeichnung = Frei("Neue Berichtsangabe", Berichtsfelder); GewaehltesBerichtsfeld = x; break; } default: FeldNeu(); break; } Geaendert(); }
    [RelayCommand]
    private void FeldNeu()
    {
        // Switching to Angaben first means the command works from any section and shows the new
        // entry.
        GewaehlterAbschnitt = Abschnitte[1];
        var f = new FeldEintragVM(this, Felder, new("", "", Werttyp.Text, false));
        Felder.Add(f);
        // The new entry is already in the list, but its empty name never matches the base name.
        // With "Neue Angabe" taken, the result is "Neue Angabe 2".
        f.Bezeichnung = Frei("Neue Angabe", Felder);
        GewaehltesFeld = f;
        Geaendert();
    }

    [RelayCommand]
    private void RolleNeu()
    {
        // Like FeldNeu, but for photo roles, switching to the Aufnahmen section.
        GewaehlterAbschnitt = Abschnitte[2];
        var r = new RolleEintragVM(this, Rollen, new("", "", 0, false));
        Rollen.Add(r);
        r.Bezeichnung = Frei("Neue Aufnahme", Rollen.Select(x => x.Bezeichnung));
        GewaehlteRolle = r;
        Geaendert();
    }

    // Was in diesem Abschnitt die Schaltfläche schaffen kann: Angaben und Aufnahmen gehören
    // zusammen, die Berichtsangaben ebenso, die übrigen Abschnitte haben gar keinen Eintrag.
    public bool KannNeu => ZeigtListe;
    public string NeuText => GewaehlterAbschnitt.Abschnitt switch
    {
        VorlagenAbschnitt.Aufnahmen => "Neue Aufnahme",
        VorlagenAbschnitt.Berichtsangaben => "Neue Berichtsangabe",
        _ => "Neue Angabe",
    };

    private static string Frei(string basis, IEnumerable<FeldEintragVM> liste)
        => Frei(basis, liste.Select(x => x.Bezeichnung));

    /// <summary>
    /// Returns the base name if it is free; otherwise it returns the first free "base n", counting
    /// n up from 2, compared under the current culture ignoring case. Example: with "Neue Angabe"
    /// and "neue angabe 2" taken, the result is "Neue Angabe 3". The loop ends because the set of
    /// taken names is finite.
    /// </summary>
    private static string Frei(string basis, IEnumerable<string> namen)
    {
        var vergeben = namen.ToHashSet(StringComparer.CurrentCultureIgnoreCase);
        if (!vergeben.Contains(basis)) return basis;
        for (var i = 2; ; i++) if (!vergeben.Contains($"{basis} {i}")) return $"{basis} {i}";
    }

    private bool KannHoch() => Verschiebbar(-1);
    private bool KannRunter() => Verschiebbar(1);
    /// <summary>
    /// True when the step stays inside the list. Example: with three entries and the last one
    /// selected at index 2, Runter gives 3, which is not below 3, so it is disabled; Hoch gives 1
    /// and is allowed. Sections without a list never allow moving.
    /// </summary>
    private bool Verschiebbar(int richtung) => GewaehlterAbschnitt.Abschnitt switch
    {
        VorlagenAbschnitt.Angaben => GewaehltesFeld is { } f && Felder.IndexOf(f) + richtung >= 0
            && Felder.IndexOf(f) + richtung < Felder.Count,
        VorlagenAbschnitt.Aufnahmen => GewaehlteRolle is { } r && Rollen.IndexOf(r) + richtung >= 0
            && Rollen.IndexOf(r) + richtung < Rollen.Count,
        VorlagenAbschnitt.Berichtsangaben => GewaehltesBerichtsfeld is { } f && Berichtsfelder.IndexOf(f) + richtung >= 0
            && Berichtsfelder.IndexOf(f) + richtung < Berichtsfelder.Count,
        _ => false,
    };

    [RelayCommand(CanExecute = nameof(KannHoch))]
    private void Hoch() => Verschieben(-1);

    [RelayCommand(CanExecute = nameof(KannRunter))]
    private void Runter() => Verschieben(+1);

    private void Verschieben(int richtung)
    {
        switch (GewaehlterAbschnitt.Abschnitt)
        {
            case VorlagenAbschnitt.Angaben: Umstellen(Felder, GewaehltesFeld, richtung); break;
            case VorlagenAbschnitt.Aufnahmen: Umstellen(Rollen, GewaehlteRolle, richtung); break;
            case VorlagenAbschnitt.Berichtsangaben: Umstellen(Berichtsfelder, GewaehltesBerichtsfeld, richtung); break;
        }
        // The selection is still the same object but its index has changed, so the two commands
        // must be told explicitly.
        HochCommand.NotifyCanExecuteChanged();
        RunterCommand.NotifyCanExecuteChanged();
        Geaendert();
    }

    /// <summary>
    /// Shared by the move commands. A null entry or one not in the list leaves the list unchanged,
    /// and Move keeps the object, so the selection follows it.
    /// </summary>
    internal static void Umstellen<T>(ObservableCollection<T> liste, T? eintrag, int richtung) where T : class
    {
        if (eintrag is null) return;
        var alt = liste.IndexOf(eintrag);
        var neu = alt + richtung;
        if (alt >= 0 && neu >= 0 && neu < liste.Count) liste.Move(alt, neu);
    }

    /// <summary>
    /// Fixed report fields cannot be removed; in the other two lists any selected entry can.
    /// </summary>
    private bool KannEntfernen() => GewaehlterAbschnitt.Abschnitt switch
    {
        VorlagenAbschnitt.Angaben => GewaehltesFeld is not null,
        VorlagenAbschnitt.Aufnahmen => GewaehlteRolle is not null,
        VorlagenAbschnitt.Berichtsangaben => GewaehltesBerichtsfeld is { IstFest: false },
        _ => false,
    };

    [RelayCommand(CanExecute = nameof(KannEntfernen))]
    private void Entfernen()
    {
        switch (GewaehlterAbschnitt.Abschnitt)
        {
            case VorlagenAbschnitt.Angaben:
                // After removal the selection goes to the entry that moved into the freed place,
                // or to the new last one. Example: with four entries, removing index 3 selects
                // index 2; removing index 1 selects the entry formerly at index 2.
                if (GewaehltesFeld is { } f) { var s = Felder.IndexOf(f); Felder.Remove(f); GewaehltesFeld = Felder.Count == 0 ? null : Felder[Math.Min(s, Felder.Count - 1)]; }
                break;
            case VorlagenAbschnitt.Aufnahmen:
                if (GewaehlteRolle is { } r) { var s = Rollen.IndexOf(r); Rollen.Remove(r); GewaehlteRolle = Rollen.Count == 0 ? null : Rollen[Math.Min(s, Rollen.Count - 1)]; }
                break;
            case VorlagenAbschnitt.Berichtsangaben:
                // The IstFest check repeats the CanExecute rule, so a fixed field stays even if
                // the method is reached directly.
                if (GewaehltesBerichtsfeld is { IstFest: false } b) { var s = Berichtsfelder.IndexOf(b); Berichtsfelder.Remove(b); GewaehltesBerichtsfeld = Berichtsfelder.Count == 0 ? null : Berichtsfelder[Math.Min(s, Berichtsfelder.Count - 1)]; }
                break;
        }
        Geaendert();
    }

    // ------------------------------------------------------------------ Feldbaustein einsetzen

    private void FeldUebernehmen(Feld f)
    {
        // Taking over a block always shows the Angaben section.
        GewaehlterAbschnitt = Abschnitte[1];
        // Duplicates are found by name only, trimmed and case-insensitive. A block that matches an
        // existing entry just selects that entry and reports it, without adding anything.
        var vorhanden = Felder.FirstOrDefault(x =>
            string.Equals(x.Bezeichnung.Trim(), f.Bezeichnung, StringComparison.CurrentCultureIgnoreCase));
        if (vorhanden is not null)
        {
            GewaehltesFeld = vorhanden;
            _haupt.Melde("„" + f.Bezeichnung + "“ steht schon in der Vorlage.", false);
            return;
        }
        // ein schon belegter Schlüssel wird aus der Bezeichnung neu gebildet
        var schluessel = Felder.Any(x => x.Schluessel == f.Schluessel)
            ? EigeneVorlagen.Schluessel(f.Bezeichnung, Felder.Select(x => x.Schluessel))
            : f.Schluessel;
        // The copy keeps everything from the block except possibly the key, and it counts as fixed
        // like loaded entries.
        var neu = new FeldEintragVM(this, Felder, f with { Schluessel = schluessel }, schluesselFest: true);
        Felder.Add(neu);
        GewaehltesFeld = neu;
        Geaendert();
    }

    private void RolleUebernehmen(Bildrolle r)
    {
        GewaehlterAbschnitt = Abschnitte[2];
        var vorhanden = Rollen.FirstOrDefault(x =>
            string.Equals(x.Bezeichnung.Trim(), r.Bezeichnung, StringComparison.CurrentCultureIgnoreCase));
        if (vorhanden is not null)
        {
            GewaehlteRolle = vorhanden;
            _haupt.Melde("Die Aufnahme „" + r.Bezeichnung + "“ steht schon in der Vorlage.", false);
            return;
        }
        // Same rule as for fields: a taken key is rebuilt from the name, otherwise the block's key
        // is kept.
        var schluessel = Rollen.Any(x => x.Schluessel == r.Schluessel)
            ? EigeneVorlagen.Schluessel(r.Bezeichnung, Rollen.Select(x => x.Schluessel))
            : r.Schluessel;
        var neu = new RolleEintragVM(this, Rollen, r with { Schluessel = schluessel }, schluesselFest: true);
        Rollen.Add(neu);
        GewaehlteRolle = neu;
        Geaendert();
    }

    // ------------------------------------------------------------------ Speichern

    /// <summary>Die Vorlage prüfen und speichern.</summary>
    [RelayCommand]
    private void Speichern() => JetztSpeichern();

    /// <summary>Die Vorlage speichern und gleich einen Bericht daraus beginnen.</summary>
    [RelayCommand]
    private void SpeichernUndBericht()
    {
        // A report is started only when the save worked; JetztSpeichern has already reported any
        // failure.
        var gespeichert = JetztSpeichern();
        if (gespeichert is not null) _haupt.NeuerBericht(gespeichert);
    }

    /// <summary>Die Vorlage prüfen und als Datei exportieren.</summary>
    [RelayCommand]
    private void Exportieren()
    {
        if (Einstellungen.NurImSpeicher) return;
        // Validates again right before exporting; only the first error is shown in the message.
        Pruefen();
        if (!Pruefung.Gueltig)
        {
            _haupt.Melde("Erst die Fehler der Vorlage beheben, dann exportieren: " + Pruefung.Fehler[0], true);
            return;
        }
        _haupt.VorlageExportieren(Baue());
    }

    /// <summary>Vor dem Verlassen, bei Ungespeichertem, fragen. False: man bleibt im Editor.</summary>
    public bool DarfVerlassen()
    {
        // There is nothing to ask when everything is saved or when working in memory only.
        if (!Ungespeichert || Einstellungen.NurImSpeicher) return true;
        var antwort = MessageBox.Show(HauptVM.Fenster,
            $"Die Vorlage „{Name.Trim()}“ wurde geändert. Änderungen speichern?",
            "Vorlage", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        // Yes leaves only if the save succeeds; Cancel or closing the box keeps the editor open.
        return antwort switch
        {
            MessageBoxResult.Yes => JetztSpeichern() is not null,
            MessageBoxResult.No => true,
            _ => false,
        };
    }

    /// <summary>Zurück zu der Ansicht, aus der der Editor geöffnet wurde; der Start wird dabei neu aufgebaut.</summary>
    [RelayCommand]
    private void Zurueck()
    {
        if (!DarfVerlassen()) return;
        // The timer and any running preview are stopped, so no sample page work lands after
        // leaving.
        _musterUhr.Stop();
        _musterLauf?.Cancel();
        // The start view is rebuilt rather than reused; any other target is shown again as it was.
        _haupt.Aktuell = _zurueck is StartVM ? _haupt.StartAktualisiert() : _zurueck;
    }

    public Vorlage? JetztSpeichern()
    {
        Pruefen();
        if (!Pruefung.Gueltig)
        {
            _haupt.Melde("Die Vorlage lässt sich noch nicht speichern: " + Pruefung.Fehler[0], true);
            // Jumps to the first section marked with an error, or stays put if the error text
            // matched none of the marker words.
            GewaehlterAbschnitt = Abschnitte.FirstOrDefault(a => a.HatFehler) ?? GewaehlterAbschnitt;
            return null;
        }
        try
        {
            // The returned template carries the version number assigned by saving, which replaces
            // the editor's own.
            var gespeichert = _haupt.VorlageSpeichern(Baue());
            Fassung = gespeichert.Fassung;
            Herkunft = $"Eigene Vorlage, Fassung {gespeichert.Fassung}";
            OnPropertyChanged(nameof(Herkunft));
            // After saving, every key is fixed, including those of entries that were new before.
            foreach (var f in Felder.Concat(Berichtsfelder)) f.SchluesselFest = true;
            foreach (var r in Rollen) r.SchluesselFest = true;
            Ungespeichert = false;
            _haupt.Melde($"Vorlage „{gespeichert.Name}“ gespeichert (Fassung {gespeichert.Fassung}). "
                + "Neue Berichte nutzen diese Fassung; bestehende Berichte behalten ihre Kopie.", false);
            return gespeichert;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            // Only I/O, access and invalid-operation errors are reported here; any other exception
            // propagates to the caller.
            _haupt.Melde("Die Vorlage ließ sich nicht speichern: " + ex.Message, true);
            return null;
        }
    }

    // ------------------------------------------------------------------ Prüfen und vorbereiten

    public Vorlage Baue() => new(Id, Bereich.Trim().Length > 0 ? Bereich.Trim() : "Eigene Vorlagen",
        Name.Trim(), Zweck.Trim(), Layout,
        [.. Felder.Select(f => f.Baue())], [.. Rollen.Select(r => r.Baue())], Abschlussfrage.Trim())
    { Eigene = true, Fassung = Fassung, Berichtsfelder = [.. Berichtsfelder.Select(f => f.Baue())], Gestaltung = G.Kopie() };

    // ------------------------------------------------------------------ Prüfen und vorbereiten

    private async Task MusterseiteNeu()
    {
        // A newer call cancels the older run, which then drops its result at its next check.
        _musterLauf?.Cancel();
        var lauf = _musterLauf = new CancellationTokenSource();
        // The template is built on the UI thread, before any await, from the current editor state.
        var vorlage = Baue();
        if (vorlage.Rollen.Count == 0)
        {
            return;
        }

        MusterLaeuft = true;
        try
        {
            Firmenprofil firma;
            // The company profile is read here on the UI thread and only then handed into the
            // background task.
            firma = _haupt.Firma.Kopie();
            // Rendering runs on a worker thread. If the token is already cancelled, Task.Run
            // throws on await, and the empty catch below swallows that.
            var pdf = await Task.Run(() => Musterseite.Erzeuge(vorlage, vorlage.Gestaltung, firma), lauf.Token);
            // Checked after each await, since a newer run may have started meanwhile; this run
            // must not overwrite that run's pages.
            if (lauf.IsCancellationRequested) return;
            // breit mit breitem Format, wie im Bericht: die Musterseite soll das zeigen,
            // was der Bericht dann wirklich tut
            var quer = vorlage.Gestaltung.Format == Seitenformat.A4Quer;
            // Landscape pages are drawn wider than portrait ones, 760 against 560 pixels, and
            // shown at 520 against 380.
            var seiten = await PdfSeiten.Zeichnen(pdf.Pdf, quer ? 760u : 560u);
            if (lauf.IsCancellationRequested) return;
            // höchstens die ersten drei Seiten
            Musterseiten.Clear();
            // Clearing and filling happen only after the last await and check, so a cancelled run
            // never replaces the shown pages.
            for (var i = 0; i < Math.Min(3, seiten.Count); i++)
                Musterseiten.Add(new Seitenbild(i + 1, seiten[i], pdf.SeiteBreite, pdf.SeiteHoehe, quer ? 520 : 380));
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException
            or IOException or NotSupportedException or System.Runtime.InteropServices.COMException or FormatException)
        {
            // Die Vorlage selbst ist gültig; nur ihre Musterseite ließ sich nicht zeichnen.
            _haupt.Melde("Die Musterseite ließ sich nicht zeichnen: " + ex.Message, true);
        }
        finally { if (ReferenceEquals(lauf, _musterLauf)) MusterLaeuft = false; }
    }
}
