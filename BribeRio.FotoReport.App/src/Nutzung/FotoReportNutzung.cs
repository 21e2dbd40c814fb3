using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BribeRio.FotoReport.App.ViewModels;
using BribeRio.Programmnutzung;

namespace BribeRio.FotoReport.App.Nutzung;

/// <summary>
/// Nutzungszählung von FotoReport: einmal am Tag eine anonyme Zeile an BribeRio aus den Zählwerten,
/// die dieses Programm selbst führt.
/// </summary>
public static class FotoReportNutzung
{
    /// <summary>Erster Versuch kurz nach dem Start.</summary>
    internal static readonly TimeSpan ErsterVersuch = TimeSpan.FromSeconds(20);

    /// <summary>Takt für die weiteren Versuche.</summary>
    internal static readonly TimeSpan Takt = TimeSpan.FromHours(1);

    /// <summary>
    /// Created lazily, so NurImSpeicher is read at first access of Melder.
    /// </summary>
    private static NutzungsMelder? _melder;
    private static DispatcherTimer? _takt;

    /// <summary>Melder dieses Programms, beim ersten Zugriff angelegt.</summary>
    public static NutzungsMelder Melder => _melder ??= new NutzungsMelder(
        "fotoreport",
        Fassung(),
        Einstellungen.Ordner,
        Nutzungszaehler.Stand,
        () => "de",
        new NutzungsOptionen { NurLesen = Einstellungen.NurImSpeicher, StandardSenden = true, Adresse = Adresse() });

    /// <summary>Beim Start einhängen: Takt für die Meldung und einmaliger Hinweis.</summary>
    public static void Starten(Window fenster)
    {
        if (Einstellungen.NurImSpeicher)
            return;
        // Dispatched onto the window's thread, so HauptVM is updated on the UI thread whatever
        // thread raises Geaendert.
        Melder.Geaendert += () => fenster.Dispatcher.InvokeAsync(() =>
            (fenster.DataContext as HauptVM)?.NutzungGeaendert());

        _takt = new DispatcherTimer(DispatcherPriority.Background) { Interval = ErsterVersuch };
        _takt.Tick += (_, _) =>
        {
            // The first tick comes 20 s after start, every later one hourly.
            // MeldenFallsFaelligAsync decides whether a report is due.
            _takt.Interval = Takt;
            // Not awaited. MeldenAsync swallows every failure except OutOfMemoryException, so the
            // timer is never interrupted.
            _ = MeldenAsync();
        };
        _takt.Start();

        if (!Melder.HinweisOffen)
            return;
        var warten = new DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
        warten.Tick += (_, _) =>
        {
            warten.Stop();
            // Checked again after the 4 s wait, because the window may be closed or the notice
            // acknowledged by then.
            if (!fenster.IsVisible || fenster.DataContext is not HauptVM haupt || !Melder.HinweisOffen)
                return;
            haupt.Melde("FotoReport sendet einmal am Tag anonyme Nutzungszahlen an BribeRio "
                        + "(Anzahl Berichte, Fotos, PDF – keine Inhalte). Abschalten: Hilfe › Nutzungszahlen senden.",
                false);
            // Acknowledged as soon as it is shown, so the notice appears only once.
            Melder.HinweisQuittieren();
        };
        warten.Start();
    }

    public static async Task MeldenAsync()
    {
        // When sending is switched off, nothing is attempted.
        if (Einstellungen.NurImSpeicher || !Melder.SendetAktuell)
            return;
        try
        {
            await Melder.MeldenFallsFaelligAsync();
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // der nächste Takt holt die Meldung nach
        }
    }

    /// <summary>Der angezeigte Hinweistext: was gesendet wird und seit wann.</summary>
    public static string Hinweistext() => Hinweistext(Melder);

    /// <summary>Wortlaut des Hinweises für den mitgegebenen Melder.</summary>
    internal static string Hinweistext(NutzungsMelder melder)
    {
        if (!melder.SendetUeberhaupt)
            return "Einmal am Tag von selbst an BribeRio: Anzahl neu angelegter Berichte, übernommener Fotos, "
                   + "erzeugter PDF und ihrer Seiten, dazu Fassung, Sprache, Land und Windows-Fassung – "
                   + "keine Fotos, Inhalte, Namen oder Kennung Ihres PCs." + "\n"
                   + "Diese Entwicklungsfassung sendet nie – nur die veröffentlichte Fassung sendet.";
        if (!melder.SendetAktuell)
            return "Abgeschaltet: FotoReport sendet nichts an BribeRio. "
                   + "Haken setzen, um wieder einmal am Tag zu senden.";
        return "Einmal am Tag von selbst an BribeRio: Anzahl neu angelegter Berichte, übernommener Fotos, "
               + "erzeugter PDF und ihrer Seiten, dazu Fassung, Sprache, Land und Windows-Fassung – "
               + "keine Fotos, Inhalte, Namen oder Kennung Ihres PCs." + "\n"
               + (melder.LetzterErfolgUtc is { } ok
                   ? "Zuletzt gesendet: " + ok.ToLocalTime().ToString("dd.MM.yyyy HH:mm") + " Uhr."
                   : "Noch nichts gesendet – der erste Bericht geht kurz nach dem Start hinaus, "
                     + "sobald der PC online ist.");
    }

    // The build writes the address from the MSBuild property Nutzungsadresse; empty or relative means
    // no address, so a development build never sends.
    private static Uri? Adresse() => Uri.TryCreate((Assembly.GetEntryAssembly() ?? typeof(FotoReportNutzung).Assembly)
        .GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "Nutzungsadresse")?.Value,
        UriKind.Absolute, out var adresse) ? adresse : null;

    /// <summary>
    /// Falls back to this assembly when there is no entry assembly, and to "?" when no
    /// informational version is set.
    /// </summary>
    private static string Fassung() => (Assembly.GetEntryAssembly() ?? typeof(FotoReportNutzung).Assembly)
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "?";
}
