/*
 * Saves documents with different options and inspects the result with external tools through
 * PdfTools.Run. qpdf checks structure and encryption, pdfinfo checks metadata, and pdfdetach lists
 * attachments. Document builds the same two-page text document each time, including a non-ASCII
 * word, so text extraction can show that content survives each option. Properties are set first
 * and take effect when ToArray or Save writes the file. The PDF/A test shows that a later change
 * can make a second ToArray throw.
 */
using System.Text;
using BribeRio.Pdf.Engine;
using Xunit;

namespace BribeRio.Tests.PdfEngine;

/// <summary>Save options, document metadata, PDF/A and encryption of written documents.</summary>
public class PdfSavingTests
{
    /// <summary>
    /// Text is drawn with the DejaVu font from PdfTools, so characters such as ü can be extracted
    /// again.
    /// </summary>
    private static PdfDocument Document(string text = "Baustelle Süd")
    {
        PdfDocument document = new();
        document.AddPage(200, 100).Canvas.DrawText(text, PdfTools.DejaVu, 12, 10, 30, PdfColor.Black);
        document.AddPage(200, 100).Canvas.DrawText("Seite zwei", PdfTools.DejaVu, 12, 10, 30, PdfColor.Black);
        return document;
    }

    [Fact]
    public void Saves_plain_and_with_object_streams_and_compression()
    {
        PdfDocument document = Document();
        // A unique name in the temp folder keeps concurrent runs apart; the file is deleted once
        // it has been read.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        document.Save(path);
        byte[] plain = File.ReadAllBytes(path);
        File.Delete(path);
        byte[] packed = document.ToArray(new PdfSaveOptions { UseObjectStreams = true, CompressUncompressedStreams = true });

        PdfTools.Check(plain);
        PdfTools.Check(packed);
        Assert.StartsWith("%PDF-1.7", Encoding.ASCII.GetString(plain));
        Assert.DoesNotContain("/ObjStm", Encoding.Latin1.GetString(plain));
        // qpdf in QDF mode, with object streams preserved, prints the file in readable form, which
        // exposes the object stream type.
        Assert.Contains("/Type /ObjStm", PdfTools.Run(packed, "qpdf", file => ["--qdf", "--object-streams=preserve", file, "-"]));
        Assert.True(packed.Length < plain.Length);
        // Packing changes only the file structure, so the extracted text must be identical.
        Assert.Equal(PdfTools.Text(plain), PdfTools.Text(packed));
        Assert.Contains("Baustelle Süd", PdfTools.Text(packed));
    }

