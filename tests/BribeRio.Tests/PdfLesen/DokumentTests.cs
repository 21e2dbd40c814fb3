/*
 * Exercises page editing, outlines, attachments and form fields of PdfDocument. Each result is
 * checked both by the engine's own reader and by external tools (qpdf, pdfdetach) run on the bytes
 * that ToArray writes. Flach turns the engine's outline tree into (title, zero-based page) pairs
 * in pre-order. GliederungLautQpdf reads the same pairs from qpdf's JSON, which counts pages from
 * 1, so expected pages from the two differ by exactly one. Formular builds a raw AcroForm document
 * that FehlerTests reuses for its signed-document cases.
 */
using System.Text;
using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

public sealed class DokumentTests
{
    [Fact]
    public void StelltSeitenZusammen()
    {
        // Trace of the edits below: AddPage gives A1 A2 A3 B1, and InsertPage(0) gives B2 A1 A2 A3
        // B1. RemovePage(2) drops A2, and MovePage(0, 3) moves B2 from the front into index 3, the
        // last slot.
        var a = PdfDocument.Open(Erzeugen("A1", "A2", "A3"));
        var b = PdfDocument.Open(Erzeugen("B1", "B2"));
        a.AddPage(b.Pages[0]);
        a.InsertPage(0, b.Pages[1]);
        a.RemovePage(2);
        a.MovePage(0, 3);
        Assert.Equal(["A1", "A3", "B1", "B2"], Seiten(a.ToArray()));
        // ExtractPages keeps the order of the given indices rather than document order, so index 3
        // (B2) comes before index 0 (A1).
        Assert.Equal(["B2", "A1"], Seiten(a.ExtractPages([3, 0]).ToArray()));
        // With default options and with PagesOnly alike, the merge must give a's four pages
        // followed by b's two, in a file that qpdf --check accepts.
        foreach (var optionen in new PdfMergeOptions?[] { null, new() { PagesOnly = true } })
        {
            byte[] pdf = PdfDocument.Merge([a, b], optionen).ToArray();
            Ausfuehren("qpdf", pdf, "--check", "{0}");
            Assert.Equal(["A1", "A3", "B1", "B2", "B1", "B2"], Seiten(pdf));
        }
    }

    /// <summary>
    /// Each item comes before its own children, so a nested tree becomes one flat sequence in tree
    /// order.
    /// </summary>
    static (string, int)[] Flach(IEnumerable<PdfOutlineItem> eintraege) =>
        eintraege.SelectMany(e => Flach(e.Children).Prepend((e.Title, e.PageIndex))).ToArray();

    /// <summary>Titel und Seitennummer (ab 1) der Gliederung laut qpdf, in Baumreihenfolge.</summary>
    static (string, int)[] GliederungLautQpdf(byte[] pdf)
    {
        // Same pre-order walk over qpdf's outline JSON, where children sit under kids and the
        // one-based page under destpageposfrom1.
        IEnumerable<(string, int)> Flach(System.Text.Json.JsonElement liste) => liste.EnumerateArray().SelectMany(e =>
            Flach(e.GetProperty("kids")).Prepend((e.GetProperty("title").GetString()!, e.GetProperty("destpageposfrom1").GetInt32())));
        return Flach(Json(pdf, "outlines")).ToArray();
    }

    [Fact]
    public void LiestAendertUndUebernimmtGliederungen()
    {
        var dokument = PdfDocument.Open(BearbeitenTests.Quelle());
        Assert.Equal([("Kapitel 1", 0), ("Kapitel 2", 1), ("Abschnitt 2.1", 1)], Flach(dokument.Outlines));
        dokument.Outlines = [.. dokument.Outlines, new PdfOutlineItem("Anhang", 0)];
        byte[] geaendert = dokument.ToArray();
        // Every page is the engine's value plus one, because qpdf counts from 1; the added item
        // comes last at the top level.
        Assert.Equal([("Kapitel 1", 1), ("Kapitel 2", 2), ("Abschnitt 2.1", 2), ("Anhang", 1)], GliederungLautQpdf(geaendert));
        Assert.Equal(4, Flach(PdfDocument.Open(geaendert).Outlines).Length);

        var x = Dokument("X1", "X2");
        x.Outlines = [new("X-Anfang", 0, [new("X-Ende", 1)])];
        var y = Dokument("Y1");
        y.Outlines = [new("Y", 0)];
        var quellen = new[] { PdfDocument.Open(x.ToArray()), PdfDocument.Open(y.ToArray()) };
        foreach (var optionen in new PdfMergeOptions?[] { null, new() { PagesOnly = true, KeepOutlines = true } })
        {
            var zusammen = PdfDocument.Merge(quellen, optionen);
            // Items from later sources are shifted by the pages before them, so Y's page 0 becomes
            // 2 after X's two pages. With PagesOnly, KeepOutlines is what keeps this result.
            Assert.Equal([("X-Anfang", 0), ("X-Ende", 1), ("Y", 2)], Flach(zusammen.Outlines));
            Assert.Equal([("X-Anfang", 1), ("X-Ende", 2), ("Y", 3)], GliederungLautQpdf(zusammen.ToArray()));
        }
        // PagesOnly without KeepOutlines drops every outline item, both in the model and in the
        // written file.
        var nurSeiten = PdfDocument.Merge(quellen, new() { PagesOnly = true });
        Assert.Empty(nurSeiten.Outlines);
        Assert.Empty(GliederungLautQpdf(nurSeiten.ToArray()));
    }

