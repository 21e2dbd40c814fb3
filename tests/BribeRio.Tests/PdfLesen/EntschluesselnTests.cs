/*
 * Encrypts a PDF written by the engine with qpdf under each tested scheme. It then checks that the
 * engine opens the file with either password, reports the permissions and decrypts title, XMP and
 * attachment. Finally it checks that the engine writes the document back unencrypted.
 */
using System.Text;
using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

/// <summary>qpdf verschlüsselt ein PDF der Engine; die Engine öffnet es mit Benutzer- und Besitzerkennwort.</summary>
public sealed class EntschluesselnTests
{
    [Theory]
    [InlineData("benutzer", false, "40", "--print=n")] // RC4 R2
    [InlineData("Benützer", false, "128", "--use-aes=n", "--print=none")] // RC4 R3, Kennwort in PDFDocEncoding
    [InlineData("benutzer", true, "128", "--use-aes=y", "--print=none")] // AES-128 R4
    [InlineData("benutzer", false, "256", "--force-R5", "--print=none")] // AES-256 R5
    [InlineData("Benützer", true, "256", "--print=none", "--cleartext-metadata")] // AES-256 R6, Kennwort in UTF-8
    [InlineData("", false, "256", "--print=none")] // leeres Benutzerkennwort
    public void EntschluesseltMitBenutzerUndBesitzerKennwort(string benutzer, bool objektstroeme, params string[] schalter)
    {
        var quelle = Dokument("Geheimer Inhalt");
        quelle.Title = "Geheimer Titel";
        quelle.Attachments.Add(new PdfAttachment("daten.txt", Encoding.UTF8.GetBytes("Anhangsdaten")));
        // qpdf's --encrypt takes the user password, the owner password, then the key length and
        // flags up to --. --allow-weak-crypto lets it write the RC4 cases, and objektstroeme
        // chooses whether objects are packed into object streams.
        byte[] pdf = Qpdf(quelle.ToArray(), ["--allow-weak-crypto", $"--object-streams={(objektstroeme ? "generate" : "disable")}", "--encrypt", benutzer, "besitzer", .. schalter, "--"]);

        foreach (string kennwort in new[] { benutzer, "besitzer" })
        {
            // An empty user password is passed as null, so that case also covers opening with no
            // password at all.
            var dokument = PdfDocument.Open(pdf, new PdfReadOptions { Password = kennwort == "" ? null : kennwort });
            Assert.True(dokument.IsEncrypted);
            Assert.False(dokument.Permissions.HasFlag(PdfPermissions.Print));
            Assert.True(dokument.Permissions.HasFlag(PdfPermissions.CopyContent));
            Assert.Equal("Geheimer Titel", dokument.Title);
            Assert.Contains("<x:xmpmeta", dokument.XmpMetadata);
            Assert.Equal("Anhangsdaten", Encoding.UTF8.GetString(dokument.Attachments.Get("daten.txt")!.Data));
            byte[] offen = dokument.ToArray();
            Assert.Equal(["Geheimer Inhalt"], Seiten(offen));
            Assert.Matches(@"Encrypted:\s+no", Ausfuehren("pdfinfo", offen, "{0}"));
            Assert.Equal("Anhangsdaten", Ausfuehren("qpdf", offen, "--show-attachment=daten.txt", "{0}"));
        }
        // With an empty user password the file opens without one, so the two failure checks below
        // apply only to the other cases.
        if (benutzer == "") return;
        // PasswordSupplied tells a missing password apart from a wrong one.
        Assert.False(Assert.Throws<PdfPasswordException>(() => PdfDocument.Open(pdf)).PasswordSupplied);
        Assert.True(Assert.Throws<PdfPasswordException>(
            () => PdfDocument.Open(pdf, new PdfReadOptions { Password = "falsch" })).PasswordSupplied);
    }
}
