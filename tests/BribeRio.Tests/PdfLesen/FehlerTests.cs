/*
 * Feeds the reader broken files, read limits set too tight, a cancelled token and edits on
 * documents it must not rewrite, and checks which exception each one ends in. Damaged files are
 * made by text replacement on a small valid file built with Gerippe and Roh. Broken streams are
 * wrapped by MitAnhang as the only embedded file, so they are decoded when Attachments is read.
 */
using System.Text;
using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

/// <summary>Beschädigte Dateien, überschrittene Grenzen und verbotene Umbauten enden in der Ausnahme, die der Code nennt.</summary>
public sealed class FehlerTests
{
    /// <summary>
    /// Latin1 maps each byte to one char and back, so the replacement leaves every other byte of
    /// the binary file unchanged.
    /// </summary>
    static byte[] Ersetzen(byte[] pdf, string alt, string neu) =>
        Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(pdf).Replace(alt, neu));

    /// <summary>Ein PDF mit einem Anhang, dessen Strom die angegebenen Filterangaben und Daten trägt.</summary>
    static byte[] MitAnhang(string filter, string daten) => Roh([.. Gerippe("/Names << /EmbeddedFiles << /Names [(a) 4 0 R] >> >>", ""),
        "<< /Type /Filespec /F (a) /EF << /F 5 0 R >> >>", Strom($"/Type /EmbeddedFile {filter}", Encoding.Latin1.GetBytes(daten))]);

    [Fact]
    public void BeschaedigteDateienScheiternMitFormatException()
    {
        byte[] gut = Roh([.. Gerippe("", "")]);
        var beschaedigt = new[]
        {
            "kein PDF, nur Text"u8.ToArray(),
            gut[..^8], // ohne %%EOF
            Ersetzen(gut, "startxref\n", "startxref\n1"), // Versatz hinter dem Dateiende
            Ersetzen(gut, "0000000009 00000 n", "0000000011 00000 n"), // Xref-Eintrag des Katalogs verschoben
            Ersetzen(gut, "/Count 1", "/Count 2"), // Seitenbaum zählt falsch
            Ersetzen(gut, "/Type /Catalog", "/Type /Katalog"),
            Roh([.. Gerippe("/Zahl " + new string('9', 400), "")]), // als double unendlich
        };
        foreach (byte[] pdf in beschaedigt)
            Assert.Throws<FormatException>(() => PdfDocument.Open(pdf));
        // An unknown version header ends in NotSupportedException, unlike the structural damage
        // above.
        Assert.Throws<NotSupportedException>(() => PdfDocument.Open(Ersetzen(gut, "%PDF-1.7", "%PDF-3.0")));

        var filterFehler = new[]
        {
            ("/Filter /FlateDecode", "\x78\x9ckaputte Daten\0\0\0\0"),
            ("/Filter /AHx", "4G>"),
            ("/Filter /AHx", "41"), // ohne Endezeichen
            ("/Filter /A85", "ab~x"),
            ("/Filter /A85", "s8W-\"~>"), // Fünfergruppe größer als 2^32
            ("/Filter /RL", "\u0005ab"), // Literal kürzer als angekündigt
            ("/Filter /RL", "\u0001ab"), // ohne Endemarke
            ("/Filter [/AHx /Fl] /DecodeParms [null << /Predictor 12 /Columns 2 >>]", Convert.ToHexString(Zlib([7, 1, 2])) + ">"), // Zeilenfilter 7
            ("/Filter [/AHx /Fl] /DecodeParms [null << /Predictor 12 /Columns 2 >>]", Convert.ToHexString(Zlib([1, 1])) + ">"), // Zeile abgeschnitten
        };
        foreach (var (filter, daten) in filterFehler)
            Assert.Throws<FormatException>(() => PdfDocument.Open(MitAnhang(filter, daten)).Attachments);
        // LZW is rejected as unsupported rather than as corrupt data.
        Assert.Throws<NotSupportedException>(() => PdfDocument.Open(MitAnhang("/Filter /LZWDecode", "\x80")).Attachments);
    }

    [Fact]
    public void GrenzenUndAbbruchGreifen()
    {
        byte[] pdf = Erzeugen("Eins", "Zwei");
        // An empty filter string leaves the 100 bytes unfiltered, so the decoded size equals the
        // raw size.
        byte[] anhang = MitAnhang("", new string('x', 100));
        Assert.Throws<FormatException>(() => PdfDocument.Open(pdf, new PdfReadOptions { MaxFileBytes = pdf.Length - 1 }));
        // The file limit also holds for a stream whose CanSeek is false, not only for a byte
        // array.
        Assert.Throws<FormatException>(() => PdfDocument.Open(new NurLesbar(pdf), new PdfReadOptions { MaxFileBytes = pdf.Length - 1 }));
        // Two pages exceed MaxPageCount 1; each limit here sits just under what the file needs.
        Assert.Throws<FormatException>(() => PdfDocument.Open(pdf, new PdfReadOptions { MaxPageCount = 1 }));
        Assert.Throws<FormatException>(() => PdfDocument.Open(pdf, new PdfReadOptions { MaxObjectCount = 3 }));
        Assert.Throws<FormatException>(() => PdfDocument.Open(anhang, new PdfReadOptions { MaxDecodedStreamBytes = 99 }).Attachments);
        // Decoding the object streams that qpdf generated needs more than 20 bytes in total, which
        // has to trip MaxTotalDecodedBytes.
        Assert.Throws<FormatException>(() => PdfDocument.Open(Qpdf(pdf, "--object-streams=generate"), new PdfReadOptions { MaxTotalDecodedBytes = 20 }));
        // A linearized file carries more than one cross-reference section, so a limit of one
        // section is exceeded.
        Assert.Throws<FormatException>(() => PdfDocument.Open(Qpdf(pdf, "--linearize"), new PdfReadOptions { MaxXrefSections = 1 }));
        // Zero is not a valid page limit, and the option itself is rejected with
        // ArgumentOutOfRangeException, not FormatException.
        Assert.Throws<ArgumentOutOfRangeException>(() => PdfDocument.Open(pdf, new PdfReadOptions { MaxPageCount = 0 }));
        // MaxDecodedStreamBytes is inclusive: exactly 100 decoded bytes pass, while a limit of 99
        // fails above.
        Assert.Equal(100, PdfDocument.Open(anhang, new PdfReadOptions { MaxDecodedStreamBytes = 100 }).Attachments.Single().Data.Length);

        using var abbruch = new CancellationTokenSource();
        abbruch.Cancel();
        // An already cancelled token ends Open; ThrowsAny also accepts subclasses such as
        // TaskCanceledException.
        Assert.ThrowsAny<OperationCanceledException>(() => PdfDocument.Open(pdf, new PdfReadOptions { CancellationToken = abbruch.Token }));
    }

    /// <summary>Ein Strom ohne Länge, der nur vorwärts liest.</summary>
    sealed class NurLesbar(byte[] daten) : MemoryStream(daten)
    {
        /// <summary>
        /// Only CanSeek is overridden, so reads still work but the reader gets a stream that
        /// reports it cannot seek.
        /// </summary>
        public override bool CanSeek => false;
    }

    [Fact]
    public void VerweigertUmbautenDieStrukturenZerstoeren()
    {
        var signiert = PdfDocument.Open(DokumentTests.Formular(signiert: true));
        // The signed form can be neither changed nor written again; the PagesOnly merge below is
        // the way out that the test shows.
        Assert.Throws<NotSupportedException>(() => signiert.RemovePage(0));
        Assert.Throws<NotSupportedException>(() => signiert.ToArray());
        // Adding a blank page is refused on the unsigned form as well, so this refusal comes from
        // the form, not from the signature.
        Assert.Throws<NotSupportedException>(() => PdfDocument.Open(DokumentTests.Formular()).AddPage(100, 100));
        var mitZielen = PdfDocument.Open(BearbeitenTests.Quelle());
        // A plain merge that includes the document with outline destinations is refused, while
        // PagesOnly is accepted.
        Assert.Throws<NotSupportedException>(() => PdfDocument.Merge([mitZielen, PdfDocument.Open(Erzeugen("x"))]));
        // Nur die Seiten übernommen: Unterschrift und Formular fallen weg, die Widgets werden flach gezeichnet.
        var flach = PdfDocument.Merge([signiert, mitZielen], new() { PagesOnly = true });
        Assert.False(flach.IsSigned);
        // Three pages: the form's single page plus the pages of the source document, with no
        // signature left.
        Assert.Equal(3, Seiten(flach.ToArray()).Length);
    }
}
