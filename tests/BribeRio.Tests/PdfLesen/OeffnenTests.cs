/*
 * Covers the ways into the reader: byte array, stream and file path, the cross-reference forms
 * written by qpdf and by the engine itself, a hand-made incremental update, and every supported
 * stream filter. DekodiertJedenFilter encodes one content with each filter and predictor, embeds
 * each result as its own attachment and compares the decoded data. Ascii85 is a small encoder that
 * feeds that test.
 */
using System.Text;
using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

public sealed class OeffnenTests
{
    /// <summary>
    /// 34 bytes; the run of ten x characters gives the run-length case something to repeat.
    /// </summary>
    static readonly byte[] Inhalt = Encoding.ASCII.GetBytes("abcxxxxxxxxxxyz Anhang 0123456789!");

    [Fact]
    public void OeffnetAusBytesStromUndPfad()
    {
        byte[] pdf = Erzeugen("Erste Seite", "Zweite Seite");
        // The temporary file is deleted in finally, even when an assertion fails.
        string pfad = Path.GetTempFileName();
        File.WriteAllBytes(pfad, pdf);
        try
        {
            using var strom = new MemoryStream(pdf);
            foreach (var dokument in new[] { PdfDocument.Open(pdf), PdfDocument.Open(strom), PdfDocument.Open(pfad) })
            {
                Assert.Equal(2, dokument.PageCount);
                Assert.Equal(["Erste Seite", "Zweite Seite"], Seiten(dokument.ToArray()));
            }
        }
        finally { File.Delete(pfad); }
    }

    [Theory]
    [InlineData("--object-streams=generate")] // Xref-Strom mit PNG-Prädiktor und Objektströme
    [InlineData("--qdf")] // Stromlängen als indirekte Objekte
    public void LiestXrefFormenVonQpdf(params string[] schalter)
    {
        var quelle = Dokument("Eins", "Zwei", "Drei");
        quelle.Title = "Xref-Probe";
        var dokument = PdfDocument.Open(Qpdf(quelle.ToArray(), schalter));
        Assert.Equal(3, dokument.PageCount);
        Assert.Equal("Xref-Probe", dokument.Title);
        Assert.Equal(["Eins", "Zwei", "Drei"], Seiten(dokument.ToArray()));
    }

    [Fact]
    public void LiestEigeneObjektstroemeUndInkrementelleAenderung()
    {
        var quelle = Dokument("Eins", "Zwei");
        quelle.Title = "Eigene Objektströme";
        var dokument = PdfDocument.Open(quelle.ToArray(new PdfSaveOptions { UseObjectStreams = true }));
        Assert.Equal("Eigene Objektströme", dokument.Title);
        Assert.Equal(["Eins", "Zwei"], Seiten(dokument.ToArray()));

        // Ein Nachtrag mit eigenem Xref-Abschnitt ersetzt den Seiteninhalt (Objekt 5); Prev führt zum alten.
        const string seite = "/Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R";
        string Seiteninhalt(string text) => Strom("", Encoding.ASCII.GetBytes($"BT /F1 12 Tf 20 150 Td ({text}) Tj ET"));
        // The font and the content stream become objects 4 and 5, matching the references in the
        // page entries above.
        var pdf = new StringBuilder(Encoding.Latin1.GetString(Roh([.. Gerippe("", seite), "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>", Seiteninhalt("alt")])));
        // prev is the offset after the original startxref, which the new trailer must name as
        // /Prev.
        string prev = pdf.ToString().Split("startxref\n")[1].Split('\n')[0];
        // In Latin1 each char is one byte, so the builder's length is the byte offset where the
        // new object 5 starts.
        int objekt = pdf.Length;
        pdf.Append($"5 0 obj\n{Seiteninhalt("neu")}\nendobj\n");
        int xref = pdf.Length;
        // One subsection holds only object 5, with a 20-byte entry (ten-digit offset, generation,
        // n, space, newline); /Size 6 covers objects 0 to 5.
        pdf.Append($"xref\n5 1\n{objekt:D10} 00000 n \ntrailer\n<< /Size 6 /Root 1 0 R /Prev {prev} >>\nstartxref\n{xref}\n%%EOF\n");
        // The reader must take the newest section for object 5, so the page shows neu and not alt.
        Assert.Equal(["neu"], Seiten(PdfDocument.Open(Encoding.Latin1.GetBytes(pdf.ToString())).ToArray()));
    }

