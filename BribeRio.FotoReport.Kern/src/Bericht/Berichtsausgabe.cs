/*
 * Builds a report PDF from a project and saves it. Erzeugen runs the release check, assembles the
 * content and renders the PDF into an Ausgabe record without changing the project, so a preview
 * can call it freely. Speichern must come afterwards: it writes the bytes and is the only place
 * that appends an entry to the project's Ausgaben. The remaining helpers derive a file name,
 * format byte sizes with German number formatting and build a warning for e-mail reports over the
 * size limit.
 */
using System.Globalization;
using System.Security.Cryptography;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>Ergebnisse einer erstellten Datei; die Buchung am Projekt bleibt davon getrennt, damit die Vorschau keines erzeugt.</summary>
public sealed record Ausgabe(Berichtsauftrag Auftrag, Berichtsinhalt Inhalt, PdfErgebnis Pdf, Pruefergebnis Pruefung)
{
    /// <summary>
    /// Recomputed on every access from the profile and the PDF size.
    /// </summary>
    public string? Groessenhinweis => Berichtsausgabe.Groessenhinweis(this);
}

public static class Berichtsausgabe
{
    /// <summary>
    /// 10 × 1024 × 1024 = 10,485,760 bytes.
    /// </summary>
    public const long EMailGrenze = 10L * 1024 * 1024;

    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Erzeugt den Bericht, bucht ihn aber noch nicht am Projekt.</summary>
    public static Ausgabe Erzeugen(Projekt p, Bildzugriff zugriff, Berichtsauftrag auftrag,
        IProgress<(int Fertig, int Gesamt)>? fortschritt = null, CancellationToken abbruch = default)
    {
        // The check result is only stored in the Ausgabe; content creation continues whatever it
        // reports.
        Pruefergebnis pruefung = Freigabe.Pruefe(p, zugriff, auftrag);
        Berichtsinhalt inhalt = Freigabe.Erstellen(p, zugriff, auftrag, fortschritt, abbruch);
        PdfErgebnis pdf = PdfBericht.Erzeuge(inhalt);
        return new Ausgabe(auftrag, inhalt, pdf, pruefung);
    }

    /// <summary>Schreibt die PDF-Datei und trägt die Ausgabe am Projekt ein.</summary>
    public static AusgabeEintrag Speichern(Projekt p, Ausgabe a, string pfad)
    {
        // GetFullPath resolves a bare file name against the current directory, so the folder can
        // still be derived.
        string? ordner = Path.GetDirectoryName(Path.GetFullPath(pfad));
        Directory.CreateDirectory(ordner!);
        // Erst vollständig in eine temporäre Datei schreiben, dann das Ziel ersetzen.
        string tmp = Path.Combine(ordner!, "." + Path.GetFileName(pfad) + ".tmp");
        File.WriteAllBytes(tmp, a.Pdf.Pdf);
        // With overwrite true, an existing report of the same name is replaced only after the new
        // bytes are fully on disk.
        File.Move(tmp, pfad, overwrite: true);

        List<int> nummern = a.Inhalt.Punkte.Select(x => x.Nummer).ToList();
        // The entry stores the point numbers, the file name without its folder, the size, a
        // lowercase hex SHA-256 of the PDF bytes, the completeness flag and the number of gaps.
        var eintrag = new AusgabeEintrag(Guid.NewGuid(), a.Inhalt.Zeitpunkt, a.Inhalt.ArtText, a.Inhalt.ProfilName,
            a.Inhalt.Version, nummern, Path.GetFileName(pfad), a.Pdf.Groesse,
            Convert.ToHexStringLower(SHA256.HashData(a.Pdf.Pdf)), a.Inhalt.Vollstaendig, a.Inhalt.Luecken.Count);
        p.Ausgaben.Add(eintrag);
        return eintrag;
    }

    /// <summary>Dateiname aus Berichtsnummer, Titel, Version und Art, ohne unzulässige Zeichen.</summary>
    public static string Dateiname(Projekt p, Berichtsauftrag a)
    {
        var teile = new List<string>();
        // Empty report numbers and versions are left out, so no double spaces appear.
        if (p.Berichtsnummer.Length > 0) teile.Add(p.Berichtsnummer);
        teile.Add(p.Titel.Length > 0 ? p.Titel : p.Vorlage.Name);
        string? version = p.Berichtswert("version");
        if (version is { Length: > 0 }) teile.Add("v" + version);
        teile.Add(a.Art switch
        {
            AusgabeArt.Intern => "intern",
            AusgabeArt.Auszug => "Auszug " + string.Join(" ", Freigabe.PunkteFuer(p, a).Select(x => x.Kennung)),
            _                 => "Kundenbericht",
        });
        string name = string.Join(" ", teile);
        // Each invalid character becomes '-'.
        foreach (char zeichen in Path.GetInvalidFileNameChars()) name = name.Replace(zeichen, '-');
        // The name is cut to 120 characters and trailing spaces are removed before ".pdf" is
        // added, so the result is at most 124 characters.
        if (name.Length > 120) name = name[..120].TrimEnd();
        return name + ".pdf";
    }

    /// <summary>
    /// Examples: 1,500 gives "1 KB", and 5,500,000 gives "5,2 MB" (5.245 MiB with a German decimal
    /// comma).
    /// </summary>
    public static string Groesse(long bytes) =>
        bytes < 1024 ? $"{bytes} Byte"
      : bytes < 1048576 ? (bytes / 1024.0).ToString("0", De) + " KB"
      : (bytes / 1024.0 / 1024.0).ToString("0.0", De) + " MB";

    /// <summary>Hinweis, wenn ein Bericht für den E-Mail-Versand zu groß ist.</summary>
    public static string? Groessenhinweis(Ausgabe a)
    {
        // Records compare by value, so a profile equal to EMail also triggers the warning.
        if (a.Auftrag.Profil != Ausgabeprofil.EMail || a.Pdf.Groesse <= EMailGrenze) return null;
        // Names the three largest images with their sizes.
        var gewinner = string.Join(", ",
            a.Pdf.GroessteBilder(3).Select(kv => kv.Key + " (" + Groesse(kv.Value) + ")"));
        return $"Die Datei ist mit {Groesse(a.Pdf.Groesse)} größer als {Groesse(EMailGrenze)}, die viele Postfächer annehmen. " +
               $"Am meisten tragen bei: {gewinner}. Weniger Punkte als Auszug ausgeben oder Bilder zuschneiden; " +
               "eine stärkere Kompression würde Details unlesbar machen.";
    }
}
