using System.Text;
using System.Text.Json;
using BribeRio.Pdf.Engine;
using BribeRio.Tests.PdfEngine;

namespace BribeRio.Tests.PdfLesen;

/// <summary>Erzeugt Test-PDFs mit der Engine oder von Hand und prüft sie mit qpdf und poppler.</summary>
internal static class PdfWerkzeug
{
    /// <summary>Ein PDF der Engine mit einer Seite je Text.</summary>
    internal static byte[] Erzeugen(params string[] seiten) => Dokument(seiten).ToArray();

    internal static PdfDocument Dokument(params string[] seiten)
    {
        var dokument = new PdfDocument();
        foreach (var text in seiten)
            dokument.AddPage(300, 200).Canvas.DrawText(text, PdfTools.DejaVu, 14, 20, 40, PdfColor.Black);
        return dokument;
    }

    /// <summary>Die Seitentexte laut pdftotext, ohne Leerraum am Rand.</summary>
    internal static string[] Seiten(byte[] pdf) =>
        Ausfuehren("pdftotext", pdf, "{0}", "-").Split('\f')[..^1].Select(s => s.Trim()).ToArray();

    /// <summary>Lässt qpdf die Datei umschreiben und gibt das Ergebnis zurück.</summary>
    internal static byte[] Qpdf(byte[] pdf, params string[] schalter)
    {
        string ziel = Path.GetTempFileName();
        try
        {
            Ausfuehren("qpdf", pdf, [.. schalter, "{0}", ziel]);
            return File.ReadAllBytes(ziel);
        }
        finally { File.Delete(ziel); }
    }

    /// <summary>Startet ein Werkzeug über PdfTools.Run; {0} steht für die Eingabedatei.</summary>
    internal static string Ausfuehren(string programm, byte[] pdf, params string[] argumente) =>
        PdfTools.Run(pdf, programm, datei => argumente.Select(a => a.Replace("{0}", datei)).ToArray());

    /// <summary>Ein Abschnitt der JSON-Ausgabe von qpdf, etwa "outlines", "attachments" oder "qpdf" (alle Objekte).</summary>
    internal static JsonElement Json(byte[] pdf, string abschnitt) =>
        JsonDocument.Parse(Ausfuehren("qpdf", pdf, "--json", "--json-key=" + abschnitt, "{0}")).RootElement.GetProperty(abschnitt);

    /// <summary>Liest Objekte laut qpdf: ein Verweis wie "3 0 R" oder "trailer" gibt den Wert.</summary>
    internal static Func<string, JsonElement> Objekte(byte[] pdf)
    {
        var alle = Json(pdf, "qpdf")[1];
        return verweis => alle.GetProperty(verweis == "trailer" ? verweis : "obj:" + verweis).GetProperty("value");
    }

    /// <summary>
    /// Baut ein PDF von Hand mit klassischer Xref-Tabelle: Objekt i+1 ist objekte[i], Objekt 1 der Katalog.
    /// Bytes über 0x7F stehen als Latin-1-Zeichen im Text.
    /// </summary>
    internal static byte[] Roh(params string[] objekte)
    {
        var text = new StringBuilder("%PDF-1.7\n");
        var versatz = new List<int>();
        for (int i = 0; i < objekte.Length; i++)
        {
            versatz.Add(text.Length);
            text.Append($"{i + 1} 0 obj\n{objekte[i]}\nendobj\n");
        }
        int xref = text.Length;
        text.Append($"xref\n0 {objekte.Length + 1}\n0000000000 65535 f \n");
        foreach (int v in versatz) text.Append($"{v:D10} 00000 n \n");
        text.Append($"trailer\n<< /Size {objekte.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(text.ToString());
    }

    /// <summary>Ein Stream-Objekt mit passender Länge.</summary>
    internal static string Strom(string eintraege, byte[] daten) =>
        $"<< {eintraege} /Length {daten.Length} >>\nstream\n{Encoding.Latin1.GetString(daten)}\nendstream";

    /// <summary>Daten im zlib-Format, wie /FlateDecode sie erwartet.</summary>
    internal static byte[] Zlib(byte[] daten)
    {
        using var ziel = new MemoryStream();
        using (var zlib = new System.IO.Compression.ZLibStream(ziel, System.IO.Compression.CompressionLevel.Optimal)) zlib.Write(daten);
        return ziel.ToArray();
    }

    /// <summary>Katalog, Seitenbaum und eine Seite je Inhalt (Objekte 1 bis 2+n); weitere Objekte folgen.</summary>
    internal static List<string> Gerippe(string katalogZusatz, params string[] seitenZusatz)
    {
        var kinder = string.Join(' ', seitenZusatz.Select((_, i) => $"{i + 3} 0 R"));
        var objekte = new List<string>
        {
            $"<< /Type /Catalog /Pages 2 0 R {katalogZusatz} >>",
            $"<< /Type /Pages /Kids [{kinder}] /Count {seitenZusatz.Length} >>",
        };
        objekte.AddRange(seitenZusatz.Select(z => $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 200] {z} >>"));
        return objekte;
    }
}