    [Fact]
    public void Info_language_and_xmp_are_written_and_agree()
    {
        PdfDocument document = Document();
        document.Title = "Prüfbericht 7";
        document.Author = "Anna Bauer";
        document.Info.Keywords = "Dach, Fassade";
        document.Info.CreationDate = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2));
        document.Info.CustomInfo["Projekt"] = "P-17";
        document.Language = "de-DE";
        document.AddXmpExtension("<rdf:Description xmlns:br=\"http://example.org/briberio/\"><br:projekt>P-17</br:projekt></rdf:Description>");

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        // -isodates makes pdfinfo print dates in ISO form, so the +02 offset of the creation date
        // can be matched.
        string info = PdfTools.Run(pdf, "pdfinfo", file => ["-isodates", file]);
        Assert.Contains("Title:           Prüfbericht 7", info);
        Assert.Contains("Author:          Anna Bauer", info);
        Assert.Contains("Keywords:        Dach, Fassade", info);
        Assert.Contains("Producer:        BribeRio.Pdf.Engine", info);
        Assert.Contains("CreationDate:    2024-05-06T07:08:09+02", info);
        // Custom info entries are listed only with -custom.
        Assert.Contains("Projekt:         P-17", PdfTools.Run(pdf, "pdfinfo", file => ["-custom", file]));
        Assert.Contains("/Lang (de-DE)", Encoding.Latin1.GetString(pdf));
        // -meta prints the XMP packet, which must repeat the title, author and date from the info
        // dictionary and contain the added extension.
        string xmp = PdfTools.Run(pdf, "pdfinfo", file => ["-meta", file]);
        Assert.Contains("<rdf:li xml:lang=\"x-default\">Prüfbericht 7</rdf:li>", xmp);
        Assert.Contains("<rdf:li>Anna Bauer</rdf:li>", xmp);
        Assert.Contains("2024-05-06T07:08:09+02:00</xmp:CreateDate>", xmp);
        Assert.Contains("<br:projekt>P-17</br:projekt>", xmp);

        // A replaced packet is written exactly as given.
        string packet = xmp.Replace("P-17", "P-18").TrimEnd();
        document.XmpMetadata = packet;
        // TrimEnd on both sides ignores trailing whitespace in the tool output.
        Assert.Equal(packet, PdfTools.Run(document.ToArray(), "pdfinfo", file => ["-meta", file]).TrimEnd());
    }

    [Fact]
    public void Pdfa_declares_its_part_with_output_intent_and_checks_attachments_and_encryption()
    {
        PdfDocument archive2 = Document();
        archive2.Conformance = PdfConformance.PdfA2B;
        PdfDocument archive3 = Document();
        archive3.Conformance = PdfConformance.PdfA3B;
        archive3.Attachments.Add(new PdfAttachment("notiz.txt", Encoding.UTF8.GetBytes("Notiz"), "text/plain"));

        byte[] pdf2 = archive2.ToArray(), pdf3 = archive3.ToArray();

        PdfTools.Check(pdf2);
        PdfTools.Check(pdf3);
        string xmp2 = PdfTools.Run(pdf2, "pdfinfo", file => ["-meta", file]);
        Assert.Contains("<pdfaid:part>2</pdfaid:part>", xmp2);
        Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xmp2);
        Assert.Contains("<pdfaid:part>3</pdfaid:part>", PdfTools.Run(pdf3, "pdfinfo", file => ["-meta", file]));
        // GTS_PDFA1 is the output intent subtype that PDF/A uses for all its parts, so it appears
        // for PDF/A-2 as well.
        Assert.Contains("/S /GTS_PDFA1", Encoding.Latin1.GetString(pdf2));
        Assert.Contains("notiz.txt", PdfTools.Run(pdf3, "pdfdetach", file => ["-list", file]));

        // PDF/A-2 embeds only PDF files, and no PDF/A file may be encrypted.
        archive2.Attachments.Add(new PdfAttachment("notiz.txt", [1], "text/plain"));
        // The failure comes from ToArray, not from adding the attachment or setting Security.
        Assert.Throws<InvalidOperationException>(() => archive2.ToArray());
        archive3.Security = new PdfSecurityOptions("user", "owner");
        Assert.Throws<NotSupportedException>(() => archive3.ToArray());
    }

    [Theory]
    [InlineData(PdfEncryptionAlgorithm.Aes128, "4", "AESv2")]
    [InlineData(PdfEncryptionAlgorithm.Aes256, "6", "AESv3")]
    public void Encrypted_output_opens_only_with_its_password(PdfEncryptionAlgorithm algorithm, string revision, string method)
    {
        PdfDocument document = Document("Vertraulich");
        // Granting only Print leaves high-resolution printing forbidden, as qpdf reports below.
        document.Security = new PdfSecurityOptions("user", "owner", PdfPermissions.Print) { Algorithm = algorithm };

        byte[] pdf = document.ToArray();

        // Check and Text open the file with the user password, while qpdf reads the encryption
        // details with the owner password.
        PdfTools.Check(pdf, "user");
        string encryption = PdfTools.Run(pdf, "qpdf", file => ["--show-encryption", "--password=owner", file]);
        Assert.Contains($"R = {revision}", encryption);
        Assert.Contains($"stream encryption method: {method}", encryption);
        Assert.Contains("print high resolution: not allowed", encryption);
        Assert.Contains("Vertraulich", PdfTools.Text(pdf, "user"));
        // Content streams are encrypted, so the word never appears in the raw bytes.
        Assert.DoesNotContain("Vertraulich", Encoding.Latin1.GetString(pdf));
        Assert.Throws<InvalidOperationException>(() => PdfTools.Text(pdf, "wrong"));
    }
}
