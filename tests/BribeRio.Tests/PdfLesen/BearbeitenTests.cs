/*
 * Opens a hand-built PDF with PdfDocument.Open, changes its pages, saves it, and checks the result
 * with qpdf, pdfinfo and the text extraction from PdfWerkzeug. The source has links and outline
 * entries that reach page 2 by named destination or GoTo action. This lets the test show that they
 * are rewritten to point at the page objects directly. A second test builds a font without a space
 * glyph and shows that a tab in the text still yields whitespace in the extracted text.
 */
using System.Text;
using System.Text.Json;
using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

public sealed class BearbeitenTests
{
    /// <summary>
    /// Zwei Seiten mit Verweisen (URI, benanntes Ziel, GoTo-Aktion), dem benannten Ziel "ziel" auf Seite 2
    /// (dazu "alt" auf Seite 1 im Dests-Verzeichnis aus PDF 1.1) und einer Gliederung, deren Einträge über Ziel, benanntes Ziel und GoTo-Aktion auf die Seiten zeigen.
    /// </summary>
    internal static byte[] Quelle()
    {
        const string schrift = "/Resources << /Font << /F1 5 0 R >> >>";
        var objekte = Gerippe("/Outlines 7 0 R /Names << /Dests << /Names [(ziel) [4 0 R /Fit]] >> >> /Dests << /alt [3 0 R /Fit] >>",
            $"{schrift} /Contents 6 0 R /Annots [10 0 R 11 0 R 12 0 R 16 0 R]", $"{schrift} /Contents 13 0 R /Annots [14 0 R]");
        // Each link is 50 points wide and starts x points from the left edge, so the links on a
        // page do not overlap.
        string Verweis(int x, string ziel) => $"<< /Type /Annot /Subtype /Link /Rect [{x} 0 {x + 50} 50] {ziel} >>";
        // The references assume the entries added here become objects 5 to 16 in list order. That
        // makes 5 the font, 6 and 13 the page contents, 7 to 9 and 15 the outline, and 10 to 12,
        // 14 and 16 the links.
        objekte.AddRange([
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            Strom("", "BT /F1 12 Tf 20 150 Td (Seite eins) Tj ET"u8.ToArray()),
            "<< /Type /Outlines /First 8 0 R /Last 9 0 R /Count 3 >>",
            "<< /Title (Kapitel 1) /Parent 7 0 R /Next 9 0 R /Dest [3 0 R /Fit] >>",
            "<< /Title (Kapitel 2) /Parent 7 0 R /Prev 8 0 R /A << /S /GoTo /D (ziel) >> /First 15 0 R /Last 15 0 R /Count 1 >>",
            Verweis(0, "/A << /S /URI /URI (https://example.org/bericht) >>"),
            Verweis(50, "/Dest (ziel)"),
            Verweis(100, "/A << /S /GoTo /D (ziel) >>"),
            Strom("", "BT /F1 12 Tf 20 150 Td (Seite zwei) Tj ET"u8.ToArray()),
            Verweis(0, "/A << /S /URI /URI (https://example.org/weg) >>"),
            "<< /Title (Abschnitt 2.1) /Parent 9 0 R /Dest (ziel) >>",
            Verweis(150, "/Dest /alt"),
        ]);
        return Roh([.. objekte]);
    }

    [Fact]
    public void BearbeitetImportierteSeiten()
    {
        var dokument = PdfDocument.Open(Quelle());
        var erste = dokument.Pages[0];
        // Underlay draws beneath the imported content and Canvas above it, so the extracted text
        // reads the stamp after the old text.
        erste.Underlay.DrawRectangle(0, 0, 30, 30, fill: new PdfColor(128, 128, 128));
        erste.Canvas.DrawText("Stempel", PdfEngine.PdfTools.DejaVu, 12, 150, 100, PdfColor.Black);
        // PdfRectangle takes origin and size: 10, 10 with 280 by 180 ends at 290, 190, as pdfinfo
        // shows below.
        erste.CropBox = new PdfRectangle(10, 10, 280, 180);
        dokument.Pages[1].Rotation = 90;
        // A 250 by 200 media box turned by 90 degrees renders as 200 wide and 250 high.
        dokument.Pages[1].MediaBox = new PdfRectangle(0, 0, 250, 200);
        dokument.Pages[1].Canvas.DrawRectangle(0, 0, 30, 30, fill: new PdfColor(64, 64, 64));
        // Page 2 has a single link, the one to the weg address, so one annotation is removed and
        // that address disappears from the URL list.
        Assert.Equal(1, dokument.Pages[1].RemoveAnnotations());
        byte[] pdf = dokument.ToArray();

        Ausfuehren("qpdf", pdf, "--check", "{0}");
        // Whitespace runs are collapsed, so only the words and their order are compared.
        Assert.Equal(["Seite eins Stempel", "Seite zwei"], Seiten(pdf).Select(s => string.Join(' ', s.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries))));
        Assert.Equal((128, 128, 128), PdfEngine.PdfTools.Render(pdf).At(20, 20)); // Unterlage links oben in der CropBox
        var gedreht = PdfEngine.PdfTools.Render(pdf, page: 2); // Leinwand folgt der gedrehten Ansicht
        Assert.Equal((200, 250, (64, 64, 64)), (gedreht.Width, gedreht.Height, gedreht.At(10, 10)));
        string boxen = Ausfuehren("pdfinfo", pdf, "-box", "-l", "2", "{0}");
        Assert.Matches(@"Page +1 CropBox: +10\.00 +10\.00 +290\.00 +190\.00", boxen);
        Assert.Matches(@"Page +2 MediaBox: +0\.00 +0\.00 +250\.00 +200\.00", boxen);
        Assert.Matches(@"Page +2 rot: +90", boxen);
        string adressen = Ausfuehren("pdfinfo", pdf, "-url", "{0}");
        Assert.Contains("https://example.org/bericht", adressen);
        Assert.DoesNotContain("weg", adressen);
        string ziele = Ausfuehren("pdfinfo", pdf, "-dests", "{0}");
        Assert.Matches(@"2 \[ Fit +\] ""ziel""", ziele);
        // Both kinds of named destination survive: ziel from the Names dictionary on page 2, and
        // alt from the older Dests dictionary on page 1.
        Assert.Matches(@"1 \[ Fit +\] ""alt""", ziele);

