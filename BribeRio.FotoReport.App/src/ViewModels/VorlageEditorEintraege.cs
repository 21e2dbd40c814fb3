/*
 * View models for a template editor's lists of sections, fields and image roles. Field and role
 * entries copy a model object into observable properties, and Baue turns the edited values back
 * into a new model object. Every user edit calls the editor's Geaendert and raises change
 * notifications for the display texts that depend on it. Until SchluesselFest is set, a field's or
 * role's key follows its Bezeichnung and is kept distinct from the keys of the other entries in
 * the collection passed in as liste, so that collection must be the one holding the entry.
 */
namespace BribeRio.FotoReport.App.ViewModels;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/// <summary>
/// Eine Prüfmeldung mit Text und Fehlerkennzeichen.
/// </summary>
public sealed record Pruefmeldung(string Text, bool Fehler);

/// <summary>
/// Ein Eintrag in der Abschnittsliste des Editors: der Abschnitt der Vorlage mit
/// Titel und laufender Nummer.
/// </summary>
public sealed partial class AbschnittEintrag : ObservableObject
{
    public AbschnittEintrag(VorlagenAbschnitt abschnitt, string titel)
    {
        Abschnitt = abschnitt;
        Titel = titel;
        // Zahl starts empty and is only set from outside, as is HatFehler.
        Zahl = "";
    }

    public VorlagenAbschnitt Abschnitt { get; }
    public string Titel { get; }

    [ObservableProperty] private string zahl;
    [ObservableProperty] private bool hatFehler;
}

/// <summary>
/// Ein Feld der Vorlage für den Editor. „Fest" sind die Felder, die sich nicht
/// entfernen lassen; sie sind stets Pflicht.
/// </summary>
public partial class FeldEintragVM : ObservableObject
{
    private readonly VorlageEditorVM _editor;
    private readonly ObservableCollection<FeldEintragVM> _liste;
    /// <summary>
    /// A hand-written property rather than a generated one, so that setting it can also notify
    /// SchluesselText.
    /// </summary>
    private bool _schluesselFest;

    public FeldEintragVM(VorlageEditorVM editor, ObservableCollection<FeldEintragVM> liste, Feld f,
        bool schluesselFest = false, bool istFest = false)
    {
        _editor = editor;
        _liste = liste;
        Schluessel = f.Schluessel;
        SchluesselFest = schluesselFest;
        IstFest = istFest;
        // The constructor assigns the backing fields directly, which skips the generated
        // On…Changed hooks: building an entry neither re-derives the key nor reports a change to
        // the editor.
        bezeichnung = f.Bezeichnung;
        typ = f.Typ;
        pflicht = f.Pflicht;
        hilfe = f.Hilfe;
        // One value per line; Werte splits this text back into values.
        werteText = string.Join(Environment.NewLine, f.Werte);
        // Vorgabe is held as display text, and Baue normalises it for the type again.
        vorgabe = Feldwerte.Anzeige(f.Typ, f.Vorgabe);
    }

    public string Schluessel { get; private set; }

    /// <summary>
    /// Wahr, sobald der Schlüssel nicht mehr aus der Bezeichnung abgeleitet wird.
    /// </summary>
    public bool SchluesselFest
    {
        get => _schluesselFest;
        set
        {
            _schluesselFest = value;
            // Only SchluesselText is notified here; SchluesselFest itself raises no change event.
            OnPropertyChanged(nameof(SchluesselText));
        }
    }

    public bool IstFest { get; }
    public bool KannEntfernen => !IstFest;

    public IReadOnlyList<Wahl<Werttyp>> Typen => VorlageEditorVM.Feldtypen;

    // Anzeigen statt Gebundenes, das sich je nach Typ bzw. Schlüsselstand ändert.
    public string TypName => VorlagenKatalog.TypName(Typ);
    public string PflichtText => Pflicht ? "Pflicht" : "";
    public string VorgabeText => Vorgabe;
    /// <summary>
    /// The "(vorläufig)" suffix marks a key that still changes with the Bezeichnung.
    /// </summary>
    public string SchluesselText => SchluesselFest ? Schluessel : Schluessel + " (vorläufig)";

