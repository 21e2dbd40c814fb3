using System.IO;
using System.Runtime.InteropServices;

using CommunityToolkit.Mvvm.ComponentModel;

using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Ein Feld der Vorlage, wie es im Feldnotizbuch erscheint: Bezeichnung, Wert, Pflicht.</summary>
public partial class FeldVM(Feld feld, Func<string> lesen, Action<string> schreiben) : ObservableObject
{
    private readonly Func<string> _lesen = lesen;
    private readonly Action<string> _schreiben = schreiben;

    public Feld Feld { get; } = feld;
    public string Bezeichnung => Feld.Bezeichnung;
    public bool Pflicht => Feld.Pflicht;
    public string Hinweis => Feldwerte.Hinweis(Feld);

    /// <summary>Text ist frei; die anderen Typen haben ein Steuerelement und eine Prüfung.</summary>
    public bool IstText => Feld.Typ is Werttyp.Text or Werttyp.Langtext;
    /// <summary>
    /// Free text without offered values becomes multi-line when its key contains one of the
    /// LangeFelder words. The match is ordinal and case-sensitive, so a key "befund_ort" matches
    /// and "Befund_ort" does not.
    /// </summary>
    public bool Mehrzeilig => Feld.Typ == Werttyp.Langtext
        || (Feld.Typ == Werttyp.Text && Feld.Werte.Count == 0
            && LangeFelder.Any(w => Feld.Schluessel.Contains(w, StringComparison.Ordinal)));
    public bool IstAuswahl => Feld.Typ == Werttyp.Auswahl;

    /// <summary>Ob Schlüsselwörter oder Nachtragsbausteine angeboten werden.</summary>
    public bool MitVorschlaegen => Feld.Typ == Werttyp.Text && Feld.Werte.Count > 0;
    /// <summary>Einmalige Antworten, die als zusätzlicher Text in das Feld fließen.</summary>
    public bool MitBausteinen => Feld.Typ == Werttyp.Langtext && Feld.Werte.Count > 0;
    /// <summary>
    /// A plain input box is used only when the field has neither a selection list nor suggestions.
    /// </summary>
    public bool Einfach => !IstAuswahl && !MitVorschlaegen;
    /// <summary>Schlüsselwörter beziehungsweise Antworten der Vorlage, zur Wahl angeboten.</summary>
    public IReadOnlyList<string> Werte => Feld.Werte;
    /// <summary>Eine Auswahl kennt keinen leeren Wert; der Editor braucht ihn aber, um ihn zu löschen.</summary>
    public IReadOnlyList<string> AuswahlWerte => ["", .. Feld.Werte];

    /// <summary>Belegt ein Nachtragsbaustein das Feld; offene Angaben bleiben unangetastet.</summary>
    public string Baustein
    {
        // Nothing is stored here. The getter always returns null, so the list shows no chosen
        // block.
        get => null!;
        set
        {
            // An empty or blank choice leaves the field untouched.
            if (string.IsNullOrWhiteSpace(value)) return;
            var bisher = _lesen();
            // Example: "Riss" after "Befund ok." gives "Befund ok. Riss", and after "Befund ok" it
            // starts a new line. The end check looks at the untrimmed text, so "ok. " ends in a
            // space and also gets a new line.
            Wert = bisher.Length == 0 ? value
                : bisher.TrimEnd() + (bisher.EndsWith('.') || bisher.EndsWith(':') ? " " : Environment.NewLine) + value;
            // Wert already reports its own change. This tells the bound list to reread the null
            // getter.
            OnPropertyChanged(nameof(Baustein));
        }
    }
    public string Wert
    {
        // Reading gives the display form and writing stores the normalized form, so what was typed
        // can read back differently.
        get => Feldwerte.Anzeige(Feld.Typ, _lesen());
        // Datum und Uhrzeit stehen nur im kanonischen Schreibstil voll gesetzt (DATUM,
        // UHRZEIT), den die Vorlagen aus Textmarken füllen; getippt wird die freie Form.
        set { _schreiben(Feldwerte.Normalisiere(Feld.Typ, value)); Melden(); }
    }

    /// <summary>Ein leeres Pflichtfeld markiert Felder rot.</summary>
    public bool Fehlt => Pflicht && _lesen().Length == 0;

    /// <summary>Ein ausgefüllter Wert muss der Vorlage entsprechen.</summary>
    public bool Ungueltig => !Feldwerte.IstGueltig(Feld, _lesen());

    public string Anzeigename => Pflicht ? Bezeichnung + " *" : Bezeichnung;
    /// <summary>Antwort, Pflichtangabe der Vorlage und Schlüsselwörter als eine erklärende Zeile.</summary>
    public string Beschreibung => (Feld.Hilfe.Length > 0 ? Feld.Hilfe.TrimEnd('.') + ". " : "")
        + (Pflicht ? "Pflichtangabe der Vorlage." : "Freiwillige Angabe.")
        + (Hinweis.Length > 0 ? " Erwartet: " + Hinweis + "." : "")
        + (MitVorschlaegen || MitBausteinen ? " Vorschläge der Vorlage stehen in der Liste." : "")
        + " Wird beim Verlassen des Feldes gespeichert.";