    [Fact]
    public void DekodiertJedenFilter()
    {
        // The 34 bytes are padded with two zeros to 36, giving nine rows of four bytes for the
        // predictor cases.
        var zeilen = Inhalt.Concat(new byte[(4 - Inhalt.Length % 4) % 4]).Chunk(4).ToArray();
        // TIFF-Prädiktor 2: jedes Byte als Differenz zum linken Nachbarn.
        byte[] Differenzen(byte[] zeile) => zeile.Select((b, i) => (byte)(b - (i > 0 ? zeile[i - 1] : 0))).ToArray();
        // PNG-Prädiktor: Zeile r nutzt Zeilenfilter r % 5 (None, Sub, Up, Average, Paeth), ein Byte je Bildpunkt.
        byte[] Png() => zeilen.SelectMany((zeile, r) => zeile.Select((b, i) =>
        {
            // Neighbours outside the image count as 0. Row r uses filter r % 5, so row 7 uses Up
            // (7 % 5 = 2).
            int links = i > 0 ? zeile[i - 1] : 0, oben = r > 0 ? zeilen[r - 1][i] : 0, schraeg = r > 0 && i > 0 ? zeilen[r - 1][i - 1] : 0;
            // Paeth estimate p = left + up - upper-left; the nearest of the three wins, and ties
            // go first to left, then to up.
            int p = links + oben - schraeg, pl = Math.Abs(p - links), po = Math.Abs(p - oben), ps = Math.Abs(p - schraeg);
            // The byte cast wraps the difference modulo 256, which the decoder's addition undoes.
            return (byte)(b - (r % 5) switch
            {
                0 => 0, 1 => links, 2 => oben, 3 => (links + oben) / 2,
                _ => pl <= po && pl <= ps ? links : po <= ps ? oben : schraeg,
            });
        }).Prepend((byte)(r % 5))).ToArray();
        // Run-length trace: length byte 2 copies abc, and 247 repeats x 257 - 247 = 10 times. Then
        // 20 copies the remaining 21 bytes from index 13, and 128 ends the data.
        var faelle = new (string Filter, byte[] Daten)[]
        {
            ("/Filter /AHx", Encoding.ASCII.GetBytes(Convert.ToHexString(Inhalt) + ">")),
            ("/Filter /A85", Encoding.ASCII.GetBytes(Ascii85(Inhalt))),
            ("/Filter /RL", [2, .. "abc"u8, 247, (byte)'x', (byte)(Inhalt.Length - 14), .. Inhalt[13..], 128]),
            ("/Filter [/A85 /Fl] /DecodeParms [null << /Predictor 12 /Columns 4 >>]",
                Encoding.ASCII.GetBytes(Ascii85(Zlib(Png())))),
            ("/Filter /FlateDecode /DecodeParms << /Predictor 2 /Columns 4 >>", Zlib(zeilen.SelectMany(Differenzen).ToArray())),
        };
        // File specification i is object 4 + 2i and its stream is 5 + 2i, so case 2 uses objects 8
        // and 9.
        var objekte = Gerippe($"/Names << /EmbeddedFiles << /Names [{string.Join(' ', faelle.Select((_, i) => $"(f{i}) {4 + 2 * i} 0 R"))}] >> >>", "");
        for (int i = 0; i < faelle.Length; i++)
        {
            objekte.Add($"<< /Type /Filespec /F (f{i}) /EF << /F {5 + 2 * i} 0 R >> >>");
            objekte.Add(Strom($"/Type /EmbeddedFile {faelle[i].Filter}", faelle[i].Daten));
        }
        var anhaenge = PdfDocument.Open(Roh([.. objekte])).Attachments;
        Assert.Equal(faelle.Length, anhaenge.Count);
        // f3 and f4 are the predictor cases and decode to the padded 36 bytes; the other cases
        // give back the 34 original bytes.
        foreach (var anhang in anhaenge)
            Assert.Equal(anhang.FileName == "f3" || anhang.FileName == "f4" ? zeilen.SelectMany(z => z) : Inhalt, anhang.Data);
    }

    /// <summary>
    /// Encodes groups of four bytes as five base-85 digits counted from '!', and never uses the z
    /// shorthand. A last group of n bytes is zero-padded and written as n + 1 chars, so 34 bytes
    /// give 8 × 5 + 3 = 43 chars before ~&gt;.
    /// </summary>
    static string Ascii85(byte[] daten)
    {
        var text = new StringBuilder();
        for (int i = 0; i < daten.Length; i += 4)
        {
            int n = Math.Min(4, daten.Length - i);
            uint wert = 0;
            // Big-endian packing; the missing bytes of a last partial group become 0.
            for (int k = 0; k < 4; k++) wert = wert << 8 | (k < n ? daten[i + k] : 0u);
            var zeichen = new char[5];
            // Digits are filled from the right, least significant first.
            for (int k = 4; k >= 0; k--, wert /= 85) zeichen[k] = (char)('!' + wert % 85);
            text.Append(zeichen, 0, n + 1);
        }
        return text + "~>";
    }
}