    /// <summary>
    /// Only Text, Langtext and Auswahl carry a value list; for any other type Baue writes an empty
    /// list, even if WerteText holds lines.
    /// </summary>
    public bool MitWerten => Typ is Werttyp.Text or Werttyp.Langtext or Werttyp.Auswahl;

    // Vorschlagswerte und Auswahlwerte sind dasselbe eine Format; die Beschriftung sagt,
    // was es im Bericht tut – bei Vorschlägen: anklicken, frei bleiben (siehe Hinweistext).
    public string WerteBeschriftung => Typ == Werttyp.Auswahl ? "Auswahlwerte:" : "Vorschläge:";

    public string WerteHinweis => Typ == Werttyp.Auswahl
        ? "Ein Wert je Zeile. Im Bericht lässt sich nur einer dieser Werte wählen."
        : "Ein Textbaustein je Zeile. Im Bericht zur Auswahl angeboten und frei änderbar.";

    /// <summary>
    /// For types other than Datum and Auswahl, the hint asks the editor whether this entry is a
    /// report field, which decides between "Bericht" and "Punkt".
    /// </summary>
    public string VorgabeHinweis => Typ switch
    {
        Werttyp.Datum => "Datum, z. B. 03.12.2026 – wird in jeden neuen Punkt eingetragen.",
        Werttyp.Auswahl => "Einer der Auswahlwerte oder leer.",
        _ => $"Wird in jeden neuen {(_editor.IstBerichtsfeld(this) ? "Bericht" : "Punkt")} eingetragen; leer = ohne Vorgabe.",
    };

    /// <summary>Nichtleere, je Zeile geschnittene Liste aus <see cref="WerteText"/>.</summary>
    public IEnumerable<string> Werte => WerteText
        .Replace("\r", "")
        .Split('\n')
        .Select(w => w.Trim())
        .Where(w => w.Length > 0);

    /// <summary>
    /// A fixed field is always built as Pflicht, whatever the checkbox says. Values are
    /// de-duplicated by ordinal comparison, e.g. "a\r\n a \n\nb" yields a, a, b after trimming and
    /// filtering, then a, b.
    /// </summary>
    public Feld Baue() => new(Schluessel, Bezeichnung.Trim(), Typ, IstFest || Pflicht)
    {
        Hilfe = Hilfe.Trim(),
        Werte = MitWerten ? Werte.Distinct(StringComparer.Ordinal).ToList() : [],
        Vorgabe = Feldwerte.Normalisiere(Typ, Vorgabe),
    };

    [ObservableProperty]
    private string bezeichnung = "";

    partial void OnBezeichnungChanged(string value)
    {
        // Leaving this entry out means its own current key is not treated as a collision with
        // itself.
        if (!SchluesselFest)
            Schluessel = EigeneVorlagen.Schluessel(value,
                _liste.Where(x => x != this).Select(x => x.Schluessel));
        // Notified even when the key is fixed, because the property setter does not check
        // SchluesselFest.
        OnPropertyChanged(nameof(SchluesselText));
        _editor.Geaendert();
    }

    [ObservableProperty]
    private Werttyp typ;

    /// <summary>
    /// Changing the type changes which labels, hints and value box are shown.
    /// </summary>
    partial void OnTypChanged(Werttyp value)
    {
        OnPropertyChanged(nameof(TypName));
        OnPropertyChanged(nameof(MitWerten));
        OnPropertyChanged(nameof(WerteBeschriftung));
        OnPropertyChanged(nameof(WerteHinweis));
        OnPropertyChanged(nameof(VorgabeHinweis));
        _editor.Geaendert();
    }

    [ObservableProperty]
    private bool pflicht;

    partial void OnPflichtChanged(bool value)
    {
        OnPropertyChanged(nameof(PflichtText));
        _editor.Geaendert();
    }

