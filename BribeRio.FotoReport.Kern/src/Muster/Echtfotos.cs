/*
 * Serves the photos embedded under the resource prefix "Fotos/" and renders them with overlays.
 * Two lazily built values share the work: Ressourcen maps each path after the prefix to its
 * manifest resource name, and AlleQuellen reads the per-folder quellen.json files into records
 * sorted by name. Zeichnen looks up a record and its raw bytes, then decodes the image and
 * optionally crops it. It draws the image, then the plates or covers in array order, then optional
 * text lines at the top left, and last the attribution box at the bottom right. It returns a
 * frozen 96-dpi bitmap. An unknown name throws ArgumentException before any drawing starts.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Die in das Programm eingebetteten <b>Beispielfotos</b> der Beispielvorlagen. Zu jedem Foto liegen in <c>quellen.json</c> Titel, Urheber, Lizenz samt Adresse, Quelle und
/// Bearbeitung vor; die Kurzform dieses Nachweises wird in jedes gerenderte Foto eingeblendet. Deterministisch und ohne Aufruf nach außen.
/// </summary>
public static class Echtfotos
{
    /// <summary>
    /// Resource names must start with this after backslashes become slashes. The prefix is then cut
    /// off to form the key, so "Fotos/a/b.jpg" gets the key "a/b.jpg".
    /// </summary>
    private const string Praefix = "Fotos/";

    /// <summary>Alle eingebetteten Fotos, nach Name.</summary>
    public static IReadOnlyList<Fotoquelle> Quellen => AlleQuellen.Value;

    /// <summary>Die Namen aller Fotos.</summary>
    public static IEnumerable<string> Dateien => Ressourcen.Value.Keys.Where(k => k.EndsWith(".jpg", StringComparison.Ordinal));

    /// <summary>Die Angaben zu einem Foto.</summary>
    public static Fotoquelle Quelle(string name) =>
        Quellen.FirstOrDefault(q => q.Name == name) ?? throw new ArgumentException($"Beispielfoto „{name}“ gibt es nicht.");

    /// <summary>Die unveränderten Bilddaten zu einem Foto.</summary>
    public static byte[] Rohdaten(string name)
    {
        // "a/b" and "a/b.jpg" reach the same key. The check is ordinal, so a name ending in ".JPG"
        // gets a second extension and is not found.
        var schluessel = name.EndsWith(".jpg", StringComparison.Ordinal) ? name : name + ".jpg";
        if (!Ressourcen.Value.TryGetValue(schluessel, out var ressource))
            throw new ArgumentException($"Beispielfoto „{name}“ gibt es nicht.");
        // The resource name comes from the assembly's own listing, so a stream is expected for it.
        using var strom = typeof(Echtfotos).Assembly.GetManifestResourceStream(ressource)!;
        // The resource is copied into memory and returned as a standalone array, and both streams
        // are disposed when the method returns.
        using var kopie = new MemoryStream();
        strom.CopyTo(kopie);
        return kopie.ToArray();
    }

    /// <summary>
    /// Runs only through the AlleQuellen Lazy, so each quellen.json is parsed at most once per
    /// process.
    /// </summary>
    private static IReadOnlyList<Fotoquelle> Lesen()
    {
        var ergebnis = new List<Fotoquelle>();
        foreach (var (schluessel, ressource) in Ressourcen.Value.Where(r => r.Key.EndsWith("/quellen.json", StringComparison.Ordinal)))
        {
            // The filter above requires a slash before "quellen.json", so IndexOf finds one:
            // "strasse/quellen.json" gives the folder "strasse".
            var ordner = schluessel[..schluessel.IndexOf('/')];
            using var strom = typeof(Echtfotos).Assembly.GetManifestResourceStream(ressource)!;
            using var doku = JsonDocument.Parse(strom);
            // The JSON root must be an array, with one object per photo.
            foreach (var quelle in doku.RootElement.EnumerateArray())
            {
                // A missing property or a JSON null becomes an empty string. A number or other
                // non-string value makes GetString throw.
                string Wert(string k) => quelle.TryGetProperty(k, out var v) ? v.GetString() ?? "" : "";
                ergebnis.Add(new Fotoquelle(ordner, Wert("datei"), Wert("titel"), Wert("urheber"),
                    Wert("lizenz"), Wert("lizenz_url"), Wert("seite"), Wert("original"), Wert("bearbeitung")));
            }
        }
        // Sorting ordinally by Name keeps Quellen in the same order whatever order the resources
        // are listed in.
        return ergebnis.OrderBy(q => q.Name, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// Keys are compared ordinally and case-sensitively. ToDictionary throws if two resources
    /// normalize to the same key, which also fails every later access.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> Ressourcen = new(() =>
        typeof(Echtfotos).Assembly.GetManifestResourceNames()
            .Select(r => (ressource: r, name: r.Replace('\\', '/')))
            .Where(x => x.name.StartsWith(Praefix, StringComparison.Ordinal))
            .ToDictionary(x => x.name[Praefix.Length..], x => x.ressource, StringComparer.Ordinal));

    private static readonly Lazy<IReadOnlyList<Fotoquelle>> AlleQuellen = new(Lesen);

    /// <summary>Das eingebettete Beispielfoto, optional zugeschnitten, mit Texteinblendung und der Kennzeichnung.</summary>
    public static BitmapSource Foto(string name, Rechteck? ausschnitt = null, params string[] einblendung) =>
        Zeichnen(name, ausschnitt, einblendung, Array.Empty<Schild>());

    /// <summary>Ein Beispielfoto mit einem Schild (Kennzeichen oder Hinweistafel). Gibt zugleich das belegte Feld zurück, damit Beispielvorlagen es als Freigabe eintragen können.</summary>
    public static (BitmapSource Bild, Rechteck Schild) MitSchild(string name, Rechteck feld, string text, bool kennzeichen = true, Rechteck? ausschnitt = null) =>
        (Zeichnen(name, ausschnitt, Array.Empty<string>(), [new Schild(feld, text, kennzeichen ? SchildArt.Kennzeichen : SchildArt.Etikett)]), feld);

    /// <summary>Ein Beispielfoto mit beliebig vielen Schildern.</summary>
    public static BitmapSource MitSchildern(string name, Rechteck? ausschnitt, params Schild[] schilder) =>
        Zeichnen(name, ausschnitt, Array.Empty<string>(), schilder);

    /// <summary>
    /// Quelle matches the record Name exactly, while Rohdaten tolerates a missing ".jpg", so the
    /// name passed here must equal the record's Name.
    /// </summary>
    private static BitmapSource Zeichnen(string name, Rechteck? ausschnitt, string[] einblendung, Schild[] schilder)
    {
        var quelle = Quelle(name);
        var daten = Rohdaten(name);
        return Bilder.Sta.Run(() =>
        {
            // OnLoad decodes all pixels immediately, so the memory stream is not read later. Only
            // the first frame is used.
            BitmapSource bild = BitmapDecoder.Create(new MemoryStream(daten), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            // The field is given as fractions of the image size. For a 1000-pixel-wide image with
            // X 0.5 and B 0.6, this gives X 500 and width 600, and the width is then clamped to
            // 500.
            if (ausschnitt is { } a)
            {
                // relativer Ausschnitt, an der Bildkante begrenzt
                var rechteck = new Int32Rect(
                    (int)Math.Round(a.X * bild.PixelWidth), (int)Math.Round(a.Y * bild.PixelHeight),
                    (int)Math.Round(a.B * bild.PixelWidth), (int)Math.Round(a.H * bild.PixelHeight));
                rechteck.Width = Math.Min(rechteck.Width, bild.PixelWidth - rechteck.X);
                rechteck.Height = Math.Min(rechteck.Height, bild.PixelHeight - rechteck.Y);
                bild = new CroppedBitmap(bild, rechteck);
            }
            // These sizes are taken after cropping, so every overlay scales to the cropped image.
            var breite = bild.PixelWidth;
            var hoehe = bild.PixelHeight;
            var bildflaeche = new DrawingVisual();
            using (var dc = bildflaeche.RenderOpen())
            {
                dc.DrawImage(bild, new Rect(0, 0, breite, hoehe));
                // Shields are drawn in array order, so later ones cover earlier ones.
                foreach (var schild in schilder)
                    if (schild.Art == SchildArt.Abdeckung)
                        Abdeckung(dc, bild, breite, hoehe, schild.Feld, schild.Farbe);
                    else
                        ZeichneSchild(dc, breite, hoehe, schild.Feld, schild.Text, schild.Art == SchildArt.Kennzeichen, schild.Farbe);
                if (einblendung.Length > 0)
                    Einblendung(dc, breite, einblendung);
                // The attribution is drawn last, so nothing can cover it.
                Kennzeichnung(dc, breite, hoehe, quelle);
            }
            // At 96 dpi one device-independent unit equals one pixel, which matches the Rect(0, 0,
            // breite, hoehe) used for drawing.
            var gerendert = new RenderTargetBitmap(breite, hoehe, 96, 96, PixelFormats.Pbgra32);
            gerendert.Render(bildflaeche);
            // Freezing makes the result read-only and usable from other threads.
            gerendert.Freeze();
            return gerendert;
        });
    }

    /// <summary>
    /// A fixed de-DE culture and a pixelsPerDip of 1.0 keep text metrics the same on every machine
    /// and consistent with the 96-dpi target.
    /// </summary>
    private static FormattedText Text(string text, Typeface schrift, double groesse, Brush farbe) =>
        new(text, System.Globalization.CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight, schrift, groesse, farbe, 1.0);

    private static SolidColorBrush Pinsel(byte r, byte g, byte b, byte a = 255)
    {
        var p = new SolidColorBrush(Color.FromArgb(a, r, g, b));
        p.Freeze();
        return p;
    }

    // Properties, not static fields: the type initializer then needs no WPF, so Quellen and
    // Rohdaten also work where WPF cannot load, such as the tests on Linux.
    private static Typeface Sans => new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
    private static Typeface Fett => new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
    private static Typeface Mono => new(new FontFamily("Consolas"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

    /// <summary>
    /// The font size is the larger of 13 and the longer side divided by 66, so a 3300-pixel side
    /// gives 50. It shrinks by 1 until the text fits 90% of the width or the size reaches 9, and
    /// after that the text wraps.
    /// </summary>
    private static void Kennzeichnung(DrawingContext dc, int w, int h, Fotoquelle q)
    {
        var text = "Beispielfoto · " + q.Nachweis;
        var groesse = Math.Max(13.0, Math.Max(w, h) / 66.0);
        var t = Text(text, Sans, groesse, System.Windows.Media.Brushes.White);
        while (t.Width > w * 0.9 && groesse > 9)
        {
            groesse--;
            t = Text(text, Sans, groesse, System.Windows.Media.Brushes.White);
        }
        if (t.Width > w * 0.9)
            t.MaxTextWidth = w * 0.9;
        var rand = groesse * 0.8;
        // The box is anchored at the bottom right with a margin of 0.8 times the font size. The
        // text sits 0.4 font sizes in from the left and 0.15 down from the top.
        var fenster = new Rect(w - t.Width - rand - groesse * 0.8, h - t.Height - rand - groesse * 0.3,
            t.Width + groesse * 0.8, t.Height + groesse * 0.3);
        dc.DrawRectangle(Pinsel(0, 0, 0, 125), null, fenster);
        dc.DrawText(t, new Point(fenster.X + groesse * 0.4, fenster.Y + groesse * 0.15));
    }

    private static void Einblendung(DrawingContext dc, int w, string[] zeilen)
    {
        // The font size is the larger of 14 and the width divided by 42, so a 1260-pixel width
        // gives 30. Lines are stacked from the top with a gap of 0.3 font sizes.
        var groesse = Math.Max(14.0, w / 42.0);
        var y = groesse * 0.7;
        foreach (var zeile in zeilen)
        {
            var t = Text(zeile, Mono, groesse, System.Windows.Media.Brushes.White);
            dc.DrawRectangle(Pinsel(0, 0, 0, 150), null,
                new Rect(groesse * 0.6, y - groesse * 0.1, t.Width + groesse * 0.6, t.Height + groesse * 0.2));
            dc.DrawText(t, new Point(groesse * 0.9, y));
            y += t.Height + groesse * 0.3;
        }
    }

    /// <summary>Ein Pinsel zu einem gültigen Farbcode (<c>#RRGGBB</c>), sonst <c>null</c>.</summary>
    private static SolidColorBrush? Farbe(string? hex) =>
        hex is { Length: 7 } h && h[0] == '#' && int.TryParse(h.AsSpan(1), System.Globalization.NumberStyles.HexNumber,
            System.Globalization.CultureInfo.InvariantCulture, out var rgb)
            ? Pinsel((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb) : null;

    /// <summary>Abdeckung: ein Farbcode füllt das Feld, sonst der Mittelwert der rahmenden Zone.</summary>
    private static void Abdeckung(DrawingContext dc, BitmapSource bild, int w, int h, Rechteck feld, string? hex)
    {
        // Converts the relative field into pixel coordinates.
        var f = new Rect(feld.X * w, feld.Y * h, feld.B * w, feld.H * h);
        var pinsel = Farbe(hex);
        if (pinsel is null)
        {
            // Converting to Bgra32 fixes the byte order per pixel as blue, green, red, alpha,
            // which is what s0, s1 and s2 sum.
            var bgra = new FormatConvertedBitmap(bild, PixelFormats.Bgra32, null, 0);
            const int zone = 3;
            // The sampled area is the field plus a 3-pixel frame, clipped to the image edges.
            var x0 = Math.Max(0, (int)f.X - zone);
            var y0 = Math.Max(0, (int)f.Y - zone);
            var x1 = Math.Min(w, (int)Math.Ceiling(f.Right) + zone);
            var y1 = Math.Min(h, (int)Math.Ceiling(f.Bottom) + zone);
            var puffer = new byte[(x1 - x0) * (y1 - y0) * 4];
            bgra.CopyPixels(new Int32Rect(x0, y0, x1 - x0, y1 - y0), puffer, (x1 - x0) * 4, 0);
            long s0 = 0, s1 = 0, s2 = 0, n = 0;
            for (var y = y0; y < y1; y++)
                for (var x = x0; x < x1; x++)
                    if (!(x >= f.X && x < f.Right && y >= f.Y && y < f.Bottom))
                    {
                        var o = ((y - y0) * (x1 - x0) + (x - x0)) * 4;
                        s0 += puffer[o]; s1 += puffer[o + 1]; s2 += puffer[o + 2]; n++;
                    }
            // The sums are passed in reverse because Pinsel expects red, green, blue.
            pinsel = n == 0 ? Pinsel(128, 128, 128) : Pinsel((byte)(s2 / n), (byte)(s1 / n), (byte)(s0 / n));
        }
        dc.DrawRectangle(pinsel, null, f);
    }

    /// <summary>Kennzeichen oder Hinweistafel; ein Farbcode färbt die Hinweistafel.</summary>
    private static void ZeichneSchild(DrawingContext dc, int w, int h, Rechteck feld, string text, bool kennzeichen, string? hex)
    {
        var rand = new Rect(feld.X * w, feld.Y * h, feld.B * w, feld.H * h);
        if (kennzeichen)
        {
            // The plate has a near-white fill, a border 6% of its height thick with at least 1.5
            // pixels, and corners rounded by 8% of its height.
            dc.DrawRoundedRectangle(Pinsel(250, 250, 246), new Pen(Pinsel(20, 20, 20), Math.Max(1.5, rand.Height * 0.06)),
                rand, rand.Height * 0.08, rand.Height * 0.08);
            // A blue strip 9% of the plate width holds the white "D" near its bottom edge.
            var streifen = new Rect(rand.X, rand.Y, rand.Width * 0.09, rand.Height);
            dc.DrawRectangle(Pinsel(0, 51, 153), null, streifen);
            var landeskennung = Text("D", Fett, rand.Height * 0.34, System.Windows.Media.Brushes.White);
            dc.DrawText(landeskennung, new Point(streifen.X + (streifen.Width - landeskennung.Width) / 2, rand.Bottom - landeskennung.Height - rand.Height * 0.08));
            var groesse = rand.Height * 0.62;
            var kennung = Text(text, Fett, groesse, Pinsel(20, 20, 20));
            // The text starts at 62% of the plate height and shrinks by 8% per step until it fits
            // 86% of the width or the size drops to 4 or below.
            while (kennung.Width > rand.Width * 0.86 && groesse > 4)
            {
                groesse *= 0.92;
                kennung = Text(text, Fett, groesse, Pinsel(20, 20, 20));
            }
            // The text is centered in the area to the right of the strip.
            dc.DrawText(kennung, new Point(streifen.Right + (rand.Right - streifen.Right - kennung.Width) / 2,
                rand.Y + (rand.Height - kennung.Height) / 2));
        }
        else
        {
            // Without a valid color code the label is off-white.
            dc.DrawRectangle(Farbe(hex) ?? Pinsel(252, 252, 250), new Pen(Pinsel(150, 150, 150), Math.Max(1.0, rand.Height * 0.015)), rand);
            // A "|" separates the label's lines.
            var zeilen = text.Split('|');
            // For a 200 by 560 field with two lines, the height gives 200 / 3.6 ≈ 55.6 and the
            // width gives 560 / 14 = 40, so the font size is 40.
            var schrift = Math.Min(rand.Height / (zeilen.Length * 1.5 + 0.6), rand.Width / 14);
            var y = rand.Y + schrift * 0.5;
            foreach (var zeile in zeilen)
            {
                // Only the first line is bold; it is recognized by y still holding its start
                // value.
                var t = Text(zeile.Trim(), y == rand.Y + schrift * 0.5 ? Fett : Sans, schrift, Pinsel(30, 30, 30));
                // Each line is limited to one line within the field and cut off with an ellipsis.
                t.MaxTextWidth = Math.Max(1, rand.Width - schrift);
                t.MaxLineCount = 1;
                t.Trimming = TextTrimming.CharacterEllipsis;
                dc.DrawText(t, new Point(rand.X + schrift * 0.5, y));
                y += schrift * 1.5;
            }
        }
    }
}