    /// <summary>
    /// Fehlt and Ungueltig read the stored value, so they must be raised together with Wert.
    /// </summary>
    public void Melden()
    {
        OnPropertyChanged(nameof(Wert));
        OnPropertyChanged(nameof(Fehlt));
        OnPropertyChanged(nameof(Ungueltig));
    }

    /// <summary>Felder, in die längere Angaben stehen; sie rufen nach einer größeren Fläche.</summary>
    private static readonly string[] LangeFelder =
        ["arbeit", "beobachtung", "massnahme", "befund", "zustand", "beschreibung", "ergebnis",
         "vermutung", "empfehlung", "leistung", "abweichung", "klarung", "vorgehen", "schritt", "frage",
         "offener_punkt", "restpunkt", "kundenangabe", "notiz", "unterschied", "aufgabe", "information",
         "symptom"];
}

/// <summary>Ein Bild in einem Punkt.</summary>
public partial class BildVM : ObservableObject
{
    private readonly EditorVM _editor;
    private int _stand;

    public BildVM(EditorVM editor, Bild bild)
    {
        _editor = editor;
        Bild = bild;
        Original = editor.Projekt.Original(bild.OriginalId);
        // Both the image and its original are watched, because the caption, release and redaction
        // come from either one.
        bild.PropertyChanged += Geaendert;
        Original.PropertyChanged += Geaendert;
        // The first preview load is started without awaiting it.
        _ = VorschauLaden();
    }

    public Bild Bild { get; }
    public Original Original { get; }

    public string Kennung => Bild.Kennung;
    public string Unterschrift => Bild.Kurztext.Length > 0 ? Bild.Kurztext : "Ohne Bildunterschrift";
    public bool HatUnterschrift => Bild.Kurztext.Length > 0;
    public string Zeit => Feldwerte.Zeitangabe(Original, Bild);
    public string Datei => Original.Dateiname;
    public string Masse => $"{Original.Breite} × {Original.Hoehe}";
    public bool IstDetail => Bild.IstDetail;
    public bool HatSchwaerzung => Original.Schwaerzungen.Count > 0;
    public bool NichtFreigegeben => !Bild.Freigegeben;

    /// <summary>Wo der Ausschnitt herkommt; leer bei einem unmittelbaren Bild.</summary>
    public string Herkunft => Bild.QuelleBildId is { } id
        && _editor.Projekt.Bild(id) is { } quelle ? "Ausschnitt aus " + quelle.Kennung : "";

    public string Verwendung
    {
        get
        {
            // This is recomputed on every read and nothing here announces a change, so
            // VerwendungMelden must be called after assignments change.
            var punkte = _editor.Projekt.PunkteMit(Bild.Id).Select(p => p.Kennung).ToList();
            return punkte.Count == 0 ? "im Eingang" : "an " + string.Join(", ", punkte);
        }
    }

    public string Kurztext { get => Bild.Kurztext; set => Bild.Kurztext = value; }
    public string Langtext { get => Bild.Langtext; set => Bild.Langtext = value; }
    public string InterneNotiz { get => Bild.InterneNotiz; set => Bild.InterneNotiz = value; }
    public bool Freigegeben { get => Bild.Freigegeben; set => Bild.Freigegeben = value; }

    [ObservableProperty]
    private System.Windows.Media.ImageSource? vorschau;

    [ObservableProperty]
    private bool istGewaehlt;

    private void Geaendert(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Unterschrift)); OnPropertyChanged(nameof(HatUnterschrift));
        OnPropertyChanged(nameof(Zeit));
        OnPropertyChanged(nameof(HatSchwaerzung));
        OnPropertyChanged(nameof(NichtFreigegeben)); OnPropertyChanged(nameof(Freigegeben));
        // Only changes that alter the rendered picture reload the preview. Text changes only raise
        // the properties above.
        if (e.PropertyName is nameof(Bild.Anmerkungen) or nameof(Bild.Ausschnitt) or nameof(Bild.Drehung)
            or nameof(Original.Schwaerzungen))
            _ = VorschauLaden();
    }
    public void VerwendungMelden() => OnPropertyChanged(nameof(Verwendung));

    public async Task VorschauLaden()
    {
        // Only the newest request may set the preview. Example: loads 1 and 2 start, and 1
        // finishes last; its stand 1 no longer equals 2, so its result is dropped.
        var stand = ++_stand;
        // Defensiv statt stumm: dekodieren, skalieren oder beschriften scheitern auf kranken
        // Dateien; dann bleibt die Kachel leer.
        try
        {
            // Rendering runs off the UI thread. The await resumes on the captured context before
            // Vorschau is set.
            var bild = await Task.Run(() => _editor.Zugriff.Ansicht(_editor.Projekt, Bild, 360, true));
            if (stand == _stand)
                Vorschau = bild;
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or NotSupportedException
            or ArgumentException or UnauthorizedAccessException or COMException) { }
    }
}
