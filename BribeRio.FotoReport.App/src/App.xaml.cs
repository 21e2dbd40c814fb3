/*
 * Starts the WPF application in one of three modes chosen from command-line switches: writing an
 * about-window image, writing a sample report PDF, or the main window, which may be driven for
 * screenshots. Both writing modes set NurImSpeicher and end the application with an exit code
 * before any view model exists. In normal use an unhandled UI exception first tries to save the
 * open report and then reports the error. Each switch's value is the argument that follows it.
 */
using System.IO;
using System.Windows;

using BribeRio.Programmnutzung;

using BribeRio.FotoReport.App.Nutzung;

namespace BribeRio.FotoReport.App;

/// <summary>
/// FotoReport-Anwendung.
/// Schalter: --daten ORDNER, --bildschirmfotos ZIEL, --ueberfenster ZIEL, --musterbericht ZIEL, --thema NAME.
/// </summary>
public partial class App : System.Windows.Application
{
    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);
        var args = e.Args;
        var daten = Wert(args, "--daten");
        // Runs before HauptVM is created, so the view model sees the chosen folder.
        if (daten != null) Einstellungen.Ordner = Path.GetFullPath(daten);
        var bildschirmfotos = Wert(args, "--bildschirmfotos");
        var ueberfenster = Wert(args, "--ueberfenster");
        if (ueberfenster != null)
        {
            Einstellungen.NurImSpeicher = true;
            // The about-window mode exits with the code BildSchreiben returns and skips everything
            // below.
            Shutdown(UeberFenster.BildSchreiben(Path.GetFullPath(ueberfenster)));
            return;
        }
        // Screenshot and sample-report runs also set NurImSpeicher, before HauptVM is created on
        // the next steps.
        if (bildschirmfotos != null || Wert(args, "--musterbericht") != null) Einstellungen.NurImSpeicher = true;
        var musterbericht = Wert(args, "--musterbericht");
        if (musterbericht != null)
        {
            System.Environment.ExitCode = MusterberichtSchreiben(Path.GetFullPath(musterbericht));
            Shutdown(System.Environment.ExitCode);
            return;
        }
        var vm = new ViewModels.HauptVM();
        // An explicit --thema wins, screenshot runs default to "hell", otherwise the saved setting
        // applies. Only "dunkel" or "dark" force the dark theme, and an empty name follows the
        // Windows preference.
        var thema = Wert(args, "--thema") ?? (bildschirmfotos != null ? "hell" : vm.Einstellungen.Thema);
        ThemeManager.Apply(thema == "dunkel" || thema == "dark" || (thema.Length == 0 && ThemeManager.WindowsPrefersDark()));
        var fenster = new MainWindow { DataContext = vm };
        MainWindow = fenster;
        // Screenshot mode returns before the exception handler is registered, the window is shown
        // and usage is started here.
        if (bildschirmfotos != null) { Bildschirmfotos.Starten(fenster, vm, Path.GetFullPath(bildschirmfotos)); return; }
        DispatcherUnhandledException += Unbehandelt;
        fenster.Show();
        FotoReportNutzung.Starten(fenster);
        // Opens the first positional argument that exists as a file or folder. Each switch also
        // skips its value, so "--thema dunkel C:\p" skips "dunkel" and opens C:\p.
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--", System.StringComparison.Ordinal)) { i++; continue; }
            if (Directory.Exists(args[i]) || File.Exists(args[i])) { vm.OeffneProjekt(args[i]); break; }
        }
    }
    static string? Wert(string[] args, string schalter)
    {
        // Only the first occurrence counts; a switch given as the last argument yields null.
        var i = System.Array.IndexOf(args, schalter);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }
    /// <summary>Schreibt den produktiv erzeugten Musterberichts-PDF nach ZIEL. Exitcodes:
    /// 0 erfolgreich, 1 Schreibfehler.</summary>
    static int MusterberichtSchreiben(string ziel)
    {
        // Eight hex digits of a new GUID keep concurrent runs in separate temporary folders.
        var quelle = Path.Combine(Path.GetTempPath(), "BribeRio FotoReport Muster " + System.Guid.NewGuid().ToString("N")[..8]);
        try
        {
            var (ablage, projekt) = BribeRio.FotoReport.Kern.Muster.Musterprojekt.KanalAnlegen(
                Path.Combine(quelle, "projekt"), Path.Combine(quelle, "kamera"));
            var zugriff = new BribeRio.FotoReport.Kern.Bilder.Bildzugriff(ablage);
            var auftrag = new BribeRio.FotoReport.Kern.Bericht.Berichtsauftrag(
                BribeRio.FotoReport.Kern.Bericht.AusgabeArt.Kunde,
                BribeRio.FotoReport.Kern.Bericht.Ausgabeprofil.EMail,
                BribeRio.FotoReport.Kern.Muster.Musterprojekt.Firma(),
                null,
                false)
            { Zeitpunkt = new System.DateTimeOffset(2026, 12, 04, 10, 0, 0, System.TimeSpan.FromHours(1)) };
            var ausgabe = BribeRio.FotoReport.Kern.Bericht.Berichtsausgabe.Erzeugen(
                projekt, zugriff, auftrag, null, System.Threading.CancellationToken.None);
            Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
            File.WriteAllBytes(ziel, ausgabe.Pdf.Pdf);
            System.Console.WriteLine($"{ziel}: {ausgabe.Pdf.Seiten} Seiten, {ausgabe.Pdf.Groesse} Byte");
            return 0;
        }
        catch (System.Exception ex) when (ex is IOException or System.UnauthorizedAccessException or System.InvalidOperationException)
        {
            System.Console.Error.WriteLine(ex.Message);
            return 1;
        }
        finally
        {
            // Cleanup errors are ignored so they cannot replace the exit code already chosen.
            try { Directory.Delete(quelle, true); } catch (IOException) { } catch (System.UnauthorizedAccessException) { }
        }
    }
    /// <summary>Sichert bei einem unbehandelten Fehler den Bericht und meldet ihn; die Ansicht bleibt geöffnet.</summary>
    void Unbehandelt(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // If the DataContext is not a HauptVM, the exception stays unhandled.
        if (MainWindow?.DataContext is ViewModels.HauptVM vm)
        {
            // A failing save is swallowed so that the message below is still shown.
            // JetztSpeichern reports its own write errors and leaves the report unsaved, so the
            // result is read back; without an open report there is nothing to save or mention.
            bool? gesichert = null;
            try { if (vm.Editor is { } editor) { editor.JetztSpeichern(); gesichert = !editor.Ungespeichert; } } catch (System.Exception) { gesichert = false; }
            vm.Melde("Unerwarteter Fehler: " + e.Exception.Message + gesichert switch
            {
                true => " Der Bericht wurde gesichert.",
                false => " Der Bericht konnte nicht gesichert werden.",
                null => ""
            }, fehler: true);
            // Marking it handled keeps the application running.
            e.Handled = true;
        }
    }

}
