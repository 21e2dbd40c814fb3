/*
 * Drives the editing screen for one open report. It wraps the loaded Projekt in field, point and
 * image view models, keeps the inbox and hidden-image lists matched to the model, and turns
 * selection, assignment, import and navigation commands into model changes. Every model change
 * raises Veraendert, which marks the report unsaved and restarts a 450 ms background timer. The
 * timer's tick calls JetztSpeichern, which writes the report and then reruns the completeness
 * check. The check result then updates the status line, the gap counts of every point and the
 * report fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using BribeRio.FotoReport.App.Nutzung;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Import;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Die Oberfläche eines offenen Berichts: Berichtsangaben, Punkte, Bilder im Eingang,
/// Eigenschaften.
///
/// Jede Änderung meldet das Projekt über «Veraendert». Gespeichert wird 450 ms nach der
/// letzten Änderung sowie vor dem Wechsel zur Ausgabe oder zur Vorlage.
/// </summary>
public partial class EditorVM : ObservableObject
{
    /// <summary>Auswahl der Bildgrößen.</summary>
    public static IReadOnlyList<Wahl<Bildgroesse>> Bildgroessen { get; } =
    [
        new(Bildgroesse.Automatisch, "Automatisch (nach Layout)"),
        new(Bildgroesse.Ganz, "Ganz breit"),
        new(Bildgroesse.Halb, "Halb breit"),
        new(Bildgroesse.Drittel, "Ein Drittel"),
        new(Bildgroesse.Viertel, "Ein Viertel"),
    ];

    private readonly HauptVM _haupt;
    private readonly DispatcherTimer _speicherUhr;
    /// <summary>
    /// Cache of image view models keyed by image id and filled by BildVon, so the inbox, the hidden
    /// list and the points all share one BildVM per image.
    /// </summary>
    private readonly Dictionary<Guid, BildVM> _bildVMs = [];
    /// <summary>
    /// Set by the Veraendert handler and cleared only after a successful save; while it is false,
    /// JetztSpeichern skips writing and only rechecks.
    /// </summary>
    private bool _ungespeichert;
    public bool Ungespeichert => _ungespeichert;

    public EditorVM(HauptVM haupt, ProjektAblage ablage, Projekt projekt)
    {
        _haupt = haupt;
        Ablage = ablage;
        Projekt = projekt;
        Zugriff = new Bildzugriff(ablage);
        // Each field view model gets closures that read and write the value by the field's key
        // directly on the project, so edits land in the model without a copy.
        Berichtsfelder = [.. projekt.Berichtsfelder.Select(f => new FeldVM(f,
            () => projekt.Berichtswert(f.Schluessel),
            w => { projekt.SetzeBerichtswert(f.Schluessel, w); }))];

        // Punkte is built in the model's order; PunktVerschieben relies on both lists keeping
        // matching indices.
        foreach (var punkt in projekt.Punkte)
            Punkte.Add(new PunktVM(this, punkt));
        // Fills the inbox and hidden lists before any model handler is attached.
        EingangAktualisieren();

        // Background priority lets the save tick wait behind input and rendering work.
        _speicherUhr = new DispatcherTimer(DispatcherPriority.Background)
        { Interval = TimeSpan.FromMilliseconds(450) };
        _speicherUhr.Tick += (_, _) => JetztSpeichern();

        // Stop then Start restarts the full interval on every change, so a burst of edits saves
        // once. Edits at 0, 200 and 400 ms give a single save at about 850 ms.
        projekt.Veraendert += () =>
        {
            _ungespeichert = true;
            SpeicherStand = "Nicht gespeichert";
            _speicherUhr.Stop();
            _speicherUhr.Start();
        };
        // Title and report number changes refresh both this header line and the main window's
        // header; layout changes refresh the layout label.
        projekt.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(Projekt.Titel) or nameof(Projekt.Berichtsnummer))
            {
                OnPropertyChanged(nameof(Titelzeile));
                _haupt.KopfzeileMelden();
            }
            if (e.PropertyName == nameof(Projekt.Layout)) OnPropertyChanged(nameof(Layoutname));
        };
        // Any change to the design settings may switch the cover page on or off or replace its
        // image, so the cover flag of the selected image is re-read.
        projekt.Gestaltung.PropertyChanged +=
            (_, _) => OnPropertyChanged(nameof(BildAufDeckblatt));

        // Sets Pruefung and the per-point gap counts before the first display and before the start
        // selection below.
        Pruefen();

        // Sind die Berichtsangaben vollständig und gibt es Punkte, beginnt der Bericht beim
        // ersten Punkt; sonst bei den Berichtsangaben.
        if (Punkte.Count > 0 && Berichtsfelder.All(f => !f.Fehlt))
            GewaehlterPunkt = Punkte[0];

        // Shows the freshly loaded state as saved; _ungespeichert keeps its default of false.
        SpeicherStand = "Gespeichert";
    }

    // MARK: - Zustand

    public Projekt Projekt { get; }
    public ProjektAblage Ablage { get; }
    public Bildzugriff Zugriff { get; }
    public HauptVM Haupt => _haupt;
    public IReadOnlyList<FeldVM> Berichtsfelder { get; }

    /// <summary>
    /// Starts as an empty result until the constructor's first Pruefen replaces it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusMitte))]
    private Pruefergebnis pruefung = new([]);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusRechts))]
    private string speicherStand = "";

    // MARK: - Ableitung für die Darstellung

    public string Vorlagenname => Projekt.Vorlage.Name;
    public string Vorlagenzweck => Projekt.Vorlage.Zweck;
    public string Abschlussfrage => Projekt.Vorlage.Abschlussfrage;
    public string Vorlagenstand =>
        $"Vorlage „{Projekt.Vorlage.Name}“ · Stand {Projekt.VorlagenStand} · Layout: {Projekt.LayoutBeschreibung}";
    /// <summary>
    /// An empty title becomes "Neuer Bericht" and an empty number is dropped. Title "" with number
    /// "B-7" gives "Neuer Bericht · B-7"; title "Dach" with number "" gives just "Dach".
    /// </summary>
    public string Titelzeile =>
        string.Join(" · ", new[] { Projekt.Titel.Length > 0 ? Projekt.Titel : "Neuer Bericht", Projekt.Berichtsnummer }
            .Where(s => s.Length > 0));

    public bool AbschlussfrageBestaetigt
    {
        get => Projekt.AbschlussfrageBestaetigt;
        // The change is raised here because the constructor forwards only title, number and layout
        // changes from the project.
        set { Projekt.AbschlussfrageBestaetigt = value; OnPropertyChanged(); }
    }

    // MARK: - Auswahl

    public ObservableCollection<PunktVM> Punkte { get; } = [];
    public ObservableCollection<BildVM> Eingang { get; } = [];
    public ObservableCollection<BildVM> Ausgeblendet { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BerichtGewaehlt), nameof(PunktGewaehlt),
        nameof(EigenschaftenTitel), nameof(StatusLinks))]
    private PunktVM? gewaehlterPunkt;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BildGewaehlt), nameof(EigenschaftenTitel))]
    private BildVM? gewaehltesBild;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(EditorOffen), nameof(StatusLinks))]
    private BildEditorVM? bildEditor;

    public bool BerichtGewaehlt => GewaehlterPunkt is null;    // Berichtsangaben am Beginn
    public bool PunktGewaehlt => GewaehlterPunkt is not null;  // Aufnahme in der Aufstellung
    public bool BildGewaehlt => GewaehltesBild is not null;
    public bool EditorOffen => BildEditor is not null;

    public string Pruefzeile => Pruefung.Kurztext;
    public bool IstVollstaendig => Pruefung.Vollstaendig;
    public IReadOnlyList<Luecke> Luecken => Pruefung.Luecken;

    /// <summary>
    /// A new point selection clears the image selection and closes the image editor, since both
    /// belonged to the previous point's view.
    /// </summary>
    partial void OnGewaehlterPunktChanged(PunktVM? value)
    {
        GewaehltesBild = null;
        BildEditor = null;
    }

    /// <summary>
    /// The IstGewaehlt flags keep exactly one image tile marked. The three dependent properties
    /// read the selected image, so they are raised by hand.
    /// </summary>
    partial void OnGewaehltesBildChanged(BildVM? oldValue, BildVM? newValue)
    {
        if (oldValue is not null) oldValue.IstGewaehlt = false;
        if (newValue is not null) newValue.IstGewaehlt = true;
        OnPropertyChanged(nameof(HatZuordnung));
        OnPropertyChanged(nameof(BildGroesse));
        OnPropertyChanged(nameof(BildAufDeckblatt));
    }

    /// <summary>
    /// Moving the handler from the old editor to the new one means only the open editor can refresh
    /// the bottom-left status line.
    /// </summary>
    partial void OnBildEditorChanged(BildEditorVM? oldValue, BildEditorVM? newValue)
    {
        if (oldValue is not null) oldValue.PropertyChanged -= BildEditorGeaendert;
        if (newValue is not null) newValue.PropertyChanged += BildEditorGeaendert;
    }

    private void BildEditorGeaendert(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(BildEditorVM.Hinweis) or nameof(BildEditorVM.Werkzeug))
            OnPropertyChanged(nameof(StatusLinks));   // die Hinweiszeile unten links
    }

    /// <summary>Zuordnung des gewählten Bildes auf der gewählten Aufnahme (sonst null).</summary>
    private Zuordnung? GewaehlteZuordnung
    {
        get
        {
            // Needs both a point and an image selected, and returns the first assignment on that
            // point with the image's id.
            if (GewaehlterPunkt is not { } punkt || GewaehltesBild is not { } bild) return null;
            return punkt.Punkt.Zuordnungen.FirstOrDefault(z => z.BildId == bild.Bild.Id);
        }
    }

    /// <summary>Das gewählte Bild ist der gewählten Aufnahme zugeordnet.</summary>
    public bool HatZuordnung => GewaehlteZuordnung is not null;

    /// <summary>Bildgröße des gewählten Bildes an der gewählten Stelle. Ohne Wahl: Automatisch.</summary>
    public Bildgroesse BildGroesse
    {
        // With no assignment, the image is shown as automatic size.
        get => GewaehlteZuordnung?.Groesse ?? Bildgroesse.Automatisch;
        set
        {
            // Without an assignment the value is discarded, but the change is still raised so
            // bound controls re-read the automatic size.
            if (GewaehlteZuordnung is { } z) z.Groesse = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Das gewählte Bild steht auf dem Deckblatt; es gibt immer nur eines.</summary>
    public bool BildAufDeckblatt
    {
        // True only when the cover page is enabled and its stored image id is this image.
        get => GewaehltesBild is { } b && Projekt.Gestaltung.Deckblatt
            && Projekt.Gestaltung.DeckblattBild == b.Bild.Id;
        set
        {
            // Only one image id is stored, so setting true replaces any earlier cover image and
            // turns the cover page on. Setting false clears the id only if it is this image, and
            // leaves the cover page switch as it was.
            if (GewaehltesBild is not { } bild) return;
            var gs = Projekt.Gestaltung;
            if (value) { gs.DeckblattBild = bild.Bild.Id; gs.Deckblatt = true; }
            else if (gs.DeckblattBild == bild.Bild.Id) gs.DeckblattBild = null;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The selected image's label wins, then the selected point's, otherwise "Vorlage".
    /// </summary>
    public string EigenschaftenTitel =>
        "Eigenschaften – " + (GewaehltesBild?.Kennung ?? GewaehlterPunkt?.Kennung ?? "Vorlage");

    /// <summary>
    /// "(von Hand)" is appended when the design settings carry their own layout value.
    /// </summary>
    public string Layoutname => StartVM.LayoutName(Projekt.Layout)
        + (Projekt.Gestaltung.Layout.HasValue ? " (von Hand)" : "");
    public string Vorlagenkatalogstand => Projekt.VorlagenStand;

    /// <summary>
    /// Statuszeile unten links. Vorrang hat ein laufender Import mit seinem Fortschritt, danach
    /// der Hinweis des Bildeditors. Sonst steht dort ein Hinweis zur Bedienung.
    /// </summary>
    public string StatusLinks
    {
        get
        {
            if (ImportLaeuft) return ImportText;
            if (BildEditor is { } editor) return editor.Hinweis;
            return PunktGewaehlt
                ? "Fotos aus dem Eingang auf eine Aufnahme ziehen. Doppelklick auf ein Foto: "
                    + "markieren, zuschneiden, schwärzen."
                : "Pflichtangaben sind mit * markiert. Fotos oder Ordner ins Fenster ziehen – "
                    + "sie landen im Eingang.";
        }
    }

    /// <summary>
    /// Counts only images that are not hidden. For 3 points, 1 visible image and 2 inbox images
    /// this gives "3 Punkte · 1 Bild · 2 im Eingang · " followed by the check's short text.
    /// </summary>
    public string StatusMitte =>
        $"{Punkte.Count} {(Punkte.Count == 1 ? "Punkt" : "Punkte")} · " +
        $"{Projekt.Bilder.Count(b => !b.Ausgeblendet)} {(Projekt.Bilder.Count(b => !b.Ausgeblendet) == 1 ? "Bild" : "Bilder")} · " +
        $"{EingangZahl} im Eingang · {Pruefzeile}";
    public string StatusRechts => SpeicherStand;

    // MARK: - Eingang und Importbericht

    // Der Eingang hält die Fotos, die keinem Punkt zugeordnet sind. Aus dem Bericht genommene
    // Bilder stehen auf der ausgeblendeten Liste und lassen sich von dort zurückholen.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusLinks))] private bool importLaeuft;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusLinks))] private string importText = "";
    [ObservableProperty] private double importAnteil;
    [ObservableProperty] private ImportBericht? letzterImport;
    [ObservableProperty] private bool zeigeAusgeblendete;

    public int EingangZahl => Eingang.Count;

    /// <summary>
    /// Returns the cached view model, or creates one only when both the image and its original
    /// exist in the project. Otherwise it returns null and caches nothing, so a later call tries
    /// again; callers drop nulls with OfType.
    /// </summary>
    public BildVM? BildVon(Guid id)
    {
        if (_bildVMs.TryGetValue(id, out var vorhanden)) return vorhanden;
        var bild = Projekt.Bild(id);
        if (bild is null || Projekt.Original(bild.OriginalId) is null) return null;
        var vm = new BildVM(this, bild);
        _bildVMs[id] = vm;
        return vm;
    }

    /// <summary>Ein Punkt wurde verschoben oder entfernt. Ansichten neu einordnen.</summary>
    public void StrukturGeaendert(PunktVM punkt)
    {
        // The moved or removed point refreshes its roles first, then the lists. Every cached image
        // then re-reports its usage, because one image can sit on several points.
        punkt.RollenAktualisieren();
        EingangAktualisieren();
        foreach (var vm in _bildVMs.Values)
            vm.VerwendungMelden();
    }

    /// <summary>
    /// Each list is rebuilt only when its order or content differs, so an unchanged list raises no
    /// Clear/Reset notifications to its bindings.
    /// </summary>
    public void EingangAktualisieren()
    {
        var liste = Projekt.Eingang.Select(b => BildVon(b.Id)).OfType<BildVM>().ToList();
        if (!liste.SequenceEqual(Eingang))
        {
            Eingang.Clear();
            foreach (var b in liste) Eingang.Add(b);
        }
        var aus = Projekt.Bilder.Where(b => b.Ausgeblendet)
            .Select(b => BildVon(b.Id)).OfType<BildVM>().ToList();
        if (!aus.SequenceEqual(Ausgeblendet))
        {
            Ausgeblendet.Clear();
            foreach (var b in aus) Ausgeblendet.Add(b);
        }
        OnPropertyChanged(nameof(EingangZahl));
        OnPropertyChanged(nameof(StatusMitte));
        // Imported, hidden or restored photos change the camera day the button offers.
        OnPropertyChanged(nameof(KannAufnahmetagUebernehmen));
    }

    // MARK: - Prüfung und Speichern

    public void Pruefen()
    {
        // The check gets a callback that tests whether an original's file exists at its storage
        // path, so files missing on disk feed into the result.
        Pruefung = Vollstaendigkeit.Pruefe(Projekt,
            originalVorhanden: original => File.Exists(Ablage.Pfad(original)));
    }

    /// <summary>
    /// Each point receives its total gap count and how many of those gaps are justified; three gaps
    /// with one justified gives 3 and 1.
    /// </summary>
    partial void OnPruefungChanged(Pruefergebnis value)
    {
        OnPropertyChanged(nameof(Pruefzeile));
        OnPropertyChanged(nameof(IstVollstaendig));
        OnPropertyChanged(nameof(Luecken));
        foreach (var punkt in Punkte)
        {
            var luecken = value.Von(punkt.Punkt.Id).ToList();
            punkt.Luecken = luecken.Count;
            punkt.Begruendet = luecken.Count(x => x.Begruendet);
        }
        foreach (var feld in Berichtsfelder) feld.Melden();
    }

    /// <summary>
    /// Schreibt den Bericht, wenn etwas offen ist. Misslingt es, erscheint eine Meldung und
    /// es wird nach 450 ms erneut versucht.
    /// </summary>
    public void JetztSpeichern()
    {
        // Stopping first keeps a direct call from being followed by a redundant tick.
        _speicherUhr.Stop();
        if (!_ungespeichert) { Pruefen(); return; }
        try
        {
            // Only IO, access and SQLite errors are caught here; any other exception leaves this
            // method.
            Ablage.Speichern(Projekt);
            _ungespeichert = false;
            SpeicherStand = "Gespeichert " + DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or Microsoft.Data.Sqlite.SqliteException)
        {
            // After a failure _ungespeichert stays true and the timer restarts, so the save is
            // retried every 450 ms and each failure shows the message again.
            SpeicherStand = "Nicht gespeichert";
            _haupt.Melde("Speichern fehlgeschlagen: " + e.Message +
                " Die Änderungen bleiben offen; es wird erneut versucht.", true);
            _speicherUhr.Start();
        }
        // Runs after both success and failure so the check reflects the current model.
        Pruefen();
    }

    /// <summary>
    /// Stops only the timer and writes nothing; changes not yet saved stay unwritten unless
    /// JetztSpeichern ran before.
    /// </summary>
    public void Schliessen()
    {
        _speicherUhr.Stop();
    }

    // MARK: - Berichtsaufstellung

    [RelayCommand]
    private void BerichtWaehlen() => GewaehlterPunkt = null;

    [RelayCommand]
    private void PunktHinzufuegen()
    {
        var punkt = Projekt.NeuerPunkt();
        var vm = new PunktVM(this, punkt);
        Punkte.Add(vm);
        // Selecting the new point clears the image selection and closes the editor through
        // OnGewaehlterPunktChanged.
        GewaehlterPunkt = vm;
        Pruefen();
    }

    [RelayCommand]
    private void PunktEntfernen(PunktVM? vm)
    {
        vm ??= GewaehlterPunkt;
        if (vm is null) return;
        // The confirmation is skipped in memory-only mode; any answer other than OK cancels the
        // removal.
        if (!Einstellungen.NurImSpeicher
            && MessageBox.Show(HauptVM.Fenster,
                $"Punkt {vm.Kennung} „{vm.Anzeige}“ mit seinen Angaben entfernen?\n\n" +
                $"Die Bilder bleiben im Projekt und kommen zurück in den Eingang. Die Nummer {vm.Kennung} wird nicht neu vergeben.",
                "Punkt entfernen", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
            return;
        // The index is taken before removal so the selection moves to the point that took its
        // place, or to the new last point. Removing index 2 of 3 selects index 1; removing index 0
        // of 3 selects the former second point.
        var index = Punkte.IndexOf(vm);
        Projekt.Punkte.Remove(vm.Punkt);
        Punkte.Remove(vm);
        // Runs after the model removal so the removed point's images can reappear in the inbox.
        EingangAktualisieren();
        GewaehlterPunkt = Punkte.Count == 0 ? null : Punkte[Math.Min(index, Punkte.Count - 1)];
        Pruefen();
    }

    [RelayCommand] private void PunktHoch(PunktVM? vm) => PunktVerschieben(vm ?? GewaehlterPunkt, -1);
    [RelayCommand] private void PunktRunter(PunktVM? vm) => PunktVerschieben(vm ?? GewaehlterPunkt, 1);

    private void PunktVerschieben(PunktVM? vm, int richtung)
    {
        if (vm is null) return;
        var alt = Punkte.IndexOf(vm);
        var neu = alt + richtung;
        // Moves beyond either end are ignored; moving index 0 by -1 gives -1 and does nothing.
        if (alt < 0 || neu < 0 || neu >= Punkte.Count) return;
        Punkte.Move(alt, neu);
        // The same indices are applied to the model list, which stays valid only while both lists
        // have the same order.
        Projekt.Punkte.Move(alt, neu);
        GewaehlterPunkt = vm;
    }

    // MARK: - Bilder zuordnen

    public void Zuordnen(BildVM bild, RolleVM rolle)
    {
        // A point holds at most one assignment per image. The same role again does nothing; a
        // different role removes the old entry and appends the new one at the end.
        var punkt = rolle.Punkt.Punkt;
        var vorhanden = punkt.Zuordnungen.FirstOrDefault(z => z.BildId == bild.Bild.Id);
        if (vorhanden is not null)
        {
            if (vorhanden.Rolle == rolle.Rolle.Schluessel) return;
            punkt.Zuordnungen.Remove(vorhanden);
        }
        punkt.Zuordnungen.Add(new Zuordnung(bild.Bild.Id, rolle.Rolle.Schluessel));
        // Assigning a hidden image also unhides it.
        bild.Bild.Ausgeblendet = false;
        Pruefen();
    }

    [RelayCommand]
    private void ZuordnenAls(object? parameter)
    {
        // Expects exactly a two-element array with an image and a role in that order; anything
        // else is ignored.
        if (parameter is not object[] { Length: 2 } paar) return;   // [BildVM, RolleVM]
        if (paar[0] is not BildVM bild || paar[1] is not RolleVM rolle) return;
        Zuordnen(bild, rolle);
    }

    /// <summary>Aus der gewählten Aufnahme herausnehmen. Im Projekt bleibt das Bild erhalten.</summary>
    [RelayCommand]
    private void AusPunktNehmen(BildVM? bild)
    {
        bild ??= GewaehltesBild;
        if (bild is null || GewaehlterPunkt is null) return;
        // Only the first matching assignment on the selected point is removed; the image stays in
        // the project.
        var vorhanden = GewaehlterPunkt.Punkt.Zuordnungen.FirstOrDefault(x => x.BildId == bild.Bild.Id);
        if (vorhanden is not null) GewaehlterPunkt.Punkt.Zuordnungen.Remove(vorhanden);
        Pruefen();
    }

    /// <summary>Aus dem Bericht nehmen. Das Bild wird nur ausgeblendet, nicht gelöscht.</summary>
    [RelayCommand]
    private void AusBerichtNehmen(BildVM? bild)
    {
        bild ??= GewaehltesBild;
        if (bild is null) return;
        // The matches are copied with ToList before removal, because removing from the collection
        // while enumerating its Where query would fail.
        foreach (var punkt in Projekt.Punkte)
            foreach (var altZuordnung in punkt.Zuordnungen.Where(z => z.BildId == bild.Bild.Id).ToList())
                punkt.Zuordnungen.Remove(altZuordnung);
        bild.Bild.Ausgeblendet = true;
        // Clears the selection so the properties panel no longer shows the hidden image.
        if (GewaehltesBild == bild) GewaehltesBild = null;
        EingangAktualisieren();
        Pruefen();
    }

    [RelayCommand]
    private void Zurueckholen(BildVM? bild)
    {
        // Unhiding restores no assignments; the image returns to the lists only.
        if (bild is null) return;
        bild.Bild.Ausgeblendet = false;
        EingangAktualisieren();
    }

    [RelayCommand] private void BildNachVorn(BildVM? bild) => BildVerschieben(bild, -1);
    [RelayCommand] private void BildNachHinten(BildVM? bild) => BildVerschieben(bild, +1);

    /// <summary>
    /// Moves an image past neighbours of other roles to the next slot with the same role. For [A
    /// overview, B detail, C overview], moving A by +1 skips B and lands at index 2, giving [B, C,
    /// A].
    /// </summary>
    private void BildVerschieben(BildVM? bild, int richtung)
    {
        bild ??= GewaehltesBild;
        if (bild is null || GewaehlterPunkt is null) return;
        var zuordnungen = GewaehlterPunkt.Punkt.Zuordnungen;
        // ToList is used only to get FindIndex; the move itself changes the original collection.
        var alt = zuordnungen.ToList().FindIndex(z => z.BildId == bild.Bild.Id);
        if (alt < 0) return;
        var rolle = zuordnungen[alt].Rolle;
        var neu = alt + richtung;
        while (neu >= 0 && neu < zuordnungen.Count && zuordnungen[neu].Rolle != rolle) neu += richtung;
        if (neu < 0 || neu >= zuordnungen.Count) return;
        zuordnungen.Move(alt, neu);
    }

    // MARK: - Bilder wählen und bearbeiten

    [RelayCommand] private void BildWaehlen(BildVM? bild) => GewaehltesBild = bild;

    [RelayCommand]
    private void BildBearbeiten(BildVM? bild)
    {
        bild ??= GewaehltesBild;
        if (bild is null) return;
        // The image is selected before the editor opens. Replacing the editor detaches the old one
        // through OnBildEditorChanged.
        GewaehltesBild = bild;
        BildEditor = new BildEditorVM(this, bild);
    }

    public void BildEditorSchliessen() => BildEditor = null;

    /// <summary>Legt einen Detail-Bildausschnitt an und ordnet ihn der gewählten Aufnahme zu.</summary>
    public BildVM DetailAnlegen(BildVM uebersicht, Rechteck bereich)
    {
        // The new detail image is created in the project first. Without a selected point it stays
        // unassigned.
        var detail = Projekt.NeuesDetail(uebersicht.Bild, bereich);
        var vm = BildVon(detail.Id)!;
        if (GewaehlterPunkt is not null)
        {
            // Role choice: the first role whose key contains "detail", else a role the overview
            // image already has on this point, else the template's first role.
            var rolle = Projekt.Vorlage.Rollen.FirstOrDefault(r => r.Schluessel.Contains("detail"))
                        ?? Projekt.Vorlage.Rollen.FirstOrDefault(r =>
                            GewaehlterPunkt.Punkt.Zuordnungen.Any(z => z.BildId == uebersicht.Bild.Id && z.Rolle == r.Schluessel))
                        ?? Projekt.Vorlage.Rollen[0];
            GewaehlterPunkt.Punkt.Zuordnungen.Add(new Zuordnung(detail.Id, rolle.Schluessel));
        }
        EingangAktualisieren();
        Pruefen();
        return vm;
    }

    // MARK: - Import

    [RelayCommand]
    private async Task BilderHinzufuegen()
    {
        // In memory-only mode no file dialog is offered.
        if (Einstellungen.NurImSpeicher) return;
        var d = new OpenFileDialog
        {
            Title = "Fotos hinzufügen",
            Multiselect = true,
            Filter = "Fotos (JPG, PNG)|*.jpg;*.jpeg;*.jpe;*.jfif;*.png|Alle Dateien|*.*",
        };
        if (d.ShowDialog(HauptVM.Fenster) == true)
            await Importieren(d.FileNames);
    }

    [RelayCommand]
    private async Task OrdnerHinzufuegen()
    {
        if (Einstellungen.NurImSpeicher) return;
        var d = new OpenFolderDialog { Title = "Ordner mit Fotos hinzufügen", Multiselect = true };
        if (d.ShowDialog(HauptVM.Fenster) == true)
            await Importieren(d.FolderNames);
    }

    /// <summary>Pfade aus dem Dateidialog, aus einem Ordner oder aus dem Ziehen.</summary>
    public async Task Importieren(IEnumerable<string> pfade, RolleVM? rolle = null)
    {
        // A running import blocks a second one until the finally block below clears the flag.
        if (ImportLaeuft) return;
        var dateien = BildImport.SammleDateien(pfade);
        if (dateien.Count == 0)
        {
            _haupt.Melde("Keine Fotos gefunden. Übernommen werden JPG und PNG.");
            return;
        }
        ImportLaeuft = true;
        ImportAnteil = 0;
        ImportText = $"{dateien.Count} Dateien werden gelesen …";
        var import = new BildImport();
        // Progress is created on the UI thread, so its callbacks run there. Erledigt 3 of Gesamt
        // 12 gives 0.25 and "4 von 12: name"; an empty file name reports "Fertig", and Gesamt 0
        // counts as complete.
        var fortschritt = new Progress<(int Erledigt, int Gesamt, string Datei)>(f =>
        {
            ImportAnteil = f.Gesamt == 0 ? 1 : (double)f.Erledigt / f.Gesamt;
            ImportText = f.Datei.Length > 0 ? $"{f.Erledigt + 1} von {f.Gesamt}: {f.Datei}" : "Fertig";
        });
        try
        {
            // Das Lesen der Dateien geschieht im Hintergrund.
            await Task.Run(() => import.Vorbereiten(Projekt, Ablage, dateien, fortschritt));
            var neue = import.Uebernehmen(Projekt);
            Nutzungszaehler.Zaehle("fotos", import.Bericht.Uebernommen);
            // When files were dropped onto a role, every newly taken image is assigned to that
            // role on its point.
            if (rolle is not null)
                foreach (var bild in neue)
                    rolle.Punkt.Punkt.Zuordnungen.Add(new Zuordnung(bild.Id, rolle.Rolle.Schluessel));
            EingangAktualisieren();
            LetzterImport = import.Bericht;
            _haupt.Melde("Import: " + import.Bericht.Zusammenfassung(), import.Bericht.Unlesbar > 0);
            // Saves at once instead of waiting for the timer.
            JetztSpeichern();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            _haupt.Melde("Import abgebrochen: " + e.Message, true);
        }
        finally
        {
            // Always clears the running flag, even on failure, so the next import can start.
            ImportLaeuft = false;
        }
    }

    [RelayCommand]
    private void ImportberichtSchliessen() => LetzterImport = null;

    public bool KannAufnahmetagUebernehmen => KameraTag() is not null;

    /// <summary>
    /// Finds the most frequent calendar day among the camera times of visible images. If day A
    /// occurs three times and day B twice, the result is A. On a tie the day met first wins,
    /// because OrderByDescending keeps input order; with no camera times the result is null.
    /// </summary>
    private DateTime? KameraTag() => Projekt.Bilder
        .Where(b => !b.Ausgeblendet)
        .Select(b => Projekt.Original(b.OriginalId)?.Kamerazeit?.Date)
        .OfType<DateTime>()
        .GroupBy(d => d)
        .OrderByDescending(g => g.Count())
        .Select(g => (DateTime?)g.Key)
        .FirstOrDefault();

    [RelayCommand]
    private void AufnahmetagAusKamera()
    {
        if (KameraTag() is not { } tag) return;
        // Stored as yyyy-MM-dd with invariant culture, regardless of the user's locale.
        Projekt.SetzeBerichtswert("aufnahmetag", tag.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The value was written straight to the model, so every field view model is told to
        // re-read.
        foreach (var feld in Berichtsfelder) feld.Melden();
        Pruefen();
    }

    // MARK: - Prüfung und Ausgabe

    [RelayCommand]
    private void LueckeZeigen(Luecke? l)
    {
        if (l is null) return;
        // A gap without a point id, or with an id no longer listed, selects the report details.
        var punkt = l.PunktId is { } id
            ? Punkte.FirstOrDefault(p => p.Punkt.Id == id)
            : null;
        GewaehlterPunkt = punkt;
    }

    [RelayCommand]
    private void ZurAusgabe()
    {
        // Pending changes are written before the screen switches to the output.
        JetztSpeichern();
        _haupt.Aktuell = new AusgabeVM(this);
    }

    [RelayCommand]
    private void VorlageAnpassen()
    {
        // Pending changes are written before the template editor takes over.
        JetztSpeichern();
        _haupt.VorlageBearbeiten(Projekt.Vorlage);
    }

    [RelayCommand]
    private void OrdnerZeigen()
    {
        if (Einstellungen.NurImSpeicher) return;
        try
        {
            // The folder path is quoted so paths with spaces reach the explorer as one argument; a
            // failure to start is ignored.
            Process.Start("explorer.exe", "\"" + Ablage.Ordner + "\"");
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException)
        {
            /* Ordner nicht geöffnet: das Programm fährt weiter. */
        }
    }
}
