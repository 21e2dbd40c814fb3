using System.IO;
using System.Runtime.InteropServices;
using BribeRio.FotoReport.Kern.Modell;
using WinMedia = System.Windows.Media;
using WinImaging = System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.Kern.Bilder;

/// <summary>
/// Liest JPEG- und PNG-Dateien ohne Fremdbibliothek über die Windows-Bildstapel.
/// Diese Datei ist reine Windows-Technik und steht in diesem Projekt bewusst,
/// weil nur hier <c>System.Windows.Media</c> eine Abhängigkeit ist.
/// </summary>
public static class BildLeser
{
    public static readonly IReadOnlyList<string> Endungen =
        [".jpg", ".jpeg", ".jpe", ".jfif", ".png"];

    /// <summary>Endungen von Bildformaten, die hier noch nicht gelesen werden.</summary>
    public static readonly IReadOnlyList<string> SpaeterEndungen =
        [".heic", ".heif", ".tif", ".tiff", ".webp", ".bmp", ".gif", ".avif", ".dng", ".cr2",
         ".nef", ".arw"];

    /// <summary>
    /// Path.GetExtension keeps the caller's case, so the extension is lowered first and ".JPG"
    /// matches the lower-case list.
    /// </summary>
    public static bool IstUnterstuetzt(string pfad) =>
        Endungen.Contains(Path.GetExtension(pfad).ToLowerInvariant());

    public static bool IstSpaeterFormat(string pfad) =>
        SpaeterEndungen.Contains(Path.GetExtension(pfad).ToLowerInvariant());

    /// <summary>Kenndaten einer Bilddatei aus dem Bytepuffer; wirft FormatException,
    /// wenn sich das Bild nicht lesen lässt.</summary>
    public static BildDaten Lies(byte[] daten) => Sta.Run(() => LiesSta(daten));

    private static BildDaten LiesSta(byte[] daten)
    {
        // The byte signature decides, not the file extension: only JPEG or PNG data reaches the
        // decoder.
        string? format = ErkenneFormat(daten) ?? throw new FormatException(
            "Kein JPEG- oder PNG-Bild.");
        WinImaging.BitmapDecoder decoder;
        try
        {
            // Only size and metadata are used below, so nothing is cached and no pixels are
            // requested here.
            decoder = WinImaging.BitmapDecoder.Create(
                new MemoryStream(daten, writable: false),
                WinImaging.BitmapCreateOptions.PreservePixelFormat
                | WinImaging.BitmapCreateOptions.IgnoreColorProfile,
                WinImaging.BitmapCacheOption.None);
        }
        catch (Exception e) when (e is NotSupportedException or FileFormatException
            or ArgumentException or IOException or InvalidOperationException
            or COMException or OverflowException)
        {
            // Every decoder failure becomes FormatException, the one exception type this method
            // promises its callers.
            throw new FormatException(
                "Die Bilddatei lässt sich nicht lesen: " + e.Message, e);
        }
        if (decoder.Frames.Count == 0)
        {
            throw new FormatException("Die Bilddatei enthält kein Bild.");
        }
        WinImaging.BitmapFrame frame = decoder.Frames[0];
        int breite = frame.PixelWidth;
        int hoehe = frame.PixelHeight;
        if (breite < 1 || hoehe < 1)
        {
            throw new FormatException("Das Bild hat keine Größe.");
        }
        // The product is taken as long because two int sides can overflow int, e.g. 50,000 ×
        // 50,000 = 2.5 billion. 15,000 × 10,000 is exactly 150,000,000 and still passes.
        if ((long)breite * hoehe > 150_000_000)
        {
            throw new FormatException(
                $"Das Bild ist mit {breite} × {hoehe} Pixeln zu groß (höchstens 150 Megapixel).");
        }
        // Unreadable metadata gives null, so the photo is still accepted with the defaults below.
        WinImaging.BitmapMetadata? md = SicheresMetadatum(frame);
        // 1 means upright. These defaults stay for every PNG and for a JPEG without metadata.
        int orientierung = 1;
        DateTime? zeit = null;
        string? zonenRoh = null;
        string? kamera = null;
        bool hatGps = false;
        if (md is not null && format == "JPEG")
        {
            // Nur JPEG fragt die Tags ab: IFD0 Lage, Exif-eigene Zeit, sonst IFD0 Zeit,
            // Zeitzone, Kamera, GPS.
            if (Frage(md, "/app1/ifd/{ushort=274}") is ushort drehn and >= 1 and <= 8)
            {
                // Values outside 1 to 8 are ignored, and the photo stays at 1.
                orientierung = drehn;
            }
            DateTime? exifZeit = LiesExifZeit(Frage(md, "/app1/ifd/exif/{ushort=36867}") as string);
            // The IFD0 time is used only when the Exif time is missing, cannot be parsed or is
            // from 1990 or earlier.
            zeit = exifZeit ?? LiesExifZeit(Frage(md, "/app1/ifd/{ushort=306}") as string);
            zonenRoh = SaubereZeitzone(Frage(md, "/app1/ifd/exif/{ushort=36881}") as string);
            // Exif text may be padded with NUL or spaces, which would otherwise end up in the
            // camera name.
            string? marke = (Frage(md, "/app1/ifd/{ushort=271}") as string)?.Trim('\0', ' ');
            string? modell = (Frage(md, "/app1/ifd/{ushort=272}") as string)?.Trim('\0', ' ');
            // Blank parts are left out, so a make alone or a model alone gives no stray space.
            kamera = string.Join(" ", new[] { marke, modell }
                .Where(s => !string.IsNullOrWhiteSpace(s))).Trim();
            // An empty name becomes null, so "no camera" has only one form.
            if (kamera.Length == 0)
            {
                kamera = null;
            }
            // Only the presence of the GPS block is recorded. No coordinates are read.
            hatGps = Frage(md, "/app1/ifd/gps") is not null;
        }
        return new BildDaten(breite, hoehe, orientierung, zeit, zonenRoh, kamera, hatGps, format);
    }