    [ObservableProperty] private string hilfe = "";
    partial void OnHilfeChanged(string value) => _editor.Geaendert();

    [ObservableProperty] private string werteText = "";
    partial void OnWerteTextChanged(string value) => _editor.Geaendert();

    [ObservableProperty]
    private string vorgabe = "";
    partial void OnVorgabeChanged(string value)
    {
        OnPropertyChanged(nameof(VorgabeText));
        _editor.Geaendert();
    }
}

/// <summary>Eine Bildrolle der Vorlage für den Editor.</summary>
public partial class RolleEintragVM : ObservableObject
{
    private readonly VorlageEditorVM _editor;
    private readonly ObservableCollection<RolleEintragVM> _liste;
    private bool _schluesselFest;

    public RolleEintragVM(VorlageEditorVM editor, ObservableCollection<RolleEintragVM> liste, Bildrolle r,
        bool schluesselFest = false)
    {
        _editor = editor;
        _liste = liste;
        Schluessel = r.Schluessel;
        SchluesselFest = schluesselFest;
        bezeichnung = r.Bezeichnung;
        pflicht = r.Pflicht;
        // Anzahl is at least 1 even for optional roles that were stored with Benoetigt 0, so the 1
        // to 10 picker always has a valid selection.
        anzahl = Math.Max(1, r.Benoetigt);
        hinweis = r.Hinweis;
    }

    public string Schluessel { get; private set; }

    /// <inheritdoc cref="FeldEintragVM.SchluesselFest"/>
    public bool SchluesselFest
    {
        get => _schluesselFest;
        set
        {
            _schluesselFest = value;
            OnPropertyChanged(nameof(SchluesselText));
        }
    }

    public string SchluesselText => SchluesselFest ? Schluessel : Schluessel + " (vorläufig)";

    /// <summary>
    /// Examples: Pflicht off gives "optional"; Pflicht with Anzahl 3 gives "Pflicht · 3 Fotos".
    /// </summary>
    public string PflichtText => !Pflicht ? "optional"
        : Anzahl <= 1 ? "Pflicht"
        : $"Pflicht · {Anzahl} Fotos";

    /// <summary>
    /// The choices offered for Anzahl are 1 to 10.
    /// </summary>
    public IReadOnlyList<int> Anzahlen { get; } = Enumerable.Range(1, 10).ToList();

    /// <summary>
    /// Benoetigt is 0 for an optional role and at least 1 for a required one: Pflicht off with
    /// Anzahl 4 gives 0, Pflicht on with Anzahl 0 gives 1.
    /// </summary>
    public Bildrolle Baue() => new(
        Schluessel, Bezeichnung.Trim(), Pflicht ? Math.Max(1, Anzahl) : 0, Pflicht)
    { Hinweis = Hinweis.Trim() };

    [ObservableProperty]
    private string bezeichnung = "";

    partial void OnBezeichnungChanged(string value)
    {
        if (!SchluesselFest)
            Schluessel = EigeneVorlagen.Schluessel(value,
                _liste.Where(x => x != this).Select(x => x.Schluessel));
        OnPropertyChanged(nameof(SchluesselText));
        _editor.Geaendert();
    }

    [ObservableProperty]
    private bool pflicht;

    partial void OnPflichtChanged(bool value)
    {
        OnPropertyChanged(nameof(PflichtText));
        _editor.Geaendert();
    }

    [ObservableProperty]
    private int anzahl;

    /// <summary>
    /// Anzahl feeds the photo count shown in PflichtText.
    /// </summary>
    partial void OnAnzahlChanged(int value)
    {
        OnPropertyChanged(nameof(PflichtText));
        _editor.Geaendert();
    }

    /// <summary>
    /// Hinweis is kept untrimmed while editing and trimmed only in Baue.
    /// </summary>
    [ObservableProperty] private string hinweis = "";
    partial void OnHinweisChanged(string value) => _editor.Geaendert();
}
