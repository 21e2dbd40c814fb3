using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>
/// An image ready for embedding: JPEG data passed through as it is, or RGBA pixels compressed
/// losslessly with their alpha channel as a soft mask.
/// </summary>
public sealed class PdfImage
{
    private PdfImage(int width, int height, int colorComponents, string filterName, byte[] encodedData, byte[]? alphaData)
    {
        Width = width;
        Height = height;
        ColorComponents = colorComponents;
        FilterName = filterName;
        EncodedData = encodedData;
        AlphaData = alphaData;
    }

    public int Width { get; }
    public int Height { get; }
    /// <summary>1 for grey, 3 for RGB.</summary>
    internal int ColorComponents { get; }
    internal string FilterName { get; }
    internal byte[] EncodedData { get; }
    /// <summary>The zlib-compressed 8-bit alpha channel, or null when the image is opaque.</summary>
    internal byte[]? AlphaData { get; }

    /// <summary>
    /// Embeds a baseline or progressive JPEG. Its size and colour channels come from the frame
    /// header; CMYK and sample depths other than 8 bits are not supported.
    /// </summary>
    public static PdfImage FromJpeg(byte[] jpeg)
    {
        ArgumentNullException.ThrowIfNull(jpeg);
        if (jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8) throw new FormatException("The data is not a JPEG image.");
        int position = 2;
        while (position + 4 <= jpeg.Length)
        {
            if (jpeg[position] != 0xFF) throw new FormatException("Invalid JPEG marker.");
            byte marker = jpeg[position + 1];
            // Fill bytes may precede a marker.
            if (marker == 0xFF) { position++; continue; }
            // Markers without a length segment.
            if (marker is 0x01 or (>= 0xD0 and <= 0xD7)) { position += 2; continue; }
            if (marker is 0xD9 or 0xDA) break;
            int length = jpeg[position + 2] << 8 | jpeg[position + 3];
            if (length < 2 || position + 2 + length > jpeg.Length) throw new FormatException("Truncated JPEG segment.");
            // SOF0..SOF15 except DHT (C4), JPG (C8) and DAC (CC) carry the frame header.
            if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
            {
                if (length < 8) throw new FormatException("Truncated JPEG frame header.");
                int precision = jpeg[position + 4];
                int height = jpeg[position + 5] << 8 | jpeg[position + 6];
                int width = jpeg[position + 7] << 8 | jpeg[position + 8];
                int components = jpeg[position + 9];
                if (precision != 8) throw new NotSupportedException("Only JPEG images with 8 bits per sample are supported.");
                if (components is not (1 or 3)) throw new NotSupportedException("Only greyscale and RGB JPEG images are supported.");
                if (width == 0 || height == 0) throw new FormatException("The JPEG image has no size.");
                return new PdfImage(width, height, components, "DCTDecode", (byte[])jpeg.Clone(), null);
            }
            position += 2 + length;
        }
        throw new FormatException("The JPEG image has no frame header.");
    }

    /// <summary>Embeds 8-bit RGBA pixels, rows top to bottom, four bytes a pixel.</summary>
    public static PdfImage FromRgba(int width, int height, byte[] rgba)
    {
        ArgumentNullException.ThrowIfNull(rgba);
        if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
        if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));
        if (rgba.LongLength != (long)width * height * 4)
            throw new ArgumentException("The pixel data must hold four bytes for each pixel.", nameof(rgba));
        byte[] rgb = new byte[width * height * 3];
        byte[] alpha = new byte[width * height];
        bool opaque = true;
        for (int pixel = 0; pixel < alpha.Length; pixel++)
        {
            rgb[pixel * 3] = rgba[pixel * 4];
            rgb[pixel * 3 + 1] = rgba[pixel * 4 + 1];
            rgb[pixel * 3 + 2] = rgba[pixel * 4 + 2];
            alpha[pixel] = rgba[pixel * 4 + 3];
            opaque &= alpha[pixel] == 255;
        }
        return new PdfImage(width, height, 3, "FlateDecode", PdfSyntax.Compress(rgb), opaque ? null : PdfSyntax.Compress(alpha));
    }
}
