using BribeRio.Pdf.Engine;
using Xunit;
using static BribeRio.Tests.PdfLesen.PdfWerkzeug;

namespace BribeRio.Tests.PdfLesen;

public sealed class OeffnenTests
{
    [Fact]
    public void OeffnetAusBytesStromUndPfad()
    {
        byte[] pdf = Erzeugen("Erste Seite", "Zweite Seite");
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
}
