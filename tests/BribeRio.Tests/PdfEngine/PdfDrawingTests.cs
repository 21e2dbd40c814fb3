/*
 * Draws into PdfDocument pages and forms, saves the bytes and checks them with PdfTools. Check
 * validates the file, and Render rasterises a page into a Picture whose At returns the colour at a
 * point. Render gives one pixel per point, as the page sizes show, so expected colours are read at
 * the coordinates used for drawing. AssertNear allows a small difference where blending, gradients
 * or JPEG compression make exact values unlikely.
 */
using BribeRio.Pdf.Engine;
using Xunit;

namespace BribeRio.Tests.PdfEngine;

/// <summary>Pages, vector drawing, paint, images and forms, checked by rendering the saved file.</summary>
public class PdfDrawingTests
{
    private static readonly PdfColor Red = new(255, 0, 0);

    [Fact]
    public void Pages_with_vector_drawing_render_as_drawn()
    {
        PdfDocument document = new();
        PdfPage first = document.AddPage(200, 100);
        first.Canvas.DrawRectangle(10, 10, 80, 80, fill: Red);
        first.Canvas.DrawPath(new PdfPath().AddEllipse(110, 10, 80, 80), fill: new PdfColor(0, 0, 255), stroke: PdfColor.Black, lineWidth: 2);
        document.AddPage(100, 50).Canvas.DrawLine(0, 25, 100, 25, new PdfColor(0, 128, 0), 10);

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        Picture page1 = PdfTools.Render(pdf, 1), page2 = PdfTools.Render(pdf, 2);
        Assert.Equal((200, 100, 100, 50), (page1.Width, page1.Height, page2.Width, page2.Height));
        Assert.Equal((255, 0, 0), page1.At(50, 50));
        Assert.Equal((0, 0, 255), page1.At(150, 50));
        // The ellipse spans x 110 to 190, so 110.5 lies on its 2-point black outline, while x 100
        // lies in the white gap between the two shapes.
        Assert.Equal((0, 0, 0), page1.At(110.5, 50));
        Assert.Equal((255, 255, 255), page1.At(100, 50));
        // The 10-point green line is centred on y 25, so the point at y 25 lies inside it.
        Assert.Equal((0, 128, 0), page2.At(50, 25));
    }

    [Fact]
    public void Opacity_and_gradients_blend_over_the_page()
    {
        PdfDocument document = new();
        PdfCanvas canvas = document.AddPage(300, 100).Canvas;
        canvas.DrawRectangle(0, 0, 100, 100, fill: new PdfColor(255, 0, 0, 0.5));
        // A colour gradient from black to (200, 100, 50): the middle is half of each channel.
        canvas.FillPath(new PdfPath().AddRectangle(100, 0, 100, 100), new PdfLinearGradientBrush(100, 0, 200, 0,
            [new PdfGradientStop(0, PdfColor.Black), new PdfGradientStop(1, new PdfColor(200, 100, 50))]));
        // Only the opacity varies, which takes a soft mask: opaque red on the left, clear on the right.
        canvas.FillPath(new PdfPath().AddRectangle(200, 0, 100, 100), new PdfLinearGradientBrush(200, 0, 300, 0,
            [new PdfGradientStop(0, Red), new PdfGradientStop(1, new PdfColor(255, 0, 0, 0))]));

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        Picture page = PdfTools.Render(pdf);
        // Half-opaque red over white gives 255 for red and about 128 for green and blue.
        AssertNear((255, 128, 128), page.At(50, 50));
        AssertNear((100, 50, 25), page.At(150, 50));
        // Along the fading red, x 201 is almost opaque, x 250 is half transparent like the first
        // square, and x 299 is almost clear.
        AssertNear((255, 0, 0), page.At(201, 50));
        AssertNear((255, 128, 128), page.At(250, 50));
        AssertNear((255, 255, 255), page.At(299, 50));
    }