    /// <summary>Die Metadaten des Rahmens; null, wenn sie fehlen oder sich nicht lesen
    /// lassen.</summary>
    private static WinImaging.BitmapMetadata? SicheresMetadatum(WinImaging.BitmapFrame frame)
    {
        try
        {
            // Metadata of a type other than BitmapMetadata also gives null.
            return frame.Metadata as WinImaging.BitmapMetadata;
        }
        catch (Exception e) when (e is NotSupportedException or InvalidOperationException
            or ArgumentException or COMException)
        {
            return null;
        }
    }

    /// <summary>Ein Metadatenwert; null, wenn der Pfad fehlt oder die Abfrage
    /// scheitert.</summary>
    private static object? Frage(WinImaging.BitmapMetadata md, string pfad)
    {
        try
        {
            return md.ContainsQuery(pfad) ? md.GetQuery(pfad) : null;
        }
        catch (Exception e) when (e is NotSupportedException or InvalidOperationException
            or ArgumentException or COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// IFD0-Zeit oder Exif-Zeit aus dem Tag "yyyy:MM:dd HH:mm:ss" lesen. Jahre bis
    /// einschließlich 1990 gelten als Geräte-Standardwert und werden verworfen.
    /// </summary>
    internal static DateTime? LiesExifZeit(string? s)
    {
        s = s?.Trim('\0', ' ');
        if (string.IsNullOrEmpty(s))
        {
            return null;
        }
        // The exact format with the invariant culture makes the result independent of the
        // machine's language. An impossible date fails to parse and gives null, as does a year of
        // 1990 or earlier. The DateTime has Kind Unspecified, and the zone is carried separately.
        return DateTime.TryParseExact(s, "yyyy:MM:dd HH:mm:ss",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out DateTime dt)
            && dt.Year > 1990 ? dt : null;
    }

    /// <summary>
    /// Zeitzonen-Tag (Exif 0x8791) nur bei gültigem Format: ±hh:mm.
    /// </summary>
    private static string? SaubereZeitzone(string? s)
    {
        s = s?.Trim('\0', ' ');
        // Only the shape is checked: "+02:00" passes, while "+2:00" with five characters and "UTC"
        // both give null.
        return s is { Length: 6 } && (s[0] == '+' || s[0] == '-') && s[3] == ':' ? s : null;
    }

    /// <summary>Format nach Signatur; null, falls das Bild in diesem Projekt noch nicht
    /// unterstützt wird (zuerst JPEG und PNG).</summary>
    public static string? ErkenneFormat(ReadOnlySpan<byte> d)
    {
        // A JPEG starts with FF D8 followed by another FF marker byte. A PNG is recognised by the
        // first four of its eight signature bytes.
        if (d.Length > 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF)
        {
            return "JPEG";
        }
        if (d.Length > 8 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
        {
            return "PNG";
        }
        return null;
    }

    /// <summary>
    /// Das Bild aufrecht gedreht aus den Quelldaten, als Bgra32, Bgr32 oder Pbgra32.
    /// langeSeite > 0 verkleinert beim Dekodieren; 0 lässt das Bild unverändert.
    /// </summary>
    public static WinMedia.Imaging.BitmapSource Aufrecht(byte[] daten, int orientierung, int langeSeite = 0)
    {
        var bi = new WinMedia.Imaging.BitmapImage();
        bi.BeginInit();
        // OnLoad decodes everything at EndInit, so the bitmap no longer needs the stream and can
        // be frozen at the end.
        bi.CacheOption = WinMedia.Imaging.BitmapCacheOption.OnLoad;
        bi.CreateOptions = WinMedia.Imaging.BitmapCreateOptions.IgnoreColorProfile;
        bi.StreamSource = new MemoryStream(daten, writable: false);
        if (langeSeite > 0)
        {
            // Ueber den Frame, nicht bi.PixelWidth: vor EndInit ist das Bild noch nicht
            // geladen. Der Rahmen liest die Kopfdaten ohne Dekodieren; die lange Seite
            // waehlt Breite oder Hoehe.
            WinImaging.BitmapFrame rahmen = WinImaging.BitmapDecoder.Create(
                new MemoryStream(daten, writable: false),
                WinImaging.BitmapCreateOptions.DelayCreation,
                WinImaging.BitmapCacheOption.None).Frames[0];
            int breite = rahmen.PixelWidth;
            int hoehe = rahmen.PixelHeight;
            // Smaller images are never enlarged. Setting only one side keeps the aspect ratio:
            // 4000 × 3000 with langeSeite 1600 decodes to 1600 × 1200. These are the sides of the
            // stored pixels, before the orientation is applied.
            if (Math.Max(breite, hoehe) > langeSeite)
            {
                if (breite >= hoehe)
                {
                    bi.DecodePixelWidth = langeSeite;
                }
                else
                {
                    bi.DecodePixelHeight = langeSeite;
                }
            }
        }
        bi.EndInit();
        WinMedia.Imaging.BitmapSource roh = bi;
        // Any other pixel format is converted, so callers only ever see these three.
        if (roh.Format != WinMedia.PixelFormats.Bgra32 && roh.Format != WinMedia.PixelFormats.Bgr32
            && roh.Format != WinMedia.PixelFormats.Pbgra32)
        {
            roh = new WinMedia.Imaging.FormatConvertedBitmap(roh, WinMedia.PixelFormats.Bgra32, null, 0);
        }
        // The image is turned upright after the decode-time reduction, so the reduction works on
        // the stored sides.
        WinMedia.Imaging.BitmapSource aufrecht = Ausrichten(roh, orientierung);
        // The bitmap is frozen so it can be used from other threads.
        aufrecht.Freeze();
        return aufrecht;
    }

    /// <summary>Bild nach EXIF-Orientierung zurückdrehen (1 aufrecht … 8).
    /// Die Werte 2, 4, 5 und 7 spiegeln das Bild zusätzlich.</summary>
    public static WinMedia.Imaging.BitmapSource Ausrichten(WinMedia.Imaging.BitmapSource roh, int orientierung)
    {
        // In WPF, positive angles turn clockwise. Value 6 turns by 90 and value 8 by 270 to bring
        // the photo upright. For 5 and 7, the group rotates first and mirrors second.
        WinMedia.Transform? t = orientierung switch
        {
            2 => new WinMedia.ScaleTransform(-1, 1),
            3 => new WinMedia.RotateTransform(180),
            4 => new WinMedia.ScaleTransform(1, -1),
            5 => new WinMedia.TransformGroup { Children = { new WinMedia.RotateTransform(90),
                 new WinMedia.ScaleTransform(-1, 1) } },
            6 => new WinMedia.RotateTransform(90),
            7 => new WinMedia.TransformGroup { Children = { new WinMedia.RotateTransform(270),
                 new WinMedia.ScaleTransform(-1, 1) } },
            8 => new WinMedia.RotateTransform(270),
            _ => null,
        };
        // Any other value, including 1, returns the source unchanged.
        return t is null ? roh : new WinMedia.Imaging.TransformedBitmap(roh, t);
    }
}
