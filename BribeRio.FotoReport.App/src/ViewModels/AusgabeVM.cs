/*
 * View model for the release and output view. It builds a complete PDF for the chosen output kind,
 * profile and excerpt, shows it as page images, and checks it against the template. It also lets
 * the user adjust images by clicking on the preview, and saves the PDF. Changes to the output
 * kind, the profile or the excerpt points regenerate the preview at once, while design changes and
 * manual edits pass through a 350 ms timer first. Each run of Erzeugen cancels the one before it
 * through the shared _lauf field. A successful run ends in Zusammenfassen and AuswahlErneuern.
 * Betreten and Verlassen add and remove the listener on the project's design, with _angemeldet
 * keeping the pair balanced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.App.Nutzung;
using BribeRio.FotoReport.Kern.Vorlagen;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Freigeben und Ausgabe: die Seiten, wie sie gedruckt würden, daneben Änderungen,
/// Ausgabenart (Intern oder Extern), Auszug und Art des Speicherns. Die Vorschau
/// wird beim Öffnen berechnet und nach jeder Änderung neu — nach einer kurzen Pause,
/// damit Ziehen am Schieber nicht laufend neu berechnet.
/// </summary>
public partial class AusgabeVM : ObservableObject
{
    public EditorVM Editor { get; }
    public GestaltungVM Gestaltung { get; }
    /// <summary>
    /// Cancellation source of the newest Erzeugen run: each run cancels the one stored here and
    /// replaces it, and its finally block compares against it before touching Laeuft.
    /// </summary>
    private CancellationTokenSource? _lauf;
    /// <summary>
    /// Delay timer: Spaeter restarts it, so a burst of changes leads to a single Erzeugen once 350
    /// ms pass without another change.
    /// </summary>
    private readonly DispatcherTimer _neuUhr;

    public IReadOnlyList<Ausgabeprofil> Profile => Ausgabeprofil.Alle;
    /// <summary>
    /// Kept in a field so the very same delegate can be removed in Verlassen and added again in
    /// Betreten.
    /// </summary>
    private readonly PropertyChangedEventHandler _gestaltungGeaendert;
    /// <summary>
    /// True while _gestaltungGeaendert is attached to the project's design. It prevents a second
    /// subscription in Betreten and a second removal in Verlassen.
    /// </summary>
    private bool _angemeldet;

    public AusgabeVM(EditorVM editor)
    {
        Editor = editor;
        // The profile is restored from the key stored in the settings; OnProfilChanged writes that
        // key back.
        profil = Ausgabeprofil.Aus(editor.Haupt.Einstellungen.Profil);
        // Only released points can go into an excerpt, and ticking one regenerates the preview
        // directly, without the delay timer.
        foreach (PunktVM punkt in editor.Punkte.Where(p => p.Freigegeben))
        {
            Auswahl.Add(new AuswahlPunkt(punkt, () => _ = Erzeugen()));
        }
        if (Auswahl.Count > 0)
        {
            // With the first point preselected, switching to Auszug does not immediately hit the
            // empty-excerpt error in Erzeugen.
            Auswahl[0].Gewaehlt = true;
        }
        Projekt projekt = editor.Projekt;
        // The layout is passed as a function, so GestaltungVM always reads the template's current
        // layout; Zuruecksetzen is handed over as the reset action.
        Gestaltung = new GestaltungVM(projekt.Gestaltung,
            () => projekt.Vorlage.Layout, mitBildwahl: true, Zuruecksetzen);
        // Must run after Auswahl is filled, because Auftrag reads the ticked points when the kind
        // is Auszug.
        DeckblattBilderSetzen();
        _neuUhr = new DispatcherTimer(DispatcherPriority.Background)
        {
            Interval = TimeSpan.FromMilliseconds(350)
        };
        // Stopping first makes the tick fire once per restart instead of repeating every 350 ms.
        _neuUhr.Tick += (_, _) => { _neuUhr.Stop(); _ = Erzeugen(); };
        _gestaltungGeaendert = (_, _) =>
        {
            // The selected element's displayed values may depend on the design, so they are
            // re-announced before the delayed regeneration.
            AuswahlMelden();
            Spaeter();
        };
        projekt.Gestaltung.PropertyChanged += _gestaltungGeaendert;
        _angemeldet = true;
        _ = Erzeugen();
    }

    /// <summary>Der Betrachter wurde wieder gezeigt.</summary>
    public void Betreten()
    {
        // Right after construction the listener is already attached, so showing the view for the
        // first time does nothing here.
        if (_angemeldet)
        {
            return;
        }
        _angemeldet = true;
        Editor.Projekt.Gestaltung.PropertyChanged += _gestaltungGeaendert;
        Gestaltung.Anmelden();
        DeckblattBilderSetzen();
        // The project's template may have been saved as the user's own template while the view was
        // hidden, which changes the button text.
        OnPropertyChanged(nameof(AlsVorlageText));
        _ = Erzeugen();
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstAuszug), nameof(IstIntern))]
    public partial AusgabeArt Art { get; set; }

    partial void OnArtChanged(AusgabeArt value)
    {
        // The kind decides which points and images appear, so the cover image candidates are
        // rebuilt before the new preview.
        DeckblattBilderSetzen();
        _ = Erzeugen();
    }

    [ObservableProperty]
    private Ausgabeprofil profil;

    partial void OnProfilChanged(Ausgabeprofil value)
    {
        // The choice is persisted at once and becomes the default for the next time this view is
        // opened.
        Editor.Haupt.Einstellungen.Profil = value.Schluessel;
        Editor.Haupt.Einstellungen.Speichern();
        _ = Erzeugen();
    }

    /// <summary>
    /// Offers "save as own template" when the template is not the user's own, or when Haupt no
    /// longer finds an own template with that Id; otherwise it offers to overwrite that template's
    /// defaults.
    /// </summary>
    public string AlsVorlageText
        => !Editor.Projekt.Vorlage.Eigene
            || Editor.Haupt.EigeneVorlage(Editor.Projekt.Vorlage.Id) == null
            ? "Als eigene Vorlage speichern …"
            : "Als Vorgabe der Vorlage speichern";

    public ObservableCollection<AuswahlPunkt> Auswahl { get; } = [];

    public ObservableCollection<Seitenbild> Seiten { get; } = [];
    public ObservableCollection<string> NachAussen { get; } = [];
    /// <summary>Was bewusst nicht hineinkommt.</summary>
    public ObservableCollection<string> NichtEnthalten { get; } = [];
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSpeichern), nameof(Vollstaendig), nameof(Luecken), nameof(Prueftext), nameof(StatusRechts))]
    public partial Pruefergebnis Pruefung { get; set; } = new([]);
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatAuswahl), nameof(StatusLinks))]
    public partial VorschauAuswahl? VorschauAuswahl { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSpeichern), nameof(Groesse), nameof(Groessenhinweis), nameof(Seitenzahl), nameof(StatusMitte))]
    public partial Ausgabe? Ergebnis { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusLinks))]
    public partial string Fortschritt { get; set; } = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusLinks))]
    public partial string? Gespeichert { get; set; }
    [ObservableProperty] public partial string Fehler { get; set; } = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSpeichern))]
    public partial bool AlsUnvollstaendig { get; set; }

    partial void OnAlsUnvollstaendigChanged(bool value) => OnPropertyChanged(nameof(KannSpeichern));

    [ObservableProperty]
    public partial int Reiter { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannSpeichern), nameof(StatusLinks))]
    public partial bool Laeuft { get; set; }

    /// <summary>
    /// Priority order: progress while running, then the saved file name, then the hint for a
    /// selected element, then the general hint.
    /// </summary>
    public string StatusLinks => Laeuft ? Fortschritt
        : Gespeichert is string g ? "Gespeichert: " + Path.GetFileName(g)
        : HatAuswahl ? "Größe und Seitenumbruch gelten nur für diesen Bericht. Klick auf eine leere Stelle hebt die Auswahl auf."
        : "Die Seiten erscheinen so, wie sie gedruckt werden. Ein Bild oder eine Punktüberschrift anklicken, um es von Hand anzupassen.";

    /// <summary>Grau daneben: Seitenzahl · Dateigröße.</summary>
    public string StatusMitte => Ergebnis is null ? "" : Seitenzahl + " · " + Groesse;

    public string StatusRechts => Prueftext;
    public bool HatAuswahl => VorschauAuswahl is not null;

    /// <summary>
    /// Names the three largest images in the PDF with their formatted sizes, or an empty string
    /// before the first result.
    /// </summary>
    public string GroessteBilder => Ergebnis is { } e
        ? string.Join(", ", e.Pdf.GroessteBilder(3).Select(kv => kv.Key + " " + Berichtsausgabe.Groesse(kv.Value)))
        : "";

    public bool IstAuszug => Art == AusgabeArt.Auszug;
    public bool IstIntern => Art == AusgabeArt.Intern;

    public bool Vollstaendig => Pruefung.Vollstaendig;
    public IReadOnlyList<Luecke> Luecken => Pruefung.Luecken;

    public string Prueftext => Pruefung.Vollstaendig ? "Vollständig nach Vorlage" : Pruefung.Kurztext;

    /// <summary>Ein unvollständiger Bericht wird nicht mehr verweigert — nur ausdrücklich.</summary>
    public bool KannSpeichern => Ergebnis is not null && !Laeuft && (Pruefung.Vollstaendig || AlsUnvollstaendig);

    public string Groesse => Ergebnis is { } e ? Berichtsausgabe.Groesse(e.Pdf.Groesse) : "";
    public string Seitenzahl => Ergebnis is { } e ? $"{e.Pdf.Seiten} {(e.Pdf.Seiten == 1 ? "Seite" : "Seiten")}" : "";

    public string? Groessenhinweis => Ergebnis?.Groessenhinweis;

    public bool AbschlussfrageBestaetigt
    {
        get => Editor.AbschlussfrageBestaetigt;
        // The answer is written through to the editor and triggers a new run, since it may affect
        // the check.
        set { Editor.AbschlussfrageBestaetigt = value; OnPropertyChanged(); _ = Erzeugen(); }
    }
    public string? Abschlussfrage => Editor.Abschlussfrage;
    [RelayCommand]
    private void ArtWaehlen(AusgabeArt a) => Art = a;

    [RelayCommand]
    private void ProfilWaehlen(Ausgabeprofil p) => Profil = p;

    /// <summary>
    /// Point Ids are listed only for Auszug, and null means no point restriction. The last argument
    /// is always true for the preview, and for saving it follows AlsUnvollstaendig.
    /// </summary>
    private Berichtsauftrag Auftrag(bool fuerVorschau)
        => new(Art, Profil, Editor.Haupt.Firma,
            Art == AusgabeArt.Auszug ? [.. Auswahl.Where(a => a.Gewaehlt).Select(a => a.Punkt.Punkt.Id)] : null,
            // die Vorschau bleibt auch für einen unvollständigen Bericht
            // brauchbar — sonst bekommt man die Seite gar nicht zu Gesicht, um
            // festzustellen, WAS genau fehlt außer dem Hinweistext.
            fuerVorschau || AlsUnvollstaendig);

    private void Spaeter()
    {
        // Stop followed by Start restarts the interval. Example: changes at 0, 200 and 400 ms give
        // one Erzeugen at about 750 ms.
        _neuUhr.Stop();
        _neuUhr.Start();
    }

    public void VonHandGeaendert()
    {
        Spaeter();
    }
    public void Verlassen()
    {
        // Stops a pending regeneration and cancels a running one before the listeners are released
        // and the project is saved.
        _neuUhr.Stop();
        _lauf?.Cancel();
        // Die Bildgestaltung lauscht auf die Berichtsgestaltung, solange
        // hier gestaltet wird — freigeben, sonst halten Editor und Betrachter
        // einander am Leben.
        if (_angemeldet)
        {
            _angemeldet = false;
            Editor.Projekt.Gestaltung.PropertyChanged -= _gestaltungGeaendert;
            Gestaltung.Abmelden();
        }
        Editor.JetztSpeichern();
    }

    /// <summary>Nach Art und Vorlage: nur Bilder im Bericht bieten sich an.</summary>
    private void DeckblattBilderSetzen()
    {
        Projekt projekt = Editor.Projekt;
        Berichtsauftrag auftrag = Auftrag(true);
        // Collects the distinct images visible in the points of the current order and labels each
        // as "Kennung – Kurztext", or as the bare Kennung when Kurztext is empty, where Trim
        // removes the trailing space.
        IEnumerable<(Guid Bild, string Bezeichnung)> bilder = Freigabe.PunkteFuer(projekt, auftrag)
            .SelectMany(p => Freigabe.SichtbareBilder(projekt, p, auftrag).Select(x => x.Bild))
            .Distinct()
            .Select(b => (b.Id, $"{b.Kennung} {(b.Kurztext.Length > 0 ? "– " + b.Kurztext : "")}".Trim()));
        Gestaltung.BilderSetzen(bilder);
    }

    private void Zuruecksetzen()
    {
        // Starts from a copy of the template's design, or from defaults when the template has
        // none, and clears the cover image before it is taken over into the project's own design
        // object.
        Berichtsgestaltung berichtsgestaltung = Editor.Projekt.Vorlage.Gestaltung?.Kopie() ?? new Berichtsgestaltung();
        berichtsgestaltung.DeckblattBild = null;
        Editor.Projekt.Gestaltung.UebernehmeVon(berichtsgestaltung);
        Editor.Haupt.Melde("Seitengestaltung auf die Vorgabe der Vorlage zurückgesetzt. Bildgrößen und Seitenumbrüche von Hand bleiben.");
    }

    [RelayCommand]
    private void GestaltungAlsVorlage()
    {
        // The project is saved first, so the template is built from its current state.
        Editor.JetztSpeichern();
        Editor.Haupt.GestaltungAlsVorlage(Editor.Projekt);
    }

    public async Task Erzeugen()
    {
        _lauf?.Cancel();
        // The local lauf keeps this run's own token even after a newer run has replaced _lauf.
        CancellationTokenSource lauf = _lauf = new();
        Editor.JetztSpeichern();
        Fehler = "";
        Gespeichert = null;
        Berichtsauftrag auftrag = Auftrag(true);
        // The check runs before the empty-excerpt test, so Pruefung stays current even when there
        // is nothing to render.
        Pruefung = Freigabe.Pruefe(Editor.Projekt, Editor.Zugriff, auftrag);
        // Auswahl is non-null only for Auszug, so a count of zero means the excerpt has no ticked
        // point.
        if (Art == AusgabeArt.Auszug && auftrag.Auswahl is { Count: 0 })
        {
            Ergebnis = null;
            Seiten.Clear();
            Laeuft = false;
            Fehler = "Für den Auszug mindestens einen Punkt wählen.";
            return;
        }
        Laeuft = true;
        Fortschritt = "Bilder werden berechnet …";
        try
        {
            // Progress<T> created on the UI thread posts its callbacks back to that thread, so
            // Fortschritt can be set from the background work.
            Progress<(int Nr, int Von)> fortschritt = new(x => Fortschritt = $"Bild {x.Nr} von {x.Von} …");
            // Building the report runs on the thread pool with this run's token, which keeps the
            // UI responsive.
            Ausgabe aus = await Task.Run(() => Berichtsausgabe.Erzeugen(Editor.Projekt, Editor.Zugriff, auftrag, fortschritt, lauf.Token), lauf.Token);
            // A newer run may have started during the await, and returning here keeps stale pages
            // from overwriting its results.
            if (lauf.IsCancellationRequested)
            {
                return;
            }
            Fortschritt = "Seiten werden gezeichnet …";
            // Die Vorschau im Bildschirmmaßstab, nicht in Druckauflösung.
            bool quer = aus.Pdf.SeiteBreite > aus.Pdf.SeiteHoehe;
            // Rendered at 1240 px width for landscape or 900 px for portrait pages, which is
            // screen scale.
            var zeichnung = await PdfSeiten.Zeichnen(aus.Pdf.Pdf, quer ? 1240u : 900u);
            if (lauf.IsCancellationRequested)
            {
                return;
            }

            Ergebnis = aus;
            Seiten.Clear();
            for (int i = 0; i < zeichnung.Count; i++)
            {
                // Pages are numbered from 1, and 1040 or 760 is the display width matching the
                // orientation.
                Seiten.Add(new Seitenbild(i + 1, zeichnung[i], aus.Pdf.SeiteBreite, aus.Pdf.SeiteHoehe, quer ? 1040 : 760));
            }
            Zusammenfassen(aus);
            // Die Auswahl erkennen wie sie war, über den frischen Bericht legen.
            AuswahlErneuern();
        }
        catch (OperationCanceledException)
        {
            // Von einem neuen Erzeugen abgelöst
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or NotSupportedException or UnauthorizedAccessException or ArgumentException or System.Runtime.InteropServices.COMException)
        {
            Fehler = "Die Vorschau ließ sich nicht erzeugen: " + ex.Message;
        }
        finally
        {
            // Only the newest run may clear Laeuft; otherwise a cancelled older run would hide the
            // progress of the run that replaced it.
            if (ReferenceEquals(lauf, _lauf))
            {
                Laeuft = false;
            }
        }
        // Reached after success or after a caught exception, but not after the early returns of a
        // superseded run.
        OnPropertyChanged(nameof(GroessteBilder));
    }

    /// <summary>Erst sehen, was man hat, bevor man es speichert: Menge, Größe und was bewusst nicht hineinkommt.</summary>
    private void Zusammenfassen(Ausgabe a)
    {
        NachAussen.Clear();
        NichtEnthalten.Clear();
        Projekt projekt = Editor.Projekt;
        int bilder = a.Inhalt.AlleBilder.Count();
        NachAussen.Add($"{a.Inhalt.Punkte.Count} {(a.Inhalt.Punkte.Count == 1 ? "Punkt" : "Punkte")} mit {bilder} {(bilder == 1 ? "Bild" : "Bildern")}, {Seitenzahl}");
        NachAussen.Add($"Berichtsdaten: {a.Inhalt.Kopf.Count + 1} Angaben, Kopf und Fuß aus dem Firmenprofil");
        if (a.Inhalt.Deckblattbild is { } deckbild)
        {
            NachAussen.Add("Deckblatt mit " + deckbild.Kennung);
        }
        // Counts the redactions across all originals of the project, not only those in the printed
        // images.
        int schwaerzungen = projekt.Originale.Sum(o => o.Schwaerzungen.Count);
        if (schwaerzungen > 0)
        {
            NachAussen.Add($"{schwaerzungen} {(schwaerzungen == 1 ? "Schwärzung" : "Schwärzungen")}, in jedem Bild eingerechnet");
        }
        // „Unvollständig“ steht genau dann im Bericht, die Lückenliste auch.
        if (!a.Inhalt.Vollstaendig)
        {
            NachAussen.Add($"Hinweis „Unvollständig“ und die Liste der {a.Inhalt.Luecken.Count} Lücken");
        }

        if (a.Auftrag.IstExtern)
        {
            NichtEnthalten.Add("Interne Notizen, Dateinamen und Pfade");
            NichtEnthalten.Add("Kamera, Ortsdaten (GPS) und Prüfsummen – Bilder ohne EXIF-Daten");
            int nichtFrei = projekt.Punkte.Count(p => !p.Freigegeben);
            // Counts images that are not released and not hidden but are used by at least one
            // point, so they would otherwise have appeared.
            int nichtFreieBilder = projekt.Bilder.Count(b => !b.Freigegeben && !b.Ausgeblendet && projekt.PunkteMit(b.Id).Any());
            if (nichtFrei > 0)
            {
                NichtEnthalten.Add($"{nichtFrei} nicht freigegebene {(nichtFrei == 1 ? "Punkt" : "Punkte")}");
            }
            if (nichtFreieBilder > 0)
            {
                NichtEnthalten.Add($"{nichtFreieBilder} nicht freigegebene {(nichtFreieBilder == 1 ? "Bild" : "Bilder")}");
            }
            if (a.Auftrag.Art == AusgabeArt.Auszug)
            {
                // Example: 12 points in the project and 3 in the excerpt give "9 weitere Punkte
                // des Berichts".
                NichtEnthalten.Add($"{projekt.Punkte.Count - a.Inhalt.Punkte.Count} weitere Punkte des Berichts");
            }
        }
        else
        {
            NichtEnthalten.Add("Nichts ausgelassen: interner Bericht mit Notizen und Bildnachweis – nicht an Kunden geben");
        }
    }

    /// <summary>Klick aufs Blatt: das Feld an der Stelle unter dem Mauszeiger, das kleinste zuerst; auf ein leeres Feld klicken hebt die Auswahl auf.</summary>
    public void Waehle(int seite, double x, double y)
    {
        Satzeintrag? treffer = Treffer(seite, x, y);
        // Only the key (kind, Kennung, point) is kept, because every run replaces the PDF entries;
        // AuswahlErneuern looks the key up again.
        _gewaehlt = treffer is null ? null : (treffer.Art, treffer.Kennung, treffer.Punkt);
        AuswahlErneuern();
    }
    private Satzeintrag? Treffer(int seite, double x, double y)
    {
        // Considers only entries on that page with a width and one of the four clickable kinds,
        // with a 2-unit margin around each rectangle. Sorting by area lets an image win over the
        // larger point block that contains it.
        return Ergebnis is not { } e ? null
            : e.Pdf.Eintraege.Where(e => e.Seite == seite && e.Breite > 0 && e is { Art: "Bild" or "Deckblatt" or "Punkt" or "Luecke" })
                .Where(e => x >= e.X - 2 && x <= e.X + e.Breite + 2 && y >= e.Y - 2 && y <= e.Y + e.Hoehe + 2)
                .OrderBy(e => e.Breite * e.Hoehe)
                .FirstOrDefault();
    }

    private (string Art, string Kennung, string Punkt)? _gewaehlt;

    private void AuswahlErneuern()
    {
        Satzeintrag? eintrag = null;
        if (_gewaehlt is { } g && Ergebnis is { } e)
        {
            // Looks the remembered key up in the fresh entries, and if it is no longer there the
            // selection is cleared below.
            eintrag = e.Pdf.Eintraege.FirstOrDefault(e => e.Art == g.Art && e.Kennung == g.Kennung && e.Punkt == g.Punkt && e.Breite > 0);
        }
        foreach (Seitenbild seite in Seiten)
        {
            // Every page receives the entry, and with null each page removes its mark.
            seite.Markiere(eintrag);
        }
        if (eintrag is null)
        {
            _gewaehlt = null;
            VorschauAuswahl = null;
            return;
        }
        Projekt projekt = Editor.Projekt;
        Punkt? punkt = eintrag.Punkt.Length > 0
            ? projekt.Punkte.FirstOrDefault(x => x.Kennung == eintrag.Punkt) : null;
        Bild? bild = eintrag.Art is "Bild" or "Deckblatt"
            ? projekt.Bilder.FirstOrDefault(b => b.Kennung == eintrag.Kennung) : null;
        Zuordnung? zuordnung = punkt is not null && bild is not null
            ? punkt.Zuordnungen.FirstOrDefault(z => z.BildId == bild.Id) : null;
        // For an image in a point, this gives the role's label from the template, or the raw role
        // key. For a gap, it gives the text after the first '/', or the whole Kennung when there
        // is no '/', since IndexOf returns -1.
        string rolle = zuordnung is not null ? projekt.Vorlage.Rolle(zuordnung.Rolle)?.Bezeichnung ?? zuordnung.Rolle
            // Lücken sind keine Bilder: der Eintrag trägt den Schlüssel.
            : eintrag.Art == "Luecke" ? eintrag.Kennung[(eintrag.Kennung.IndexOf('/') + 1)..] : "";
        VorschauAuswahl? alt = VorschauAuswahl;
        // For the same kind, image and point objects, the existing selection object is kept and
        // only re-announced, so bindings to it stay intact.
        if (alt is not null && alt.Art == eintrag.Art && ReferenceEquals(alt.Bild, bild) && ReferenceEquals(alt.Punkt, punkt))
        {
            alt.Melden();
            return;
        }
        VorschauAuswahl = new VorschauAuswahl(this, eintrag.Art, punkt, bild, zuordnung, rolle);
    }

    private void AuswahlMelden() => VorschauAuswahl?.Melden();

    public bool IstPaarbild(VorschauAuswahl a)
    {
        Projekt projekt = Editor.Projekt;
        // A pair image means the layout is Paar and the image's role is one of the template's
        // first two roles.
        return projekt.Layout == Layout.Paar && a.Zuordnung is not null
            && projekt.Vorlage.Rollen.Take(2).Select(r => r.Schluessel).Contains(a.Zuordnung.Rolle);
    }

    [RelayCommand]
    private void AuswahlAufheben()
    {
        // Goes through the same path as a click: with no hit, _gewaehlt and VorschauAuswahl become
        // null.
        Waehle(0, -1, -1);
    }

    [RelayCommand]
    private void GroesseWaehlen(Bildgroesse g)
    {
        // Sizes apply only when an image is selected, and other selections ignore the command.
        if (VorschauAuswahl is { IstBild: true } a)
        {
            a.Groesse = g;
        }
    }

    [RelayCommand]
    private void BildVor() => BildVerschieben(-1);

    [RelayCommand]
    private void BildZurueck() => BildVerschieben(1);

    /// <summary>
    /// A direction of -1 moves toward the front of the point's list and +1 moves toward the back.
    /// </summary>
    private void BildVerschieben(int richtung)
    {
        if (VorschauAuswahl is not { Punkt: { } punkt, Zuordnung: { } zuordnung })
        {
            return;
        }
        ObservableCollection<Zuordnung> liste = punkt.Zuordnungen;
        int i = liste.IndexOf(zuordnung);
        int ziel = i + richtung;
        // Innerhalb der eigenen Rolle wandern.
        while (ziel >= 0 && ziel < liste.Count && liste[ziel].Rolle != zuordnung.Rolle)
        {
            ziel += richtung;
        }
        // i is negative when the assignment is no longer in the point's list; ziel leaves the
        // range when no other image of the same role lies in that direction.
        if (i < 0 || ziel < 0 || ziel >= liste.Count)
        {
            Editor.Haupt.Melde($"{VorschauAuswahl.Bild?.Kennung} steht schon {(richtung < 0 ? "vorn" : "hinten")} in „{VorschauAuswahl.Rolle}“.");
            return;
        }
        // The order change takes effect through the delayed regeneration, just like other manual
        // edits.
        liste.Move(i, ziel);
        VonHandGeaendert();
    }

    [RelayCommand]
    private void AlsDeckblatt()
    {
        if (VorschauAuswahl?.Bild is not { } bild)
        {
            return;
        }
        Berichtsgestaltung g = Editor.Projekt.Gestaltung;
        // The cover image is set and the cover page is switched on together, so the image actually
        // shows.
        g.DeckblattBild = bild.Id;
        g.Deckblatt = true;
        Editor.Haupt.Melde($"{bild.Kennung} steht jetzt auf dem Deckblatt. Schwärzungen gelten auch dort.");
    }

    [RelayCommand]
    private void ImBerichtZeigen()
    {
        if (VorschauAuswahl is not { } a)
        {
            return;
        }
        Punkt? pu = a.Punkt;
        // The editor's point view model is found by reference to the selected point.
        PunktVM? punkt = pu is not null ? Editor.Punkte.FirstOrDefault(x => ReferenceEquals(x.Punkt, pu)) : null;
        Editor.Haupt.ZeigeEditor();
        if (punkt is not null)
            Editor.GewaehlterPunkt = punkt;
        if (a.Bild is { } bild)
            Editor.GewaehltesBild = Editor.BildVon(bild.Id);
    }

    [RelayCommand]
    private void Speichern()
    {
        // Checked again here, so that a direct call cannot save without a result or without the
        // completeness condition.
        if (Ergebnis is not { } a || !KannSpeichern)
        {
            return;
        }
        string vorschlag = Berichtsausgabe.Dateiname(Editor.Projekt, a.Auftrag);
        string ordner = Path.Combine(Editor.Ablage.Ordner, "Ausgaben");
        string ziel;
        if (Einstellungen.NurImSpeicher)
        {
            // Without a dialog the suggested name goes straight into the Ausgaben folder.
            ziel = Path.Combine(ordner, vorschlag);
        }
        else
        {
            // Created first, so the dialog's initial directory exists.
            Directory.CreateDirectory(ordner);
            Microsoft.Win32.SaveFileDialog dialog = new()
            {
                Title = "PDF speichern",
                FileName = vorschlag,
                Filter = "PDF-Datei|*.pdf",
                InitialDirectory = ordner
            };
            // Cancelling the dialog leaves everything unchanged.
            if (dialog.ShowDialog(HauptVM.Fenster) != true)
            {
                return;
            }
            ziel = dialog.FileName;
        }
        try
        {
            Berichtsausgabe.Speichern(Editor.Projekt, a, ziel);
            // The output is counted by its page count before the project is saved again.
            Nutzungszaehler.ZaehleAusgabe(a.Pdf.Seiten);
            Editor.JetztSpeichern();
            Gespeichert = ziel;
            Editor.Haupt.Melde($"Gespeichert: {Path.GetFileName(ziel)} ({Groesse}). Die Ausgabe ist mit Version, Zeit und Punkten im Bericht vermerkt.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Fehler = "Speichern fehlgeschlagen: " + ex.Message;
        }
    }

    [RelayCommand]
    private void GespeichertOeffnen()
    {
        // Nur dann gibt es etwas zu zeigen, wenn die Ausgabe auch zur Datei geworden ist.
        if (Gespeichert is not { } datei || Einstellungen.NurImSpeicher)
        {
            return;
        }
        try
        {
            // UseShellExecute opens the PDF with whatever program the system has registered for
            // it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(datei) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // Kein Programm für PDFs gemeldet: die Datei gibt es — das ist hier kein Fehler.
        }
    }

    [RelayCommand]
    private void Zurueck() => Editor.Haupt.ZeigeEditor();

    [RelayCommand]
    private void LueckeZeigen(Luecke l)
    {
        // The editor's own command handles the gap before the view switches back to the editor.
        Editor.LueckeZeigenCommand.Execute(l);
        Editor.Haupt.ZeigeEditor();
    }
}
