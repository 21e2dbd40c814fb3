using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.App.ViewModels;

public partial class BildEditorVM : ObservableObject
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Hinweis))]
    private Werkzeug werkzeug;

    /// <summary>Die Farbe, mit der die nächste Markierung gezeichnet wird; über die Farbknöpfe einstellbar,
    /// auch für eine gewählte Markierung.</summary>
    [ObservableProperty] private Markierungsfarbe farbe;

    /// <summary>Die gewählte Markierung: eine Anmerkung oder eine Schwärzung.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatAuswahl), nameof(AuswahlText), nameof(AuswahlIstText))]
    private Guid? auswahl;

    /// <summary>Das Bild, auf dem gemalt wird.</summary>
    [ObservableProperty] private BitmapSource? hintergrund;

    [ObservableProperty] private bool unmarkiert;
    [ObservableProperty] private int stand;

    public BildEditorVM(EditorVM editor, BildVM bild)
    {
        Editor = editor;
        Bild = bild;
        HintergrundLaden();
    }

    public EditorVM Editor { get; }
    public BildVM Bild { get; }
    public Bild Modell => Bild.Bild;
    public Original Original => Bild.Original;

    public bool HatAuswahl => Auswahl is not null;
    public bool KannRueckgaengig => _rueck.Count > 0;
    public bool KannWiederholen => _vor.Count > 0;
    public bool HatZuschnitt => !Modell.Ausschnitt.IstGanz;

    public Anmerkung? GewaehlteAnmerkung =>
        Modell.Anmerkungen.FirstOrDefault(a => a.Id == Auswahl);

    public Schwaerzung? GewaehlteSchwaerzung =>
        Original.Schwaerzungen.FirstOrDefault(s => s.Id == Auswahl);

    /// <summary>Die gewählte Markierung ist ein frei wählbarer Text – nur der lässt sich am Bild
    /// nachtragen und ändern; Nummern verwaltet die Nummernreihe.</summary>
    public bool AuswahlIstText => GewaehlteAnmerkung?.Art == AnmerkungsArt.Text;

    /// <summary>Der Text der gewählten Texteingabe; schreiben ändert nur diese eine Eingabe und
    /// hält den Rückgängig-Schritt fest.</summary>
    public string AuswahlText
    {
        get => GewaehlteAnmerkung?.Text ?? "";
        set
        {
            var a = GewaehlteAnmerkung;
            // Only text annotations are edited. Unchanged text records no undo step.
            if (a is null || a.Art != AnmerkungsArt.Text || a.Text == value) return;
            Merken();
            Ersetze(a with { Text = value });
        }
    }

    public string Hinweis => Werkzeug switch
    {
        Werkzeug.Pfeil => "Ziehen vom Schaft zur Spitze.",
        Werkzeug.Kreis => "Ziehen, um eine Stelle einzukreisen.",
        Werkzeug.Rahmen => "Ziehen, um einen Rahmen zu setzen.",
        Werkzeug.Text => "Klicken, wo der Text stehen soll; den Text rechts eingeben.",
        Werkzeug.Nummer => "Klicken setzt die nächste Nummer.",
        Werkzeug.Detail => "Bereich ziehen: daraus wird ein eigenes Detailbild mit derselben Nummer wie der Rahmen hier.",
        Werkzeug.Schwaerzen => "Bereich ziehen: die Pixel werden in jeder Ausgabe ersetzt – auch in Ausschnitten und Vergleichen.",
        Werkzeug.Zuschneiden => "Ausschnitt ziehen. Das Original bleibt ganz erhalten.",
        _ => "Markierung anklicken, um sie zu wählen; ziehen verschiebt sie, Entf löscht sie."
    };

    /// <summary>Die Nummer für die nächste Nummernmarke auf diesem Bild; Löschungen lassen die
    /// übrigen stehen.</summary>
    public int NaechsteNummer =>
        Modell.Anmerkungen.Where(a => a.Art is AnmerkungsArt.Nummer or AnmerkungsArt.Detail)
            .Select(a => a.Nummer).DefaultIfEmpty(0).Max() + 1;

    private async Task HintergrundLaden()
    {
        try
        {
            // Loads off the UI thread. The constructor does not wait for it, so Hintergrund stays
            // null until loading finishes.
            Hintergrund = await Task.Run(() => Editor.Zugriff.Vorschau(Original, gross: true));
        }
        catch (Exception ex) when (ex is System.IO.IOException or InvalidOperationException
            or NotSupportedException or UnauthorizedAccessException)
        {
            Editor.Haupt.Melde("Das Bild ließ sich nicht laden: " + ex.Message, fehler: true);
        }
    }

    private Zustand Jetzt() => new(Modell.Anmerkungen, Original.Schwaerzungen, Modell.Ausschnitt, Modell.Drehung, DetailAusschnitte());

    /// <summary>Die Ausschnitte der Detailbilder, auf die die Detailrahmen dieses Bildes zeigen.</summary>
    private List<(Bild Ziel, Rechteck Ausschnitt)> DetailAusschnitte()
    {
        var liste = new List<(Bild Ziel, Rechteck Ausschnitt)>();
        foreach (var a in Modell.Anmerkungen)
            if (a.Art == AnmerkungsArt.Detail && a.ZielBildId is { } zielId
                && Editor.Projekt.Bild(zielId) is { } ziel)
                liste.Add((ziel, ziel.Ausschnitt));
        return liste;
    }

    private void Setze(Zustand z)
    {
        Modell.Anmerkungen = z.Anmerkungen;
        Original.Schwaerzungen = z.Schwaerzungen;
        Modell.Ausschnitt = z.Ausschnitt;
        Modell.Drehung = z.Drehung;
        foreach (var (ziel, ausschnitt) in z.Details) ziel.Ausschnitt = ausschnitt;
        Geaendert();
    }

    /// <summary>
    /// Call this before each change so the stack holds the state from before it. A new edit clears
    /// redo, because the old redo states no longer follow from the current one.
    /// </summary>
    public void Merken() { _rueck.Push(Jetzt()); _vor.Clear(); }

    private void Geaendert()
    {
        // Stand changes on every edit, so bindings to it refresh. The computed properties below
        // are raised by hand because nothing else announces them.
        Stand++;
        OnPropertyChanged(nameof(KannRueckgaengig));
        OnPropertyChanged(nameof(KannWiederholen));
        OnPropertyChanged(nameof(HatZuschnitt));
        OnPropertyChanged(nameof(AuswahlText));
        OnPropertyChanged(nameof(AuswahlIstText));
        Editor.Pruefen();
    }

    /// <summary>Eine Anmerkung durch ihre geänderte neue Fassung ersetzen (Verschieben).</summary>
    private void Ersetze(Anmerkung neu)
    {
        Modell.Anmerkungen = Modell.Anmerkungen.Select(a => a.Id == neu.Id ? neu : a).ToList();
        Geaendert();
    }

    public void AnmerkungHinzu(Anmerkung a)
    {
        Merken();
        Modell.Anmerkungen = [.. Modell.Anmerkungen, a];
        Auswahl = a.Id;
        Geaendert();
    }

    public void SchwaerzungHinzu(Rechteck r)
    {
        r = r.Begrenzt();
        // The check runs after clamping, so an area lying fully outside the image adds nothing and
        // records no undo step.
        if (r.IstLeer) return;
        Merken();
        var neu = new Schwaerzung(Guid.NewGuid(), r);
        Original.Schwaerzungen = [.. Original.Schwaerzungen, neu];
        Auswahl = neu.Id;
        Geaendert();
    }

    /// <summary>Das gewählte Bild auf den gezogenen Ausschnitt zuschneiden; das Original bleibt ganz.</summary>
    public void Zuschneiden(Rechteck r)
    {
        r = r.Begrenzt();
        // Areas narrower or lower than 0.02 after clamping are dropped before any undo step is
        // recorded.
        if (r.B < 0.02 || r.H < 0.02) return;
        Merken();
        Modell.Ausschnitt = r;
        Werkzeug = Werkzeug.Auswahl;
        Geaendert();
    }

    /// <summary>Den gezogenen Bildteil als eigenes Detailbild anlegen. Das Ursprungsbild
    /// behält den Bereich als Detailrahmen mit derselben Nummer.</summary>
    public void DetailAnlegen(Rechteck r)
    {
        r = r.Begrenzt();
        if (r.B < 0.02 || r.H < 0.02) return;
        var neu = Editor.DetailAnlegen(Bild, r);
        Werkzeug = Werkzeug.Auswahl;
        Geaendert();
        Editor.Haupt.Melde($"Detailausschnitt {neu.Kennung} angelegt; im Übersichtsbild trägt der Rahmen dieselbe Nummer.");
    }

    /// <summary>Eine Markierung verschieben: die gewählte Anmerkung oder Schwärzung um (dx,dy) im
    /// Bildmaß. Bei einem Detailrahmen wandert der Ausschnitt des zugehörigen Detailbilds mit.</summary>
    public void Verschieben(Guid id, double dx, double dy)
    {
        // A click without real movement records no undo step.
        if (Math.Abs(dx) < 1e-6 && Math.Abs(dy) < 1e-6) return;
        var a = Modell.Anmerkungen.FirstOrDefault(a => a.Id == id);
        if (a is not null)
        {
            Merken();
            Ersetze(a with { X1 = a.X1 + dx, Y1 = a.Y1 + dy, X2 = a.X2 + dx, Y2 = a.Y2 + dy });
            // The detail image's crop moves by the same offset as its frame and is then clamped.
            if (a.Art == AnmerkungsArt.Detail && a.ZielBildId is { } zielId
                && Editor.Projekt.Bild(zielId) is { } ziel)
            {
                ziel.Ausschnitt = (ziel.Ausschnitt with { X = ziel.Ausschnitt.X + dx,
                    Y = ziel.Ausschnitt.Y + dy }).Begrenzt();
            }
            return;
        }
        // An id is looked up among annotations first, then among blackouts.
        var s = Original.Schwaerzungen.FirstOrDefault(s => s.Id == id);
        if (s is not null)
        {
            Merken();
            var r = s.Bereich;
            Original.Schwaerzungen = Original.Schwaerzungen
                .Select(s => s.Id == id ? s with { Bereich = new Rechteck(r.X + dx, r.Y + dy, r.B, r.H).Begrenzt() } : s)
                .ToList();
            Geaendert();
        }
    }

    [RelayCommand]
    private void WerkzeugWaehlen(Werkzeug w)
    {
        Werkzeug = w;
        // Choosing a drawing tool clears the selection.
        if (w != Werkzeug.Auswahl) Auswahl = null;
    }

    /// <summary>Farbe wählen: als Vorgabe für die nächste Markierung und gleichzeitig für die gewählte
    /// Anmerkung.</summary>
    [RelayCommand]
    private void FarbeWaehlen(Markierungsfarbe f)
    {
        Farbe = f;
        // Only an annotation is recoloured; a selected blackout keeps its appearance.
        if (GewaehlteAnmerkung is { } a)
        {
            Merken();
            Ersetze(a with { Farbe = f });
        }
    }

    [RelayCommand]
    private void DrehenRechts() { Merken(); Modell.Drehung += 90; Geaendert(); }

    [RelayCommand]
    private void DrehenLinks() { Merken(); Modell.Drehung -= 90; Geaendert(); }

    [RelayCommand]
    private void ZuschnittAufheben()
    {
        // Without a crop, no undo step is recorded.
        if (!HatZuschnitt) return;
        Merken();
        Modell.Ausschnitt = Rechteck.Ganz;
        Geaendert();
    }

    [RelayCommand]
    private void AuswahlLoeschen()
    {
        if (Auswahl is not { } id) return;
        if (Modell.Anmerkungen.FirstOrDefault(a => a.Id == id) is { } a)
        {
            Merken();
            Modell.Anmerkungen = Modell.Anmerkungen.Where(a => a.Id != id).ToList();
            Auswahl = null;
            Geaendert();
            // Der Detailausschnitt bleibt im Bericht, auch wenn der Rahmen weg ist; ohne den Rahmen
            // meldet die Prüfung den Bezug als unbelegt.
            if (a.Art == AnmerkungsArt.Detail)
                Editor.Haupt.Melde("Rahmen entfernt. Das Detailbild bleibt im Bericht; ohne Rahmen meldet die Prüfung keinen Bezug mehr.");
        }
        else if (Original.Schwaerzungen.Any(s => s.Id == id))
        {
            Merken();
            Original.Schwaerzungen = Original.Schwaerzungen.Where(s => s.Id != id).ToList();
            Auswahl = null;
            Geaendert();
        }
    }

    [RelayCommand]
    private void Rueckgaengig()
    {
        if (_rueck.Count == 0) return;
        // The current state goes to redo before the earlier state is restored.
        _vor.Push(Jetzt());
        Setze(_rueck.Pop());
    }

    [RelayCommand]
    private void Wiederholen()
    {
        if (_vor.Count == 0) return;
        _rueck.Push(Jetzt());
        Setze(_vor.Pop());
    }

    [RelayCommand]
    private void Fertig() => Editor.BildEditorSchliessen();

    [RelayCommand]
    private void Naechstes() => Wechseln(1);

    [RelayCommand]
    private void Voriges() => Wechseln(-1);

    /// <summary>Zum benachbarten Bild des gewählten Punkts wechseln, ohne Punkt zu dem des Eingangs;
    /// am Ende der Liste geht es am anderen Ende weiter.</summary>
    private void Wechseln(int richtung)
    {
        var punkt = Editor.GewaehlterPunkt;
        // Without a selected point, the images of the Eingang list are used.
        var bilder = punkt?.Rollen.SelectMany(r => r.Bilder).ToList()
            ?? [.. Editor.Eingang];
        var i = bilder.IndexOf(Bild);
        // i < 0 when the current image is not in the list. With fewer than two images there is
        // nothing to switch to.
        if (i < 0 || bilder.Count < 2) return;
        // Adding Count keeps the left operand non-negative, because C# % keeps the sign of the
        // dividend. With 5 images, i = 0 and richtung = -1, this gives (0 - 1 + 5) % 5 = 4, the
        // last image.
        Editor.BildBearbeitenCommand.Execute(bilder[(i + richtung + bilder.Count) % bilder.Count]);
    }

    private sealed record Zustand(
        IReadOnlyList<Anmerkung> Anmerkungen, IReadOnlyList<Schwaerzung> Schwaerzungen,
        Rechteck Ausschnitt, int Drehung, IReadOnlyList<(Bild Ziel, Rechteck Ausschnitt)> Details);

    /// <summary>
    /// Each snapshot holds list references, not copies. Every change here assigns a new list
    /// instead of mutating the old one, and undo relies on that: changing a list in place would
    /// also change the stored snapshot.
    /// </summary>
    private readonly Stack<Zustand> _rueck = new(), _vor = new();
}
