/*
 * Lists up to twenty recently opened reports. For each folder in the settings' recent list, Lies
 * opens that report's projekt.fotoreport SQLite file read-only and builds an entry; missing or
 * unreadable files are skipped. The commands act on the entry they are passed, or on Gewaehlt when
 * none is passed. Removing an entry saves the settings, rebuilds the list and refreshes HauptVM's
 * navigation marks. After every rebuild, the earlier selection is restored by folder.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Ein früher geöffneter Bericht – die Angaben stehen in seiner eigenen Tabelle.</summary>
public sealed class ZuletztEintrag
{
    public required string Ordner { get; init; }
    public required string Titel { get; init; }
    public required string Nummer { get; init; }
    public required string Vorlage { get; init; }
    public required int Punkte { get; init; }
    public required int Bilder { get; init; }
    public required string Geaendert { get; init; }

    /// <summary>Elternordner des Berichts in Kurzform.</summary>
    public string Speicherort => Kurzpfad(Path.GetDirectoryName(Ordner.TrimEnd('\\', '/')) ?? Ordner);

    /// <summary>
    /// Pfad mit Kurzform: innerhalb der bekannten Ordner als „Programmdaten\…“, „Dokumente\…“, „Desktop\…“,
    /// „Bilder\…“, „Temp\…“ oder „Benutzerordner\…“.
    /// </summary>
    public static string Kurzpfad(string pfad)
    {
        (string Basis, string Kurz)[] karte =
        [
            (Einstellungen.Ordner, "Programmdaten"),
            (Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Dokumente"),
            (Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Desktop"),
            (Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Bilder"),
            (Path.GetTempPath().TrimEnd('\\'), "Temp"),
            (Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Benutzerordner"),
        ];
        // The first matching base wins, so a folder lying inside two bases, such as Documents
        // inside the user profile, gets the earlier name; the temp path has its trailing separator
        // trimmed so the checks below line up.
        foreach (var (basis, kurz) in karte)
        {
            // An empty base would turn the prefix check into a test for a leading backslash, so
            // empty bases are skipped.
            if (basis.Length == 0)
                continue;
            if (pfad.Equals(basis, StringComparison.OrdinalIgnoreCase))
                return kurz;
            // The added separator keeps base "D:\Daten" from matching "D:\Datenarchiv"; a path of
            // Documents plus "\Projekte\A" becomes "Dokumente\Projekte\A".
            if (pfad.StartsWith(basis + "\\", StringComparison.OrdinalIgnoreCase))
                return kurz + pfad[basis.Length..];
        }
        return pfad;
    }
}

/// <summary>
/// Liste der zuletzt geöffneten Berichte; die Angaben werden jeweils aus der Projektdatei des Berichts gelesen.
/// </summary>
public partial class ZuletztVM : ObservableObject
{
    private readonly HauptVM _haupt;

    public ZuletztVM(HauptVM haupt)
    {
        _haupt = haupt;
        Aktualisieren();
    }

    public ObservableCollection<ZuletztEintrag> Berichte { get; } = new();

    public bool HatBerichte => Berichte.Count > 0;
    public bool KeineBerichte => !HatBerichte;
    public string Titel => $"Zuletzt geöffnet ({Berichte.Count})";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OeffnenCommand), nameof(AusListeEntfernenCommand),
        nameof(OrdnerZeigenCommand))]
    private ZuletztEintrag? gewaehlt;

    public string StatusLinks => "Bericht doppelklicken zum Öffnen. Einen neuen Bericht legt eine Vorlage unter „Neuer Bericht“ an.";
    public string StatusMitte => $"{Berichte.Count} {(Berichte.Count == 1 ? "Bericht" : "Berichte")}";

    public string StatusRechts => BribeRio.FotoReport.Kern.Bericht.Freigabe.Programmname;

    public void Aktualisieren()
    {
        // The selected folder is kept before Clear, because clearing the list drops the old entry
        // objects.
        string? bisher = Gewaehlt?.Ordner;
        Berichte.Clear();
        // Unreadable folders are skipped without pulling in later ones, so fewer than twenty
        // entries may appear.
        foreach (string ordner in _haupt.Einstellungen.Zuletzt.Take(20))
        {
            ZuletztEintrag? e = Lies(ordner);
            if (e != null)
                Berichte.Add(e);
        }

        // Falls back to the first entry, or to null for an empty list, which disables the three
        // commands tied to the selection.
        Gewaehlt = Berichte.FirstOrDefault(b =>
                       string.Equals(b.Ordner, bisher, StringComparison.OrdinalIgnoreCase))
                   ?? Berichte.FirstOrDefault();
        // These properties are computed from Berichte.Count and raise no notification themselves,
        // so they are announced by hand after each rebuild.
        OnPropertyChanged(nameof(HatBerichte));
        OnPropertyChanged(nameof(KeineBerichte));
        OnPropertyChanged(nameof(Titel));
        OnPropertyChanged(nameof(StatusMitte));
    }

    private static ZuletztEintrag? Lies(string ordner)
    {
        string datei = Path.Combine(ordner, "projekt.fotoreport");
        if (!File.Exists(datei))
            return null;
        try
        {
            // Pooling is off so that disposing the connection releases the report file.
            var quelle = new SqliteConnectionStringBuilder { DataSource = datei, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
            using var c = new SqliteConnection(quelle.ToString());
            string Wert(string sql)
            {
                using var b = c.CreateCommand();
                b.CommandText = sql;
                // A missing row or a non-text value yields an empty string.
                return b.ExecuteScalar() as string ?? "";
            }

            c.Open();
            string titel = Wert("SELECT wert FROM berichtswerte WHERE schluessel='titel'");
            string nummer = Wert("SELECT wert FROM berichtswerte WHERE schluessel='berichtsnummer'");
            string vorlage = Kern.Vorlagen.VorlagenJson.Lesen(Wert("SELECT wert FROM meta WHERE schluessel='vorlage'")).Vorlage.Name;
            long punkte, bilder;
            using (var b = c.CreateCommand())
            {
                b.CommandText = "SELECT count(*) FROM punkte";
                // SQLite count(*) comes back as a long, hence the cast before narrowing to int.
                punkte = (long)b.ExecuteScalar()!;
            }
            using (var b = c.CreateCommand())
            {
                b.CommandText = "SELECT count(*) FROM bilder WHERE ausgeblendet=0";
                bilder = (long)b.ExecuteScalar()!;
            }
            // The change date is the file's write time, not a value stored in the database.
            DateTime geaendert = File.GetLastWriteTime(datei);
            return new ZuletztEintrag
            {
                Ordner = ordner,
                Titel = titel.Length > 0 ? titel : "Ohne Titel",
                Nummer = nummer,
                Vorlage = vorlage,
                Punkte = (int)punkte,
                Bilder = (int)bilder,
                Geaendert = geaendert.ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.GetCultureInfo("de-DE")),
            };
        }
        catch (Exception ex) when (ex is SqliteException or IOException or UnauthorizedAccessException
                                       or System.Text.Json.JsonException or InvalidOperationException
                                       or NullReferenceException or FormatException)
        {
            return null; // beschädigt oder leer - die Liste fällt nicht um
        }
    }

    /// <summary>
    /// True when either the command parameter or the current selection provides an entry.
    /// </summary>
    private bool HatWahl(ZuletztEintrag? e) => (e ?? Gewaehlt) != null;

    [RelayCommand(CanExecute = nameof(HatWahl))]
    private void Oeffnen(ZuletztEintrag? e)
    {
        e ??= Gewaehlt;
        if (e != null)
            _haupt.OeffneProjekt(e.Ordner);
    }

    [RelayCommand]
    private void BerichtOeffnen() => _haupt.BerichtOeffnenCommand.Execute(null);

    [RelayCommand(CanExecute = nameof(HatWahl))]
    private void AusListeEntfernen(ZuletztEintrag? e)
    {
        e ??= Gewaehlt;
        if (e == null)
            return;
        // Every case-insensitive match of the folder is removed, so variants of the same folder
        // that differ only in case disappear together.
        _haupt.Einstellungen.Zuletzt.RemoveAll(z => string.Equals(z, e.Ordner, StringComparison.OrdinalIgnoreCase));
        _haupt.Einstellungen.Speichern();
        Aktualisieren();
        _haupt.NavMarkieren();
    }

    [RelayCommand(CanExecute = nameof(HatWahl))]
    private void OrdnerZeigen(ZuletztEintrag? e)
    {
        e ??= Gewaehlt;
        // Memory-only mode opens no Explorer window.
        if (e == null || Einstellungen.NurImSpeicher)
            return;
        try
        {
            Process.Start("explorer.exe", "\"" + e.Ordner + "\"");
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
        {
        }
    }
}