    [Fact]
    public void Jpeg_and_rgba_images_are_embedded_and_shown()
    {
        // pdftoppm writes the JPEG: a red 20 x 10 point page at 72 dpi.
        PdfDocument source = new();
        source.AddPage(20, 10).Canvas.DrawRectangle(0, 0, 20, 10, fill: Red);
        // The rasterised JPEG is 20 by 10 pixels and is stretched to 100 by 50 points, so its
        // centre at 50, 25 is red within the JPEG tolerance.
        PdfImage jpeg = PdfImage.FromJpeg(PdfTools.Rasterize(source.ToArray(), 1, 72, "jpeg"));
        // Two pixels: opaque green and fully transparent green.
        PdfImage rgba = PdfImage.FromRgba(2, 1, [0, 160, 0, 255, 0, 160, 0, 0]);
        PdfDocument document = new();
        PdfCanvas canvas = document.AddPage(200, 100).Canvas;
        canvas.DrawImage(jpeg, 0, 0, 100, 50);
        // Without interpolation, each of the two pixels covers a sharp 100 by 50 area. That allows
        // exact colours below: green on the left, and the white page showing through the clear
        // pixel on the right.
        canvas.DrawImage(rgba, 0, 50, 200, 50, interpolate: false);

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        Picture page = PdfTools.Render(pdf);
        Assert.Equal((20, 10), (jpeg.Width, jpeg.Height));
        AssertNear((255, 0, 0), page.At(50, 25));
        AssertNear((255, 255, 255), page.At(150, 25));
        Assert.Equal((0, 160, 0), page.At(50, 75));
        Assert.Equal((255, 255, 255), page.At(150, 75));
    }

    [Fact]
    public void Images_the_engine_cannot_embed_are_refused()
    {
        // A frame header (SOF0) with the given sample precision and channel count, 1 x 1 pixel.
        static byte[] Jpeg(byte precision, byte channels) =>
            [0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x00, 0x00, 0xFF, 0xC0, 0x00, 0x0B, precision, 0x00, 0x01, 0x00, 0x01, channels, 0x01, 0x11, 0x00];

        // One image is checked for width and the other for height; both are 1 in the frame header.
        Assert.Equal((1, 1), (PdfImage.FromJpeg(Jpeg(8, 3)).Width, PdfImage.FromJpeg(Jpeg(8, 1)).Height));
        Assert.Throws<NotSupportedException>(() => PdfImage.FromJpeg(Jpeg(8, 4)));
        Assert.Throws<NotSupportedException>(() => PdfImage.FromJpeg(Jpeg(12, 3)));
        Assert.Throws<FormatException>(() => PdfImage.FromJpeg([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A]));
        // Cut after twelve bytes, the data ends inside the frame header, so it cannot be read.
        Assert.Throws<FormatException>(() => PdfImage.FromJpeg(Jpeg(8, 3)[..12]));
        // Two by two RGBA pixels need 16 bytes, so 15 are refused.
        Assert.Throws<ArgumentException>(() => PdfImage.FromRgba(2, 2, new byte[15]));
    }

    [Fact]
    public void A_form_is_written_once_and_placed_on_every_page()
    {
        PdfForm stamp = PdfForm.Create(40, 40);
        stamp.Canvas.DrawRectangle(0, 0, 40, 20, fill: new PdfColor(255, 128, 0));
        PdfDocument document = new();
        document.AddPage(100, 100).Canvas.DrawForm(stamp, 0, 0, 40, 40);
        document.AddPage(100, 100).Canvas.DrawForm(stamp, 50, 50, 40, 40);

        byte[] pdf = document.ToArray();

        PdfTools.Check(pdf);
        // Exactly one form XObject in the file shows that the stamp is stored once and referenced
        // from both pages.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(System.Text.Encoding.Latin1.GetString(pdf), "/Subtype /Form"));
        Assert.Equal((255, 128, 0), PdfTools.Render(pdf, 1).At(20, 10));
        Assert.Equal((255, 255, 255), PdfTools.Render(pdf, 1).At(20, 30));
        // On page 2 the stamp sits at 50, 50, so the point 20, 10 inside its orange band becomes
        // 70, 60.
        Assert.Equal((255, 128, 0), PdfTools.Render(pdf, 2).At(70, 60));
    }

    /// <summary>
    /// Compares each channel separately against the tolerance, 6 by default, and prints both
    /// colours on failure.
    /// </summary>
    internal static void AssertNear((int R, int G, int B) expected, (int R, int G, int B) actual, int tolerance = 6) =>
        Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance &&
            Math.Abs(expected.B - actual.B) <= tolerance, $"Expected about {expected}, got {actual}.");
}