        // Benannte Ziele und GoTo-Aktion der Verweise zeigen nun ausdrücklich auf die zweite Seite.
        var objekte = Objekte(pdf);
        // Resolves an object reference string to that object's JSON through the lookup that
        // Objekte returns.
        JsonElement Wert(JsonElement verweis) => objekte(verweis.GetString()!);
        var seiten = Json(pdf, "pages");
        // These are the four links of page 1 in Annots order: URI, named destination, GoTo action
        // and old named destination.
        var verweise = Wert(seiten[0].GetProperty("object")).GetProperty("/Annots").EnumerateArray().Select(Wert).ToArray();
        Assert.Equal(4, verweise.Length);
        string zweite = seiten[1].GetProperty("object").GetString()!;
        // The link to alt now names the first page object, and the two links to ziel name the
        // second.
        Assert.Equal(seiten[0].GetProperty("object").GetString(), verweise[3].GetProperty("/Dest")[0].GetString());
        Assert.Equal(zweite, verweise[1].GetProperty("/Dest")[0].GetString());
        Assert.Equal(zweite, verweise[2].GetProperty("/A").GetProperty("/D")[0].GetString());
    }

    /// <summary>DejaVu Sans, deren cmap U+0020 nicht mehr zuordnet: alle übrigen Zeichen behalten ihre Glyphe.</summary>
    static PdfFont OhneLeerzeichen()
    {
        // The font file is only read, and all changes go to the copy in memory. The helpers read
        // big-endian 16- and 32-bit values, as TrueType stores them.
        byte[] f = File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");
        int U16(int o) => f[o] << 8 | f[o + 1];
        int U32(int o) => U16(o) << 16 | U16(o + 2);
        // Finds the cmap entry in the table directory: the table count sits at byte 4, the 16-byte
        // records start at byte 12, and each record holds its table offset 8 bytes in.
        int cmap = Enumerable.Range(0, U16(4)).Select(i => 12 + 16 * i).Where(o => f[o..(o + 4)] is [(byte)'c', (byte)'m', (byte)'a', (byte)'p']).Select(o => U32(o + 8)).Single();
        // Each subtable is visited once, because several encoding records may share one offset.
        foreach (int tabelle in Enumerable.Range(0, U16(cmap + 2)).Select(i => cmap + U32(cmap + 8 + 8 * i)).Distinct())
            if (U16(tabelle) == 4) // Segmentanfänge: 32 wird 33, der Abstand zur Glyphe bleibt
                for (int s = tabelle + 16 + U16(tabelle + 6); s < tabelle + 16 + 2 * U16(tabelle + 6); s += 2) { if (U16(s) == 32) f[s + 1] = 33; }
            else if (U16(tabelle) == 12) // Gruppen: Anfang 33, Anfangsglyphe eins weiter
                for (int g = tabelle + 16; g < tabelle + 16 + 12 * U32(tabelle + 12); g += 12) if (U32(g) == 32) { f[g + 3] = 33; f[g + 11]++; }
        return PdfFont.FromTrueType(f);
    }

    [Fact]
    public void TabulatorRuecktAuchOhneLeerzeichenglyphe()
    {
        var schrift = OhneLeerzeichen();
        // HasGlyph confirms that the change took effect before any text is drawn.
        Assert.False(schrift.HasGlyph(' '));
        var dokument = new PdfDocument();
        dokument.AddPage(300, 100).Canvas.DrawText("A\tB", schrift, 20, 10, 50, PdfColor.Black);
        // Extraction must still separate A and B by whitespace, even though the font cannot draw a
        // space.
        Assert.Matches(@"^A\s+B$", Seiten(dokument.ToArray())[0]);
    }
}
