/*
 * Tests NutzungsMelder, which keeps consent, the notice state and the last successful report in a
 * data folder and sends counter reports to a Nutzungsserver. Each test instance gets a fresh temp
 * folder and a server on port 0, so the system picks a free port and Adresse carries it. Dispose
 * stops the server and deletes the folder. Empfangen reads the server's log, one JSON line per
 * report received, and stays empty while nothing has arrived.
 */
using System.Text.Json;
using BribeRio.Programmnutzung;
using BribeRio.Stubs;
using Xunit;

namespace BribeRio.Tests.Programmnutzung;

/// <summary>Der Melder gegen den Stellvertreter-Server auf einem freien Loopback-Port.</summary>
public sealed class NutzungsMelderTests : IDisposable
{
    private readonly string _ordner = Directory.CreateTempSubdirectory("nutzung").FullName;
    /// <summary>
    /// Current counters; a report carries their increase since the counters stored with the last
    /// success.
    /// </summary>
    private readonly Dictionary<string, long> _zaehler = new() { ["fotos"] = 10, ["berichte_neu"] = 2 };
    private readonly Nutzungsserver _server;

    public NutzungsMelderTests() => _server = new Nutzungsserver(0, Path.Combine(_ordner, "empfangen.log"));

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(_ordner, true);
    }

    private string Daten => Path.Combine(_ordner, "daten");

    private string[] Empfangen => File.Exists(Path.Combine(_ordner, "empfangen.log"))
        ? File.ReadAllLines(Path.Combine(_ordner, "empfangen.log"))
        : [];

    /// <summary>
    /// Each call builds a new melder on the same data folder, so a later instance sees what an
    /// earlier one stored.
    /// </summary>
    private NutzungsMelder Melder(string produkt = "fotoreport", bool nurLesen = false, bool standardSenden = true,
        bool mitAdresse = true) =>
        new(produkt, "1.0", Daten, () => _zaehler, () => "de", new NutzungsOptionen
        {
            NurLesen = nurLesen,
            StandardSenden = standardSenden,
            Adresse = mitAdresse ? _server.Adresse : null,
        });

    [Fact]
    public void EinwilligungUndHinweisBleibenUeberInstanzenErhalten()
    {
        var erster = Melder();
        Assert.True(erster.HinweisOffen);
        Assert.True(erster.Zustimmen());
        erster.HinweisQuittieren();
        var zweiter = Melder();
        Assert.Equal(Einwilligung.Ja, zweiter.Einwilligung);
        Assert.False(zweiter.HinweisOffen);
        Assert.True(zweiter.Ablehnen());
        Assert.Equal(Einwilligung.Nein, Melder().Einwilligung);
    }

    [Fact]
    public async Task FaelligeMeldungTraegtDenZuwachsUndKommtNurEinmalAmTag()
    {
        Directory.CreateDirectory(Daten);
        // Stored state: consent given, a success long ago, and 3 photos counted at that time.
        File.WriteAllText(Path.Combine(Daten, "programmnutzung.json"),
            """{"Einwilligung":"Ja","LetzterErfolgUtc":"2020-01-01T00:00:00Z","ZaehlerBeimErfolg":{"fotos":3}}""");
        var melder = Melder();
        var geaendert = 0;
        melder.Geaendert += () => geaendert++;

        Assert.Equal(MeldeErgebnis.Angenommen, await melder.MeldenFallsFaelligAsync());
        Assert.Equal(1, geaendert);
        using var zeile = JsonDocument.Parse(Assert.Single(Empfangen));
        var zaehler = zeile.RootElement.GetProperty("zaehler");
        // 10 current photos minus the stored 3 give 7; berichte_neu was not stored, counts from 0
        // and gives 2.
        Assert.Equal(7, zaehler.GetProperty("fotos").GetInt64());
        Assert.Equal(2, zaehler.GetProperty("berichte_neu").GetInt64());
        // A new instance reads the success just stored and does not send again, so the log keeps
        // one line.
        Assert.Equal(MeldeErgebnis.NichtFaellig, await Melder().MeldenFallsFaelligAsync());
        Assert.Single(Empfangen);
    }

    [Fact]
    public async Task NichtGesendeteMeldungenGebenIhrErgebnis()
    {
        // With no stored consent and StandardSenden false, nothing is sent.
        Assert.Equal(MeldeErgebnis.OhneZustimmung, await Melder(standardSenden: false).MeldenFallsFaelligAsync());
        var nurLesen = Melder(nurLesen: true);
        Assert.False(nurLesen.Zustimmen());
        Assert.Equal(MeldeErgebnis.Gesperrt, await nurLesen.MeldenFallsFaelligAsync());
        var ohneAdresse = Melder(mitAdresse: false);
        Assert.False(ohneAdresse.SendetUeberhaupt);
        Assert.Equal(MeldeErgebnis.Gesperrt, await ohneAdresse.MeldenFallsFaelligAsync());
        // An empty product name is dropped before sending and records no success time.
        var verworfen = Melder(produkt: "");
        Assert.Equal(MeldeErgebnis.Verworfen, await verworfen.MeldenFallsFaelligAsync());
        Assert.Null(verworfen.LetzterErfolgUtc);
        Assert.Empty(Empfangen);

        _server.Dispose();
        // With the server gone, a due report ends as SpaeterErneut rather than throwing.
        Assert.Equal(MeldeErgebnis.SpaeterErneut, await Melder().MeldenFallsFaelligAsync());
        var abgelehnt = Melder();
        Assert.True(abgelehnt.Ablehnen());
        Assert.Equal(MeldeErgebnis.OhneZustimmung, await abgelehnt.MeldenFallsFaelligAsync());
    }

    [Fact]
    public void WindowsAusserhalbVonWindowsIstAndere()
    {
        if (!OperatingSystem.IsWindows())
            Assert.Equal("andere", Umgebung.Windows());
    }
}
