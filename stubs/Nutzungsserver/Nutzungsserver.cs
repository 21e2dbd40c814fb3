// Stellvertreter für den Nutzungsserver von BribeRio, der nicht zu haben ist. Er nimmt nur auf
// 127.0.0.1 die Zeilen des NutzungsMelders an (HTTP POST), prüft ihre Felder, hängt jede
// angenommene Zeile an eine Datei und antwortet 204; eine fehlerhafte Zeile bekommt 400.
// Aufruf: Nutzungsserver PORT [DATEI]   (ohne DATEI: nutzung.log im aktuellen Ordner)
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace BribeRio.Stubs;

/// <summary>Der Stellvertreter-Server; hört nur auf der Loopback-Adresse.</summary>
public sealed class Nutzungsserver : IDisposable
{
    private static readonly string[] Felder = ["fassung", "land", "produkt", "sprache", "windows", "zaehler"];
    private static readonly string[] Windowsarten = ["10", "11", "server", "andere"];
    private readonly TcpListener _lauscher;
    private readonly string _datei;

    /// <summary>Startet den Server auf <paramref name="port"/> (0: ein freier) und schreibt nach <paramref name="datei"/>.</summary>
    public Nutzungsserver(int port, string datei)
    {
        _datei = datei;
        _lauscher = new TcpListener(IPAddress.Loopback, port);
        _lauscher.Start();
        Adresse = new Uri($"http://127.0.0.1:{((IPEndPoint)_lauscher.LocalEndpoint).Port}/");
        _ = Task.Run(Annehmen);
    }

    /// <summary>Die Adresse, an die der Melder sendet.</summary>
    public Uri Adresse { get; }

    /// <summary>Hält den Server an.</summary>
    public void Dispose() => _lauscher.Stop();

    /// <summary>Startet den Server auf PORT und läuft bis Strg+C.</summary>
    public static int Main(string[] args)
    {
        if (args.Length is < 1 or > 2 || !int.TryParse(args[0], out var port) || port is < 1 or > IPEndPoint.MaxPort)
        {
            Console.Error.WriteLine("Aufruf: Nutzungsserver PORT [DATEI]");
            return 2;
        }
        var datei = Path.GetFullPath(args.Length > 1 ? args[1] : "nutzung.log");
        using var server = new Nutzungsserver(port, datei);
        Console.WriteLine($"Nutzungsserver hört auf {server.Adresse}, angenommene Zeilen gehen nach {datei}. Ende mit Strg+C.");
        using var ende = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; ende.Set(); };
        ende.Wait();
        return 0;
    }

    // One request at a time, so appended lines never interleave.
    private async Task Annehmen()
    {
        while (true)
        {
            TcpClient verbindung;
            try
            {
                verbindung = await _lauscher.AcceptTcpClientAsync();
            }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
            {
                return;
            }
            using (verbindung)
            {
                try
                {
                    await Beantworten(verbindung.GetStream());
                }
                catch (IOException)
                {
                    // Die Gegenseite ist weg; die nächste Verbindung zählt.
                }
            }
        }
    }

    private async Task Beantworten(NetworkStream strom)
    {
        var (kopf, rumpf) = await Lesen(strom);
        string status;
        if (!kopf.StartsWith("POST ", StringComparison.Ordinal))
            status = "405 Method Not Allowed";
        else if (rumpf is null || Pruefen(rumpf) is not { } zeile)
            status = "400 Bad Request";
        else
        {
            File.AppendAllText(_datei, zeile + "\n");
            status = "204 No Content";
        }
        await strom.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
    }

    // The body is null when its length is missing or it is not UTF-8.
    private static async Task<(string Kopf, string? Rumpf)> Lesen(NetworkStream strom)
    {
        var kopf = new List<byte>();
        var zeichen = new byte[1];
        while (kopf.Count < 4 || kopf[^4] != '\r' || kopf[^3] != '\n' || kopf[^2] != '\r' || kopf[^1] != '\n')
        {
            await strom.ReadExactlyAsync(zeichen);
            kopf.Add(zeichen[0]);
        }
        var text = Encoding.ASCII.GetString(kopf.ToArray());
        var laenge = text.Split("\r\n").Select(z => z.Split(':', 2))
            .FirstOrDefault(t => t.Length == 2 && t[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))?[1];
        if (!int.TryParse(laenge, out var n) || n is < 0 or > 65536)
            return (text, null);
        var rumpf = new byte[n];
        await strom.ReadExactlyAsync(rumpf);
        try
        {
            return (text, new UTF8Encoding(false, true).GetString(rumpf));
        }
        catch (DecoderFallbackException)
        {
            return (text, null);
        }
    }

    // Exactly the six fields of the notice and nothing else, so a line carrying a machine identifier
    // is refused. Gives the line to store, or null.
    private static string? Pruefen(string rumpf)
    {
        var zeile = rumpf.TrimEnd('\r', '\n');
        if (zeile.Contains('\n'))
            return null;
        try
        {
            using var json = JsonDocument.Parse(zeile);
            var o = json.RootElement;
            if (o.ValueKind != JsonValueKind.Object || !o.EnumerateObject().Select(f => f.Name).Order().SequenceEqual(Felder))
                return null;
            string? Text(string name) => o.GetProperty(name) is { ValueKind: JsonValueKind.String } e ? e.GetString() : null;
            return Text("produkt") is { Length: > 0 } && Text("fassung") is { Length: > 0 } && Text("sprache") is { Length: > 0 }
                   && Text("land") is "" or [>= 'A' and <= 'Z', >= 'A' and <= 'Z']
                   && Windowsarten.Contains(Text("windows"))
                   && o.GetProperty("zaehler") is { ValueKind: JsonValueKind.Object } zaehler
                   && zaehler.EnumerateObject().All(z => z.Name.Length > 0 && z.Value.ValueKind == JsonValueKind.Number
                                                         && z.Value.TryGetInt64(out var n) && n >= 0)
                ? zeile
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
