/*
 * Keeps named usage counts in a JSON file in the settings folder. Each count re-reads the whole
 * file, adds to one value and writes it back under a single lock, so parallel counts within this
 * process do not lose increments. Read and write errors are swallowed. In memory-only mode nothing
 * is read or written, and Stand then returns an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace BribeRio.FotoReport.App.Nutzung;

/// <summary>
/// Die Zählwerte dieses Programms, abgelegt als JSON-Datei im Einstellungsordner.
/// </summary>
public static class Nutzungszaehler
{
    public const string Dateiname = "nutzungszaehler.json";
    private static string Datei => Path.Combine(Einstellungen.Ordner, Dateiname);
    private static readonly object Sperre = new();

    public static void Zaehle(string name, long anzahl = 1)
    {
        if (anzahl <= 0 || Einstellungen.NurImSpeicher)
            return;
        lock (Sperre)
        {
            Dictionary<string, long> stand = Lesen();
            long alt = stand.GetValueOrDefault(name);
            // The sum saturates instead of wrapping: with alt = long.MaxValue - 2 and anzahl = 5,
            // the stored value is long.MaxValue rather than a negative number.
            stand[name] = alt > long.MaxValue - anzahl ? long.MaxValue : alt + anzahl;
            Schreiben(stand);
        }
    }

    public static void ZaehleAusgabe(int seiten)
    {
        Zaehle("ausgaben", 1);
        // A negative page count becomes 0, which Zaehle then ignores, so only the output itself is
        // counted.
        Zaehle("seiten", Math.Max(0, seiten));
    }

    public static IReadOnlyDictionary<string, long> Stand()
    {
        lock (Sperre)
            return Lesen();
    }

    private static Dictionary<string, long> Lesen()
    {
        try
        {
            // An empty, missing or unreadable file all yield an empty dictionary, so counting
            // starts again from zero.
            if (!Einstellungen.NurImSpeicher && File.Exists(Datei))
                return JsonSerializer.Deserialize<Dictionary<string, long>>(File.ReadAllText(Datei)) ?? [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException
                                       or NotSupportedException)
        {
            // zählen ist nebensächlich - ein unlesbarer Zähler darf das Programm nicht stören
        }
        return [];
    }

    private static void Schreiben(Dictionary<string, long> stand)
    {
        try
        {
            Directory.CreateDirectory(Einstellungen.Ordner);
            // The JSON goes to a side file first and only then replaces the counter file, so an
            // aborted write leaves the previous counts intact.
            string neu = Datei + ".neu";
            File.WriteAllText(neu, JsonSerializer.Serialize(stand, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(neu, Datei, true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // nebensächlich - der Zähler zählt dann das nächste Mal wieder
        }
    }
}
