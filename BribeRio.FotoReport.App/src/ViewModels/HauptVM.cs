/*
 * Coordinates the main window's changing content. Aktuell holds the view being shown, and Editor
 * holds the open report separately so that it survives switches to the start, recent, examples,
 * company profile and template-editor views. Most switches first ask DarfWechseln, which lets an
 * open template editor refuse, and most of them save the open report before leaving it. Changes to
 * Aktuell or Editor lead to NavMarkieren, which updates the navigation list in place and selects
 * the matching entry while _navStill mutes the selection callback. A user's own selection goes
 * through OnNavGewaehltChanged into Navigiere. Template changes go through Vorlagenablage, then
 * EigeneLaden and Start.VorlagenNeu, and the listed file, format and data errors are reported
 * through Melde.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;

using BribeRio.FotoReport.App;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

using System.IO;
using System.Text.Json;
namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Die Hauptansicht mit wechselndem Inhalt und Kopfbereich. Hält den offenen Bericht und führt Start, Editor, Ausgabe,
/// Vorlagenbearbeitung und Firmenprofil zusammen.
/// </summary>
public partial class HauptVM : ObservableObject
{
    /// <summary>
    /// The content object currently shown. Its runtime type decides the header, the window title,
    /// the navigation selection and the output enter and leave hooks in OnAktuellChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Kopfzeile), nameof(Fenstertitel), nameof(ZeigtStart), nameof(ZeigtEditor))]
    private object aktuell;

    /// <summary>
    /// The open report, kept while other content is shown. It is null until the first report is
    /// opened, and HatBericht and the navigation's report group test exactly that.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Kopfzeile), nameof(Fenstertitel), nameof(HatBericht))]
    private EditorVM editor;

    /// <summary>Die eigenen Vorlagen, neu geladen nach Speichern, Löschen oder Importieren.</summary>
    public List<Vorlage> EigeneVorlagenListe { get; private set; } = new();

    /// <summary>
    /// Status text, where an empty string means no message is shown. Oeffne and MeldungSchliessen
    /// clear a message by setting it empty.
    /// </summary>
    [ObservableProperty]
    private string meldung = "";

    /// <summary>
    /// Marks Meldung as an error. Melde always sets it together with the text.
    /// </summary>
    [ObservableProperty]
    private bool meldungIstFehler;

    /// <summary>
    /// True while this class itself changes NavGewaehlt or the Navigation collection, so that
    /// OnNavGewaehltChanged ignores those changes instead of navigating again.
    /// </summary>
    private bool _navStill;

    /// <summary>
    /// Backing field for Beispiele, built on first access through the null-coalescing assignment.
    /// </summary>
    private BeispieleVM _beispiele;

    /// <summary>
    /// The order matters. Einstellungen comes first because the company profile and the template
    /// folder are derived from it. Templates load before Start and Zuletzt exist, and NavMarkieren
    /// returns early while either of those is still null.
    /// </summary>
    public HauptVM()
    {
        Einstellungen = Einstellungen.Laden();
        Firma = Firmenprofil.Laden(Einstellungen.Ordner);
        // In in-memory mode the templates go to a temp folder of their own per run. The suffix is
        // the first 8 of the 32 hex digits of a new Guid in "N" format.
        Vorlagenablage = new EigeneVorlagen(Einstellungen.NurImSpeicher
            ? Path.Combine(Path.GetTempPath(), "BribeRio FotoReport Vorlagen " + Guid.NewGuid().ToString("N").Substring(0, 8))
            : Path.Combine(Einstellungen.Ordner, "Vorlagen"));
        EigeneLaden();
        Start = new StartVM(this);
        Zuletzt = new ZuletztVM(this);
        // Opens on the recent reports when there are any, otherwise on the start view. Assigning
        // the field bypasses the generated setter, so OnAktuellChanged does not run, which is why
        // NavMarkieren is called explicitly next.
        aktuell = Zuletzt.HatBerichte ? Zuletzt : Start;
        NavMarkieren();
    }

    public Einstellungen Einstellungen { get; }

    public Firmenprofil Firma { get; set; }

    public StartVM Start { get; }

    public EigeneVorlagen Vorlagenablage { get; }

    public bool ZeigtStart => Aktuell is StartVM;

    public bool ZeigtEditor => Aktuell is EditorVM;

    public bool HatBericht => Editor is not null;

    /// <summary>Vorlagen-Beispiele mit eigener Liste und Vorschau (erst beim Zeigen aufgebaut).</summary>
    public BeispieleVM Beispiele => _beispiele ??= new BeispieleVM(this);

    /// <summary>Die Kopfzeile je nach gezeigtem Inhalt.</summary>
    public string? Kopfzeile => Aktuell switch
    {
        EditorVM e => e.Titelzeile,
        AusgabeVM a => a.Editor.Titelzeile + " · Vorschau und Ausgabe",
        FirmaVM => "Firmenprofil",
        VorlageEditorVM ve => ve.Titelzeile,
        _ => "",
    };

    /// <summary>
    /// The program name is appended after a dash only for a non-empty header. For example,
    /// "Firmenprofil" gives "Firmenprofil – BribeRio FotoReport", while an empty or null header
    /// gives the bare program name.
    /// </summary>
    public string Fenstertitel => Kopfzeile is { Length: > 0 } t ? t + " – BribeRio FotoReport" : "BribeRio FotoReport";

    /// <summary>Der Programmname aus der Freigabe.</summary>
    public string Fassung => Freigabe.Programmname;

    /// <summary>Dunkles Farbschema an oder aus, wird gewählt und in den Einstellungen gemerkt.</summary>
    public bool Dunkel
    {
        // Read from ThemeManager rather than from a field, so the value matches the theme actually
        // applied.
        get => ThemeManager.IsDark;
        set
        {
            // ThemaWechseln flips the current state rather than setting a value, so it runs only
            // when the requested value differs.
            if (value != ThemeManager.IsDark)
            {
                ThemaWechseln();
            }

            // Raised even when nothing changed, so a bound toggle re-reads the actual theme.
            OnPropertyChanged(nameof(Dunkel));
        }
    }

    /// <summary>
    /// Kopfzeile and Fenstertitel are computed and have no setter, so a change to the report title
    /// has to be announced here. The report's navigation entry is also renamed.
    /// </summary>
    public void KopfzeileMelden()
    {
        OnPropertyChanged(nameof(Kopfzeile));
        OnPropertyChanged(nameof(Fenstertitel));
        NavTitel();
    }

    /// <summary>
    /// Fragt eine offene Vorlagenbearbeitung, ob sie verlassen werden darf; sonst ist der Wechsel immer erlaubt.
    /// </summary>
    public bool DarfWechseln()
    {
        // Only an open template editor can refuse; any other content allows the switch.
        if (Aktuell is VorlageEditorVM ve && !ve.DarfVerlassen())
        {
            return false;
        }

        return true;
    }

    [RelayCommand]
    private void NeuerBericht()
    {
        // Leads to the start view, where a template is chosen. The overload taking a Vorlage is
        // what creates the report.
        if (DarfWechseln())
        {
            ZeigeStart();
        }
    }

    [RelayCommand]
    private void Ausgabe()
    {
        // Runs only with an open report and when output is not already shown. The switch itself
        // goes through the editor's ZurAusgabe command.
        if (Editor is not null && Aktuell is not AusgabeVM && DarfWechseln())
        {
            Editor.ZurAusgabeCommand.Execute(null);
        }
    }

    [RelayCommand]
    private void Ueber() => UeberFenster.Zeigen();

    /// <summary>
    /// Text and error flag are always set together. An empty text hides the message, as in Oeffne.
    /// </summary>
    public void Melde(string text, bool fehler = false) { Meldung = text; MeldungIstFehler = fehler; }

    /// <summary>Zeigt die Vorlagenansicht. Vor dem Wechsel wird der offene Bericht gespeichert, damit nichts verloren geht.</summary>
    [RelayCommand]
    private void ZeigeStart()
    {
        if (!DarfWechseln())
        {
            return;
        }
        Editor?.JetztSpeichern();
        // StartAktualisiert returns the same Start instance, so the start view keeps its selection
        // across switches.
        Aktuell = StartAktualisiert();
    }

    /// <summary>Die Startansicht für den Wechsel dorthin.</summary>
    public StartVM StartAktualisiert() => Start;

    /// <summary>Zeigt das Firmenprofil, sofern die offene Vorlagenbearbeitung verlassen werden darf.</summary>
    [RelayCommand]
    private void ZeigeFirma()
    {
        if (DarfWechseln())
        {
            // Unlike ZeigeStart, this does not save the open report. FirmaVM receives the content
            // it replaces.
            Aktuell = new FirmaVM(this, Aktuell);
        }
    }

    [RelayCommand]
    private void MeldungSchliessen() => Meldung = "";

    [RelayCommand]
    private void ThemaWechseln()
    {
        // Flips relative to the current theme, applies it and writes "dark" or "light" to the
        // settings at once.
        var nachDunkel = !ThemeManager.IsDark;
        ThemeManager.Apply(nachDunkel);
        Einstellungen.Thema = nachDunkel ? "dark" : "light";
        Einstellungen.Speichern();
    }

    /// <summary>Zurück zum offenen Bericht, etwa nach dem Firmenprofil.</summary>
    [RelayCommand]
    public void ZeigeEditor()
    {
        // Does nothing without an open report. Nothing is saved here because the editor itself is
        // what gets shown.
        if (Editor is not null && DarfWechseln())
        {
            Aktuell = Editor;
        }
    }

    /// <summary>
    /// Neuer Bericht nach einer Vorlage aus dem Start: Ordner im Projektordner anlegen, Name aus Vorlagenname und Zeitpunkt.
    /// </summary>
    public void NeuerBericht(Vorlage vorlage)
    {
        // The project is built from the template and the standard catalog, then its folder is
        // created, then it is opened. IO and access errors at any of these steps end in an error
        // message.
        try
        {
            var katalog = VorlagenKatalog.Standard;
            var projekt = Projekt.Neu(vorlage, katalog);
            // Berichte landen direkt im eingestellten Projektordner.
            // Im Vorführmodus im temporären Ordner.
            var basis = Einstellungen.NurImSpeicher
                ? Path.Combine(Path.GetTempPath(), "BribeRio FotoReport Berichte")
                : Einstellungen.ProjektordnerAufgeloest;
            // Creates the base folder when missing. CreateDirectory does nothing if the folder
            // already exists.
            Directory.CreateDirectory(basis);
            // The timestamp uses only digits, '-' and a space, so only characters from the
            // template name can be invalid for a file name.
            var name = $"{vorlage.Name} {DateTime.Now:yyyy-MM-dd HHmm}";
            // Replaces each character not allowed in file names with '-'. For example, a template
            // named "A/B" becomes "A-B" followed by the timestamp.
            foreach (var ungueltig in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(ungueltig, '-');
            }

            var ordner = Path.Combine(basis, name);
            // The unsuffixed name counts as the first, so suffixes start at " (2)", then " (3)".
            // The timestamp has minute resolution, so a second report from the same template
            // within that minute lands here.
            var zaehler = 2;
            while (Directory.Exists(ordner))
            {
                ordner = Path.Combine(basis, $"{name} ({zaehler})");
                zaehler++;
            }

            // The project is written into the new folder first. The usage counter only increments
            // once that has succeeded.
            var ablage = ProjektAblage.Anlegen(ordner, projekt);
            Nutzung.Nutzungszaehler.Zaehle("berichte_neu");
            // Oeffne saves and closes any report that was open before.
            Oeffne(ablage, projekt);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Melde("Der Bericht ließ sich nicht anlegen: " + ex.Message, true);
        }
    }

    public void OeffneProjekt(string pfad)
    {
        try
        {
            // The given path is passed on to ProjektAblage.Oeffnen. The catch list covers IO,
            // access, format, JSON and SQLite errors, so an unreadable or foreign file produces a
            // message instead of an exception.
            var (ablage, projekt) = ProjektAblage.Oeffnen(pfad);
            Oeffne(ablage, projekt);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException or SqliteException or FormatException or JsonException)
        {
            Melde("Der Bericht ließ sich nicht öffnen: " + ex.Message, true);
        }
    }

    public void Oeffne(ProjektAblage ablage, Projekt p)
    {
        // The previous editor is saved, then closed, before the new EditorVM replaces it. Setting
        // Editor runs OnEditorChanged, which adds the report group to the navigation.
        Editor?.JetztSpeichern();
        Editor?.Schliessen();
        Editor = new EditorVM(this, ablage, p);
        // Remembers the folder for the recent-reports list.
        Einstellungen.MerkeZuletzt(ablage.Ordner);
        Melde("");
        // Set last, so the navigation marks the new report's entry.
        Aktuell = Editor;
    }

    /// <summary>
    /// Legt einen Musterbericht im Unterordner „Musterbericht“ des Einstellungsordners an, oder unter dem übergebenen Ziel,
    /// und öffnet ihn.
    /// </summary>
    public async Task MusterberichtOeffnenAsync(string? ziel = null)
    {
        // Unlike NeuerBericht with a template, this path checks DarfWechseln itself before
        // anything is created.
        if (!DarfWechseln())
        {
            return;
        }
        var basis = ziel
            ?? Path.Combine(Einstellungen.Ordner, "Musterbericht");
        // Seconds are in the folder name, so repeated calls get separate report folders unless two
        // fall within the same second.
        var ordner = Path.Combine(basis, $"Musterbericht {DateTime.Now:yyyy-MM-dd HHmmss}");
        // The photo folder is shared by all sample reports under the base folder and is removed
        // before KanalAnlegen runs with it.
        var fotos = Path.Combine(basis, "Musterfotos");
        Melde("Musterbericht wird angelegt …");
        try
        {
            // The file work runs on a thread-pool thread so the UI stays responsive. When called
            // from the UI thread, the await resumes there before Oeffne changes bound properties.
            var (abl, pr) = await Task.Run(() =>
            {
                if (Directory.Exists(fotos))
                {
                    Directory.Delete(fotos, true);
                }
                return Musterprojekt.KanalAnlegen(ordner, fotos);
            });
            Oeffne(abl, pr);
            Melde("Musterbericht geöffnet. Angaben und Personen darin sind erfunden, die Fotos sind Beispielfotos.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            Melde("Der Musterbericht ließ sich nicht anlegen: " + ex.Message, true);
        }
    }

    public async Task BeispielOeffnenAsync(Vorlagenbeispiel beispiel, string? ziel = null)
    {
        if (!DarfWechseln())
        {
            return;
        }
        // Unlike the sample report, the base folder follows in-memory mode. An explicit ziel takes
        // precedence either way.
        var basis = ziel ?? (Einstellungen.NurImSpeicher
            ? Path.Combine(Path.GetTempPath(), "BribeRio FotoReport Beispiele")
            : Path.Combine(Einstellungen.Ordner, "Beispiele"));
        var name = $"{beispiel.Titel} {DateTime.Now:yyyy-MM-dd HHmmss}";
        // Example titles go into the folder name, so invalid file name characters are replaced
        // with '-', as in NeuerBericht.
        foreach (var ungueltig in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(ungueltig, '-');
        }
        var ordner = Path.Combine(basis, name);
        Melde($"Beispiel „{beispiel.Titel}“ wird angelegt …");
        try
        {
            // beispiel.Anlegen creates its copy off the UI thread. ArgumentException is also
            // caught here, in addition to the IO and state errors.
            var (ablage, projekt) = await Task.Run(() => beispiel.Anlegen(ordner));
            Oeffne(ablage, projekt);
            Melde($"Beispiel „{beispiel.Titel}“ geöffnet – eine eigene Kopie zum Ausprobieren. Angaben und Personen sind erfunden, die Fotos sind frei lizenzierte Beispielfotos.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            Melde("Das Beispiel ließ sich nicht anlegen: " + ex.Message, true);
        }
    }

    /// <summary>Lädt die eigenen Vorlagen neu; nicht lesbare Dateien werden übergangen und gemeldet.</summary>
    public void EigeneLaden()
    {
        var fehler = new List<string>();
        // The whole list is replaced. Laden adds one entry to fehler per unreadable file, and the
        // entries are joined with "; " into a single error message.
        EigeneVorlagenListe = Vorlagenablage.Laden(fehler);
        if (fehler.Count > 0)
        {
            Melde("Nicht lesbare Vorlage übersprungen: " + string.Join("; ", fehler), true);
        }
    }

    /// <summary>
    /// Looks the Id up in the last loaded list. It returns null when the template is not there, for
    /// example after a deletion.
    /// </summary>
    public Vorlage? EigeneVorlage(string id) => EigeneVorlagenListe.FirstOrDefault(v => v.Id == id);

    /// <summary>
    /// Exceptions from Speichern propagate to the caller, and GestaltungAlsVorlage catches them.
    /// Callers use the returned object because its Id and Fassung come from the storage.
    /// </summary>
    public Vorlage VorlageSpeichern(Vorlage v)
    {
        var gespeichert = Vorlagenablage.Speichern(v);
        EigeneLaden();
        // The start view reloads its lists and selects the saved template.
        Start.VorlagenNeu(gespeichert.Id);
        return gespeichert;
    }

    [RelayCommand]
    public void NeueVorlage()
    {
        if (!DarfWechseln())
        {
            return;
        }
        // An empty template named "Neue Vorlage" opens in the template editor. Nothing is stored
        // until the editor saves it.
        Aktuell = new VorlageEditorVM(this, EigeneVorlagen.Leer("Neue Vorlage"), Aktuell, "Neue eigene Vorlage, noch nicht gespeichert");
    }

    /// <summary>Vorlage öffnen: eigene direkt, alle anderen als noch nicht gespeicherte Kopie.</summary>
    public void VorlageBearbeiten(Vorlage v)
    {
        if (!DarfWechseln())
        {
            return;
        }
        // An own template opens directly only while it is still in the loaded list. A catalog
        // template, or an own one no longer found, opens as an unsaved copy whose label says where
        // it came from.
        if (v.Eigene && EigeneVorlage(v.Id) is { } eigene)
        {
            Aktuell = new VorlageEditorVM(this, eigene, Aktuell);
            return;
        }
        var kopie = EigeneVorlagen.KopieVon(v);
        Aktuell = new VorlageEditorVM(this, kopie, Aktuell, $"Kopie von „{v.Name}“ ({(v.Eigene ? "eigene Vorlage" : "Katalog")}), noch nicht gespeichert");
    }

    public void VorlageKopieren(Vorlage v)
    {
        if (!DarfWechseln())
        {
            return;
        }
        // Unlike VorlageBearbeiten, the copy's name gets " (Kopie)" appended.
        var kopie = EigeneVorlagen.KopieVon(v, v.Name + " (Kopie)");
        Aktuell = new VorlageEditorVM(this, kopie, Aktuell, $"Kopie von „{v.Name}“, noch nicht gespeichert");
    }

    public void VorlageLoeschen(Vorlage v)
    {
        // Only own templates can be deleted; for any other template the call returns without a
        // message.
        if (!v.Eigene)
        {
            return;
        }
        // The confirmation is asked only outside in-memory mode; in that mode deletion happens
        // straight away. Any result other than OK cancels.
        if (!Einstellungen.NurImSpeicher && System.Windows.MessageBox.Show(Fenster,
                $"Die eigene Vorlage „{v.Name}“ aus der Liste nehmen?\n\nBerichte, die mit ihr angelegt wurden, behalten ihre Kopie der Vorlage. Die Datei wandert in den Unterordner „Gelöscht“ des Vorlagenordners.",
                "Vorlage löschen", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.OK)
        {
            return;
        }
        try
        {
            Vorlagenablage.Loeschen(v.Id);
            EigeneLaden();
            // null selects nothing, since the deleted template is no longer listed.
            Start.VorlagenNeu(null);
            Melde($"Vorlage „{v.Name}“ gelöscht. Berichte damit bleiben unverändert.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Melde("Die Vorlage ließ sich nicht löschen: " + ex.Message, true);
        }
    }

    /// <summary>Ausdrückliche Importfunktion: eine Vorlagendatei wählen, prüfen und in den Vorlagenordner übernehmen.</summary>
    [RelayCommand]
    public void VorlageImportieren()
    {
        // Import is not offered in in-memory mode.
        if (Einstellungen.NurImSpeicher)
        {
            return;
        }
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Vorlage importieren",
            Filter = "FotoReport-Vorlage (*.frvorlage)|*.frvorlage|Alle Dateien|*.*",
        };
        if (dlg.ShowDialog(Fenster) == true)
        {
            VorlagendateiImportieren(dlg.FileName);
        }
    }

    public void VorlagendateiImportieren(string datei)
    {
        if (!DarfWechseln())
        {
            return;
        }
        try
        {
            // The ids already loaded are passed along with the file.
            var importiert = Vorlagenablage.Importieren(datei, EigeneVorlagenListe.Select(x => x.Id));
            // The view switches to start before the reload, so the imported template is shown and
            // selected there.
            if (Aktuell is not StartVM)
            {
                Aktuell = StartAktualisiert();
            }
            EigeneLaden();
            Start.VorlagenNeu(importiert.Id);
            Melde($"Vorlage „{importiert.Name}“ importiert. Sie steht unter „Eigene Vorlagen“.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException or JsonException or InvalidOperationException)
        {
            Melde("Die Datei ließ sich nicht als Vorlage lesen: " + ex.Message, true);
        }
    }

    public void VorlageExportieren(Vorlage v)
    {
        if (Einstellungen.NurImSpeicher)
        {
            return;
        }
        var name = v.Name;
        // The template name becomes the suggested file name. For example, "A:B" is suggested as
        // "A-B.frvorlage".
        foreach (var ungueltig in Path.GetInvalidFileNameChars())
        {
            name = name.Replace(ungueltig, '-');
        }
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Vorlage exportieren",
            FileName = name + ".frvorlage",
            Filter = "FotoReport-Vorlage (*.frvorlage)|*.frvorlage",
        };
        // A cancelled dialog ends the export without a message.
        if (dlg.ShowDialog(Fenster) != true)
        {
            return;
        }
        try
        {
            // Eine Katalogvorlage wird als eigene Kopie exportiert.
            var herausgabe = v.Eigene ? v : EigeneVorlagen.KopieVon(v, v.Name);
            EigeneVorlagen.Exportieren(herausgabe, dlg.FileName);
            Melde($"Vorlage „{v.Name}“ exportiert: {Path.GetFileName(dlg.FileName)}. Auf einem anderen PC über Vorlagen › Importieren einlesen.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Melde("Die Vorlage ließ sich nicht exportieren: " + ex.Message, true);
        }
    }

    /// <summary>Öffnet den Vorlagenordner im Explorer, nicht im Vorführmodus.</summary>
    [RelayCommand]
    private void VorlagenordnerZeigen()
    {
        // Not available in in-memory mode.
        if (Einstellungen.NurImSpeicher)
        {
            return;
        }
        try
        {
            // Created first, so Explorer opens an existing folder even before any template has
            // been saved.
            Directory.CreateDirectory(Vorlagenablage.Ordner);
            // The path is quoted so that spaces do not split the argument.
            System.Diagnostics.Process.Start("explorer.exe", "\"" + Vorlagenablage.Ordner + "\"");
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            // Das Öffnen ist Komfort und soll kein Fenster abbrechen.
        }
    }

    /// <summary>Die Gestaltung des Berichts der Vorlage als Vorgabe mitgeben, neue Berichte beginnen damit.</summary>
    public void GestaltungAlsVorlage(Projekt p)
    {
        // A copy is made, so the report's own design is left untouched. Clearing the cover image
        // keeps a report's picture out of new reports.
        var g = p.Gestaltung.Kopie();
        g.DeckblattBild = null;
        // An own template still present in the list is updated in place and saved at once. Catalog
        // templates and templates carried in with a report instead go to the editor as an unsaved
        // copy.
        if (p.Vorlage.Eigene && EigeneVorlage(p.Vorlage.Id) is { } eigene)
        {
            try
            {
                // The with expression builds a changed copy of the record; eigene itself stays
                // unchanged.
                var aktualisiert = VorlageSpeichern(eigene with { Gestaltung = g });
                Melde($"Gestaltung als Vorgabe der Vorlage „{aktualisiert.Name}“ gespeichert (Fassung {aktualisiert.Fassung}). Neue Berichte beginnen damit.");
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
            {
                Melde("Die Vorlage ließ sich nicht speichern: " + ex.Message, true);
            }
            return;
        }
        // Katalog oder Mitgabe: als neue eigene Vorlage anlegen.
        var neue = EigeneVorlagen.KopieVon(p.Vorlage) with { Gestaltung = g };
        Aktuell = new VorlageEditorVM(this, neue, Aktuell, $"Kopie von „{p.Vorlage.Name}“ mit der Gestaltung des Berichts, noch nicht gespeichert");
        Melde("Die Gestaltung steckt in einer neuen eigenen Vorlage. Name prüfen und „Speichern“ wählen.");
    }

    /// <summary>
    /// The main window, used as owner for dialogs. It is null when no Application is running.
    /// </summary>
    public static System.Windows.Window? Fenster => System.Windows.Application.Current?.MainWindow;

    public ZuletztVM Zuletzt { get; }

    /// <summary>Ob die Nutzungszahlen gesendet werden dürfen; die Wahl wird beim Melder gespeichert.</summary>
    public bool NutzungszahlenSenden
    {
        // Any consent state other than Nein reads as allowed.
        get => Nutzung.FotoReportNutzung.Melder.Einwilligung != Programmnutzung.Einwilligung.Nein;
        set
        {
            if (value == NutzungszahlenSenden)
            {
                return;
            }
            // Zustimmen and Ablehnen report whether the choice was stored. NutzungGeaendert is
            // raised before that result is checked, so the bound control re-reads the stored state
            // even after a failure.
            var ok = value ? Nutzung.FotoReportNutzung.Melder.Zustimmen() : Nutzung.FotoReportNutzung.Melder.Ablehnen();
            NutzungGeaendert();
            if (!ok)
            {
                Melde("Die Einstellung zu den Nutzungszahlen ließ sich gerade nicht speichern.", true);
                return;
            }
            Melde(value
                ? "Nutzungszahlen eingeschaltet: FotoReport sendet wieder einmal am Tag von selbst."
                : "Nutzungszahlen abgeschaltet: FotoReport sendet nichts mehr an BribeRio.");
            if (value)
            {
                // The first send after opting in is started but not awaited, so its outcome is not
                // observed here.
                _ = Nutzung.FotoReportNutzung.MeldenAsync();
            }
        }
    }

    /// <summary>Der Hinweis zu den Nutzungszahlen.</summary>
    public string NutzungszahlenHinweis => Nutzung.FotoReportNutzung.Hinweistext();

    public void NutzungGeaendert()
    {
        // Both are raised because the hint text can depend on the consent state.
        OnPropertyChanged(nameof(NutzungszahlenSenden));
        OnPropertyChanged(nameof(NutzungszahlenHinweis));
    }

    /// <summary>Navigationsbereich ein- oder ausgeblendet, in den Einstellungen gemerkt.</summary>
    public bool NavSichtbar
    {
        // Stored in the settings and saved on each actual change.
        get => Einstellungen.Navigationsbereich;
        set
        {
            if (value == Einstellungen.Navigationsbereich)
            {
                return;
            }
            Einstellungen.Navigationsbereich = value;
            Einstellungen.Speichern();
            OnPropertyChanged(nameof(NavSichtbar));
        }
    }

    /// <summary>
    /// The fixed entries are created once and reused, because Angleichen and the selection compare
    /// entries by reference. Group headers use NavZiel.Gruppe and are skipped when selected.
    /// </summary>
    private readonly NavEintrag _navGruppeBerichte = new(NavZiel.Gruppe, "Berichte", "");
    private readonly NavEintrag _navNeu = new(NavZiel.NeuerBericht, "Neuer Bericht", "Vorlage wählen und einen neuen Bericht anlegen (Strg+N)");
    private readonly NavEintrag _navOeffnen = new(NavZiel.Oeffnen, "Bericht öffnen", "Zuletzt geöffnete Berichte – oder einen anderen Bericht suchen (Strg+O)");
    private readonly NavEintrag _navBeispiele = new(NavZiel.Beispiele, "Beispiele", "Fertige, fiktive Berichte zu jeder Vorlage – jedes Öffnen ist eine eigene Kopie");
    private readonly NavEintrag _navGruppeBericht = new(NavZiel.Gruppe, "Offener Bericht", "");
    /// <summary>
    /// Title and hint are filled in by NavTitel from the open report.
    /// </summary>
    private readonly NavEintrag _navBericht = new(NavZiel.Bericht, "Bericht", "");
    private readonly NavEintrag _navAusgabe = new(NavZiel.Ausgabe, "Vorschau und Ausgabe", "PDF für Kunden, intern oder als Auszug (Strg+P)");
    private readonly NavEintrag _navGruppeEinrichtung = new(NavZiel.Gruppe, "Einrichtung", "");
    /// <summary>
    /// The hint is set from the template editor's header in NavMarkieren.
    /// </summary>
    private readonly NavEintrag _navVorlage = new(NavZiel.Vorlage, "Vorlage bearbeiten", "");
    private readonly NavEintrag _navFirma = new(NavZiel.Firma, "Firmenprofil", "Logo, Anschrift, Fußzeile und Farbe der Berichte");

    /// <summary>Ein Eintrag je Bereich, je Titel wiederverwendet, damit die Navigation dieselben Einträge behält.</summary>
    private readonly Dictionary<string, NavEintrag> _navBereiche = new();

    /// <summary>Die Einträge der Navigation.</summary>
    public ObservableCollection<NavEintrag> Navigation { get; } = [];

    /// <summary>
    /// The entry selected in the navigation. NavMarkieren sets it with _navStill on, while a user's
    /// choice triggers navigation.
    /// </summary>
    [ObservableProperty]
    private NavEintrag? navGewaehlt;

    partial void OnAktuellChanged(object oldValue, object newValue)
    {
        if (oldValue == newValue)
        {
            return;
        }
        // Output is told it is being left before the new content is told it is entered.
        if (oldValue is AusgabeVM alt)
        {
            alt.Verlassen();
        }
        if (newValue is AusgabeVM neu)
        {
            neu.Betreten();
        }
        NavMarkieren();
    }

    partial void OnEditorChanged(EditorVM value)
    {
        // Adds or renames the report group whenever the open report is replaced.
        NavMarkieren();
    }

    partial void OnNavGewaehltChanged(NavEintrag? value)
    {
        // Headers are not destinations. Code-driven changes are ignored through _navStill.
        if (_navStill || value is null || value.IstGruppe)
        {
            return;
        }
        // Erst nach der laufenden Auswahländerung der Liste navigieren.
        var disp = System.Windows.Application.Current?.Dispatcher;
        if (disp is null)
        {
            // Without a Dispatcher it navigates synchronously. Afterwards NavMarkieren re-selects
            // the entry for what is actually shown, so a switch refused by DarfWechseln moves the
            // selection back.
            Navigiere(value);
            NavMarkieren();
            return;
        }
        disp.BeginInvoke(() => { Navigiere(value); NavMarkieren(); });
    }

    private void Navigiere(NavEintrag e)
    {
        // The Gruppe and Vorlage targets have no case here and do nothing.
        switch (e.Ziel)
        {
            case NavZiel.NeuerBericht:
                // The first area is the one whose count NavMarkieren shows on this entry.
                ZeigeVorlagen(Start.Bereiche.FirstOrDefault());
                break;
            case NavZiel.Bereich:
                ZeigeVorlagen(e.Bereich);
                break;
            case NavZiel.Oeffnen:
                ZeigeZuletzt();
                break;
            case NavZiel.Beispiele:
                ZeigeBeispiele();
                break;
            case NavZiel.Bericht:
                ZeigeEditor();
                break;
            case NavZiel.Ausgabe:
                Ausgabe();
                break;
            case NavZiel.Firma:
                // Checked because ZeigeFirma would otherwise put a new FirmaVM over the one
                // already shown.
                if (Aktuell is not FirmaVM)
                {
                    ZeigeFirma();
                }
                break;
        }
    }

    /// <summary>
    /// Zeigt die Vorlagenansicht und wählt darin den gegebenen Bereich; ein offener Bericht wird vor dem Wechsel gespeichert.
    /// </summary>
    public void ZeigeVorlagen(BereichEintrag? bereich)
    {
        if (!DarfWechseln())
        {
            return;
        }
        // Saving and switching happen only when the start view is not already shown.
        if (Aktuell is not StartVM)
        {
            Editor?.JetztSpeichern();
            Aktuell = StartAktualisiert();
        }
        if (bereich is not null)
        {
            // Matched by Titel rather than by reference, falling back to the first area when no
            // title matches.
            Start.GewaehlterBereich = Start.Bereiche.FirstOrDefault(b => b.Titel == bereich.Titel) ?? Start.Bereiche[0];
        }
    }

    /// <summary>Zeigt eine Katalogvorlage in ihrem Bereich und wählt sie aus.</summary>
    public void VorlageZeigen(string vorlageId)
    {
        // Finds the area whose Bereich holds the catalog template with this id. Areas without a
        // Bereich are skipped, and the first area is used when none matches.
        var bereich = Start.Bereiche.FirstOrDefault(b => b.Bereich is not null
            && VorlagenKatalog.Standard.Vorlagen.Any(v => v.Id == vorlageId && v.Bereich == b.Bereich));
        ZeigeVorlagen(bereich ?? Start.Bereiche.FirstOrDefault());
        // Selects the entry only if the switch happened and a catalog entry with that id is
        // listed.
        if (Aktuell is StartVM && Start.Vorlagen.FirstOrDefault(v => !v.IstEigene && v.Vorlage.Id == vorlageId) is { } vorlage)
        {
            Start.GewaehlteVorlage = vorlage;
        }
    }

    [RelayCommand]
    public void ZeigeZuletzt()
    {
        if (!DarfWechseln())
        {
            return;
        }
        Editor?.JetztSpeichern();
        // The list is refreshed before it is shown, after the open report has been saved.
        Zuletzt.Aktualisieren();
        Aktuell = Zuletzt;
    }

    /// <summary>Die Beispielansicht: die mitgelieferten Musterberichte.</summary>
    [RelayCommand]
    public void ZeigeBeispiele()
    {
        if (!DarfWechseln())
        {
            return;
        }
        Editor?.JetztSpeichern();
        Aktuell = Beispiele;
    }

    [RelayCommand]
    public void BerichtOeffnen()
    {
        // There is no file dialog in in-memory mode.
        if (Einstellungen.NurImSpeicher || !DarfWechseln())
        {
            return;
        }
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "Bericht öffnen",
            Filter = "FotoReport-Bericht (projekt.fotoreport)|projekt.fotoreport|Alle Dateien|*.*",
            InitialDirectory = Directory.Exists(Einstellungen.ProjektordnerAufgeloest) ? Einstellungen.ProjektordnerAufgeloest : "",
        };
        if (dlg.ShowDialog(Fenster) == true)
        {
            OeffneProjekt(dlg.FileName);
        }
    }

    /// <summary>Die Navigation auf den Stand der Ansicht bringen und die Zählwerte nachtragen.</summary>
    public void NavMarkieren()
    {
        // Returns until both views exist.
        if (Start is null || Zuletzt is null)
        {
            return;
        }
        // The first area's count is shown on "Neuer Bericht".
        var alle = Start.Bereiche.FirstOrDefault();
        _navNeu.Anzahl = Zahl(alle?.Anzahl ?? 0);
        _navBeispiele.Anzahl = Zahl(Vorlagenbeispiele.Alle.Count);

        // Die Einträge in fester Reihenfolge.
        var soll = new List<NavEintrag> { _navGruppeBerichte, _navNeu };
        // Every area except the "all" area gets an entry, in the order Start lists them.
        foreach (var b in Start.Bereiche.Where(b => !b.IstAlle))
        {
            // Reusing entries by title keeps their identity, so Angleichen leaves them in place.
            // Entries of areas that disappear stay in the dictionary but drop out of the
            // navigation.
            if (!_navBereiche.TryGetValue(b.Titel, out var e))
            {
                var hinweis = b.NurKern ? "Die häufigsten Vorlagen" : b.NurEigene
                    ? "Eigene Vorlagen des Betriebs: anlegen über Vorlagen › Neue Vorlage oder „Vorlage anpassen“"
                    : "Vorlagen im Bereich „" + b.Titel + "“";
                _navBereiche[b.Titel] = e = new NavEintrag(NavZiel.Bereich, b.Titel, hinweis);
            }
            // Bereich and count are refreshed on each call, including for reused entries.
            e.Bereich = b;
            e.Anzahl = Zahl(b.Anzahl);
            soll.Add(e);
        }
        soll.Add(_navOeffnen);
        soll.Add(_navBeispiele);
        // The report group appears only with an open report.
        if (Editor is not null)
        {
            NavTitel();
            soll.Add(_navGruppeBericht);
            soll.Add(_navBericht);
            soll.Add(_navAusgabe);
        }
        soll.Add(_navGruppeEinrichtung);
        // The template entry appears only while the template editor is shown.
        if (Aktuell is VorlageEditorVM ve)
        {
            _navVorlage.Hinweis = ve.Titelzeile;
            soll.Add(_navVorlage);
        }
        soll.Add(_navFirma);
        Angleichen(soll);

        // On the start view, the selected area's entry is chosen. The "all" area, or an area
        // without an entry, falls back to "Neuer Bericht".
        NavEintrag? gewaehlt = Aktuell switch
        {
            StartVM s => s.GewaehlterBereich is { IstAlle: false } b && _navBereiche.TryGetValue(b.Titel, out var e2) ? e2 : _navNeu,
            ZuletztVM => _navOeffnen,
            BeispieleVM => _navBeispiele,
            EditorVM => _navBericht,
            AusgabeVM => _navAusgabe,
            VorlageEditorVM => _navVorlage,
            FirmaVM => _navFirma,
            _ => null,
        };
        // With the flag on, this assignment does not navigate. The finally block resets the flag
        // even if a handler throws.
        _navStill = true;
        try { NavGewaehlt = gewaehlt; }
        finally { _navStill = false; }
    }

    /// <summary>Titel und Hinweis des Berichtseintrags nach dem offenen Bericht nachführen.</summary>
    private void NavTitel()
    {
        if (Editor is null)
        {
            return;
        }
        var p = Editor.Projekt;
        // An empty report title shows as "Neuer Bericht".
        _navBericht.Titel = p.Titel.Length > 0 ? p.Titel : "Neuer Bericht";
        _navBericht.Hinweis = Editor.Titelzeile + " · Vorlage „" + p.Vorlage.Name + "“";
    }

    /// <summary>
    /// Die Navigation nur so weit ändern wie nötig: überzählige Einträge entfernen und fehlende einfügen. Nur wenn sich die
    /// Reihenfolge verschoben hat, wird die Liste geleert und neu aufgebaut.
    /// </summary>
    private void Angleichen(List<NavEintrag> soll)
    {
            // For example, the list [A,B,C,D] against soll [A,C,E,D]: B is removed, giving
            // [A,C,D]. Their soll positions 0, 1, 3 ascend, so the list is kept, and E is inserted
            // at index 2. Against soll [A,D,C], the positions 0, 2, 1 fall, so the list is cleared
            // and rebuilt.
            _navStill = true;
            try
            {
                for (var i = Navigation.Count - 1; i >= 0; i--)
                {
                    // NavEintrag does not override Equals, so Contains matches by reference.
                    if (!soll.Contains(Navigation[i]))
                    {
                        Navigation.RemoveAt(i);
                    }
                }
                // Stimmt die Reihenfolge der verbliebenen Einträge nicht mehr, wird neu aufgebaut.
                var letztePosition = -1;
                foreach (var e in Navigation)
                {
                    var p = soll.IndexOf(e);
                    // A smaller position means the remaining entries are out of soll's order.
                    if (p < letztePosition)
                    {
                        Navigation.Clear();
                        break;
                    }
                    letztePosition = p;
                }
                for (var i = 0; i < soll.Count; i++)
                {
                    // Once the remaining entries are in order, every mismatch means soll[i] is
                    // missing. Inserting at i shifts the rest right into place.
                    if (i >= Navigation.Count || !ReferenceEquals(Navigation[i], soll[i]))
                    {
                        Navigation.Insert(i, soll[i]);
                    }
                }
            }
            finally
            {
                _navStill = false;
            }
    }

    /// <summary>
    /// Counts are formatted independently of the current culture.
    /// </summary>
    private static string Zahl(int n) => n.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
