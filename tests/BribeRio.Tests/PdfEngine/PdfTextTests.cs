using BribeRio.Pdf.Engine;
using Xunit;

namespace BribeRio.Tests.PdfEngine;

/// <summary>Embedded fonts, extractable text, the font lookup and the text layout.</summary>
public class PdfTextTests
{
    [Fact]
    public void TrueType_and_cff_text_is_embedded_as_subset_and_extractable()
    {
        PdfFont nimbus = PdfFont.FromFile(Path.Combine(PdfTools.UrwFolder, "NimbusSans-Regular.otf"));
        PdfDocument document = new();
        PdfCanvas canvas = document.AddPage(300, 100).Canvas;
        canvas.DrawText("Prüfung: Größe ½ – fertig", PdfTools.DejaVu, 12, 10, 30, PdfColor.Black);
        canvas.DrawText("Nimbus Sans zeigt CFF", nimbus, 12, 10, 70, PdfColor.Black);

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        string text = PdfTools.Text(pdf);
        Assert.Contains("Prüfung: Größe ½ – fertig", text);
        Assert.Contains("Nimbus Sans zeigt CFF", text);
        // pdffonts lists name, type, encoding, then embedded, subset and ToUnicode.
        string[] fonts = PdfTools.Run(pdf, "pdffonts", file => [file]).Split('\n');
        Assert.Matches(@"^[A-Z]{6}\+DejaVuSans\s+CID TrueType\s+Identity-H\s+yes yes yes", fonts.Single(line => line.Contains("DejaVuSans")));
        Assert.Matches(@"^[A-Z]{6}\+NimbusSans-Regular\s+CID Type 0C \(OT\)\s+Identity-H\s+yes yes yes", fonts.Single(line => line.Contains("Nimbus")));
        // The subsets keep the file far below the 740 KB of DejaVu Sans alone.
        Assert.InRange(pdf.Length, 1000, 120_000);
        Picture page = PdfTools.Render(pdf);
        Assert.True(page.HasInk(22, 30) && page.HasInk(62, 70) && !page.HasInk(35, 55));
    }

    [Fact]
    public void Installed_fonts_are_found_by_family_and_style()
    {
        PdfFontMatch regular = PdfSystemFonts.Find("dejavu sans")!;
        PdfFontMatch bold = PdfSystemFonts.Find("DejaVu Sans", bold: true)!;
        PdfFontMatch italic = PdfSystemFonts.Find("DejaVu Serif", italic: true)!;

        Assert.Equal(("DejaVu Sans", false, false), (regular.Font.FamilyName, regular.Font.IsBold, regular.SimulateBold));
        Assert.Equal((true, false), (bold.Font.IsBold, bold.SimulateBold));
        // With fonts-dejavu-core alone there is no italic serif face; the upright one then comes
        // with simulated italic.
        Assert.Equal(("DejaVu Serif", true), (italic.Font.FamilyName, italic.SimulateItalic || italic.Font.IsItalic));
        Assert.Null(PdfSystemFonts.Find("No Such Family"));
        // A font that has the character is its own fallback; none of the fallback families is
        // installed here, so a character DejaVu lacks finds nothing.
        Assert.Same(regular.Font, PdfSystemFonts.FindFallback('ß', regular.Font));
        Assert.Null(PdfSystemFonts.FindFallback(0x4E2D, regular.Font));
    }

    [Fact]
    public void Layout_measures_and_wraps_text_to_the_width()
    {
        PdfTextLayout layout = new(PdfTools.DejaVu, 10);
        double word = layout.MeasureWidth("Wort");
        double space = layout.MeasureWidth(" ");

        PdfTextLayoutResult result = layout.Measure("Wort Wort Wort\nEnde", 2 * word + space + 1);

        Assert.Equal(PdfTools.DejaVu.MeasureText("Wort", 10), word, 6);
        Assert.Equal(["Wort Wort", "Wort", "Ende"], result.Lines.Select(line => line.Text));
        Assert.Equal(3 * layout.LineHeight, result.Height, 6);
        Assert.False(result.IsTruncated);
        Assert.True(layout.Measure("Wort Wort Wort", 2 * word + space + 1, layout.LineHeight).IsTruncated);

        PdfDocument document = new();
        PdfPage page = document.AddPage(200, 100);
        layout.Draw(page.Canvas, "Wort Wort Wort\nEnde", 10, 10, 2 * word + space + 1, 80, PdfColor.Black);
        string[] lines = PdfTools.Text(document.ToArray()).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        Assert.Equal(["Wort Wort", "Wort", "Ende"], lines.Where(line => line.Length > 0));
    }
}