    [Fact]
    public void FuegtAnhaengeHinzuErsetztUndEntfernt()
    {
        var quelle = Dokument("Rechnung");
        // Under PDF/A-3B each attachment also ends up in the catalog's /AF array, which the checks
        // below count.
        quelle.Conformance = PdfConformance.PdfA3B;
        quelle.Attachments.Add(new PdfAttachment("rechnung.xml", "<r>1</r>"u8.ToArray(), "text/xml", "Daten", PdfAttachmentRelationship.Data));
        quelle.Attachments.Add(new PdfAttachment("alt.txt", "alt"u8.ToArray(), "text/plain"));
        byte[] pdf = quelle.ToArray();
        Assert.Equal("<r>1</r>", Ausfuehren("qpdf", pdf, "--show-attachment=rechnung.xml", "{0}"));
        var objekte = Objekte(pdf);
        // Objekte gives a lookup by object key: the trailer's /Root yields the catalog's key, and
        // its /AF array must hold one entry per attachment.
        Assert.Equal(2, objekte(objekte("trailer").GetProperty("/Root").GetString()!).GetProperty("/AF").GetArrayLength());

        var dokument = PdfDocument.Open(pdf);
        var gelesen = dokument.Attachments.Get("rechnung.xml")!;
        Assert.Equal(("<r>1</r>", "text/xml", "Daten", PdfAttachmentRelationship.Data),
            (Encoding.UTF8.GetString(gelesen.Data), gelesen.MimeType, gelesen.Description, gelesen.Relationship));
        // Replace gets a record copy of the read attachment in which only Data differs, and it
        // must report success.
        Assert.True(dokument.Attachments.Replace(gelesen with { Data = "<r>2</r>"u8.ToArray() }));
        Assert.True(dokument.Attachments.Remove("alt.txt"));
        dokument.Attachments.Add(new PdfAttachment("neu.csv", "a;b"u8.ToArray(), "text/csv"));
        byte[] neu = dokument.ToArray();
        // Order sorts the names, so the check does not depend on the order in which the engine
        // lists embedded files.
        Assert.Equal(["neu.csv", "rechnung.xml"], PdfDocument.Open(neu).Attachments.Select(a => a.FileName).Order());
        Assert.Equal("<r>2</r>", Ausfuehren("qpdf", neu, "--show-attachment=rechnung.xml", "{0}"));
        Assert.Equal("a;b", Ausfuehren("qpdf", neu, "--show-attachment=neu.csv", "{0}"));
        Assert.Matches(@"2 embedded files", Ausfuehren("pdfdetach", neu, "-list", "{0}"));
        objekte = Objekte(neu);
        // After one removal and one addition /AF still counts two, so it follows the current
        // attachment list rather than the original one.
        Assert.Equal(2, objekte(objekte("trailer").GetProperty("/Root").GetString()!).GetProperty("/AF").GetArrayLength());
        Assert.Equal(PdfConformance.PdfA3B, PdfDocument.Open(neu).Conformance);
        dokument.Conformance = PdfConformance.PdfA2B; // PDF/A-2 erlaubt nur eingebettete PDFs
        Assert.Throws<InvalidOperationException>(() => dokument.ToArray());
    }

    /// <summary>Ein Formular mit einem Textfeld und einem Elternfeld mit Widget; signiert setzt ein Unterschriftsfeld dazu.</summary>
    internal static byte[] Formular(bool signiert = false)
    {
        // The catalog lists fields 4, 5 and, when signed, 7, and the page (object 3) lists widgets
        // 4 and 6. The objects appended below take numbers from 4 on, as these references assume.
        // NeedAppearances starts as true so the test can see LockFormFields clear it.
        var objekte = Gerippe($"/AcroForm << /Fields [4 0 R 5 0 R{(signiert ? " 7 0 R" : "")}] /NeedAppearances true >>", "/Annots [4 0 R 6 0 R]");
        objekte.Add("<< /Type /Annot /Subtype /Widget /FT /Tx /T (name) /V (Max) /Rect [10 10 100 30] /P 3 0 R >>");
        // Field 5 is a parent without a widget of its own; its kid, object 6, carries the
        // rectangle and points back through /Parent.
        objekte.Add("<< /FT /Tx /T (ort) /Ff 4096 /Kids [6 0 R] >>");
        objekte.Add("<< /Type /Annot /Subtype /Widget /Parent 5 0 R /Rect [10 40 100 60] /P 3 0 R >>");
        if (signiert) objekte.Add("<< /FT /Sig /T (unterschrift) /V << /Type /Sig /ByteRange [0 10 20 30] >> >>");
        return Roh([.. objekte]);
    }

    [Fact]
    public void ZaehltUndSperrtFormularfelder()
    {
        var dokument = PdfDocument.Open(Formular());
        Assert.Equal(2, dokument.FormFieldCount);
        Assert.False(dokument.IsSigned);
        // LockFormFields returns how many fields it locked, here the same two that FormFieldCount
        // reports.
        Assert.Equal(2, dokument.LockFormFields());
        var formular = Json(dokument.ToArray(), "acroform");
        Assert.False(formular.GetProperty("needappearances").GetBoolean());
        // Locking ORs the read-only flag 1 into each /Ff: 'name' goes from 0 to 1 and 'ort' from
        // 4096 to 4097. Distinct and Order make the check independent of how many entries qpdf
        // lists and in what order.
        Assert.Equal([1, 4097], formular.GetProperty("fields").EnumerateArray().Select(f => f.GetProperty("fieldflags").GetInt32()).Distinct().Order());
        Assert.True(PdfDocument.Open(Formular(signiert: true)).IsSigned);
    }
}
