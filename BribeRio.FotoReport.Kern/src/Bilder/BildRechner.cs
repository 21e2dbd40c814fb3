/*
 * Renders the final view of one picture for both display and export, and converts images to and
 * from bytes. Crop rectangles, redactions and annotation points are fractions of the original.
 * ZeichneSta multiplies them by o.Breite and o.Hoehe, shifts them by the crop origin and scales
 * them by s; Drehmatrix then turns them into output pixels. Ausgabegroesse uses the same scale
 * formula as ZeichneSta, so a size computed ahead of time matches the bitmap rendered later for
 * the same crop and rotation. The public entry points that build WPF objects run their work
 * through Sta.Run.
 */
using WinMedia = System.Windows.Media;
using WinImaging = System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Bilder;

/// <summary>
/// Die Bildableitung aus Ausschnitt, Drehung und Anmerkungen.
/// </summary>
public static class BildRechner
{
    /// <summary>Die Ausgabegröße (Breite, Höhe) für eine höchste lange Seite.</summary>
    public static (int Breite, int Hoehe) Ausgabegroesse(Original o, Bild b, int maxLangeSeite)
    {
        var r = b.Ausschnitt.Begrenzt();
        double ow = Math.Max(1, r.B * o.Breite);
        double oh = Math.Max(1, r.H * o.Hoehe);
        // Scale s never exceeds 1, so a crop smaller than maxLangeSeite keeps its pixel size. For
        // example, a 4000×3000 original with a half-width, half-height crop gives 2000×1500, and
        // maxLangeSeite 1000 yields s 0.5 and 1000×750.
        double s = Math.Min(1.0, maxLangeSeite / Math.Max(ow, oh));
        int w = Math.Max(1, (int)Math.Round(ow * s));
        int h = Math.Max(1, (int)Math.Round(oh * s));
        // Quarter turns swap the sides, so the example above with Drehung 90 returns (750, 1000).
        return b.Drehung is 90 or 270 ? (h, w) : (w, h);
    }

    /// <summary>
    /// Das Bitmap mit Ausschnitt, Drehung, Schwärzungen und Anmerkungen. Darstellung
    /// und Export teilen sich diesen einen Pfad (kein zweiter Renderer).
    /// </summary>
    public static WinMedia.Imaging.BitmapSource Zeichne(
        WinMedia.Imaging.BitmapSource aufrecht, Original o, Bild b, int maxLangeSeite,
        bool mitAnmerkungen = true) => Sta.Run(() =>
            ZeichneSta(aufrecht, o, b, maxLangeSeite, mitAnmerkungen));

    private static WinMedia.Imaging.BitmapSource ZeichneSta(
        WinMedia.Imaging.BitmapSource aufrecht, Original o, Bild b, int maxLangeSeite,
        bool mitAnmerkungen)
    {
        // An empty crop falls back to the whole picture, so the render never works from a
        // zero-sized source.
        var r = b.Ausschnitt.Begrenzt();
        if (r.IstLeer)
        {
            r = Rechteck.Ganz;
        }
        double W = o.Breite;
        double H = o.Hoehe;
        // cx and cy are the crop origin in original pixels. Everything drawn below is shifted by
        // them and scaled by s, which puts the crop's top-left corner at the drawing origin.
        double cx = r.X * W;
        double cy = r.Y * H;
        double ow = Math.Max(1, r.B * W);
        double oh = Math.Max(1, r.H * H);
        double s = Math.Min(1.0, maxLangeSeite / Math.Max(ow, oh));
        int cw = Math.Max(1, (int)Math.Round(ow * s));
        int ch = Math.Max(1, (int)Math.Round(oh * s));
        // Only 90 and 270 swap width and height, and Drehmatrix leaves every other value
        // unrotated, so the two stay consistent.
        int outW = b.Drehung is 90 or 270 ? ch : cw;
        int outH = b.Drehung is 90 or 270 ? cw : ch;

        // Ideales Koordinatensystem (x rechts +, y unten +) auf die Ausgabe drehen.
        WinMedia.Matrix m = Drehmatrix(b.Drehung, cw, ch);

        var draw = new WinMedia.DrawingVisual();
        // High-quality scaling takes effect when DrawImage shrinks the source to W*s by H*s.
        WinMedia.RenderOptions.SetBitmapScalingMode(
            draw, WinMedia.BitmapScalingMode.HighQuality);
        using (WinMedia.DrawingContext dc = draw.RenderOpen())
        {
            // The white backdrop fills whatever the image leaves transparent, because a
            // RenderTargetBitmap starts out fully transparent.
            dc.DrawRectangle(WinMedia.Brushes.White, null,
                new System.Windows.Rect(0, 0, outW, outH));
            // Image and redactions are drawn in unrotated crop space under the rotation matrix.
            // DrawImage stretches the bitmap to the given rectangle, so a downsized preview works
            // as long as its aspect ratio matches o. Parts outside the crop fall beyond the
            // target's edges.
            dc.PushTransform(new WinMedia.MatrixTransform(m));
            // Das Bild ganz einzeichnen (es ist groesser als das Ziel); den Ausschnitt
            // schneidet die Zielgroesse ab.
            dc.DrawImage(aufrecht, new System.Windows.Rect(-cx * s, -cy * s, W * s, H * s));
            var schwaerzungsPinsel = new WinMedia.SolidColorBrush(Schwaerzungsfarbe);
            schwaerzungsPinsel.Freeze();
            // Redactions belong to the original and apply whatever the crop. They are drawn after
            // the image so they cover it.
            foreach (Schwaerzung sw in o.Schwaerzungen)
            {
                Rechteck q = sw.Bereich.Begrenzt();
                if (q.IstLeer)
                {
                    continue;
                }
                // Uses the same mapping as the image: fraction times original size, minus the crop
                // origin, times s.
                System.Windows.Rect bez = new(
                    (q.X * W - cx) * s, (q.Y * H - cy) * s,
                    q.B * W * s, q.H * H * s);
                // Grows the box by 2 pixels on every side, so a 10×10 box becomes 14×14.
                bez.Inflate(2, 2);
                dc.DrawRectangle(schwaerzungsPinsel, null, bez);
            }
            // The rotation is popped before the annotations, which are instead mapped point by
            // point. This keeps text and number marks upright in the rotated output.
            dc.Pop();

            if (mitAnmerkungen)
            {
                // The longer output side sets stroke, mark and label sizes, so annotations scale
                // with the exported size.
                double lang = Math.Max(outW, outH);
                // Maps a fractional point through crop offset, scale s and the rotation matrix
                // into output pixels.
                static System.Windows.Point AbbildungVon(
                    WinMedia.Matrix m, double W, double cx, double s, double H, double cy,
                    double x, double y) =>
                    m.Transform(new System.Windows.Point(
                        (x * W - cx) * s, (y * H - cy) * s));
                foreach (Anmerkung an in b.Anmerkungen)
                {
                    ZeichneAnmerkung(dc, an,
                        (x, y) => AbbildungVon(m, W, cx, s, H, cy, x, y), lang);
                }
            }
        }

        // At 96 DPI one drawing unit equals one pixel, so outW by outH units fill the bitmap
        // exactly.
        var target = new WinMedia.Imaging.RenderTargetBitmap(
            outW, outH, 96, 96, WinMedia.PixelFormats.Pbgra32);
        target.Render(draw);
        target.Freeze();
        return target;
    }

    /// <summary>Transformation vom idealen Koordinatensystem (x rechts, y unten) in die
    /// gedrehte Ausgabe; ow und oh sind die Maße vor der Drehung.</summary>
    internal static WinMedia.Matrix Drehmatrix(int drehung, double ow, double oh)
    {
        // Matrix.Rotate turns about the origin, and Translate then moves the result back into
        // positive coordinates.
        WinMedia.Matrix m = WinMedia.Matrix.Identity;
        // Values other than 90, 180 and 270 fall through and keep the identity.
        switch (drehung)
        {
            // A point (x, y) becomes (oh - y, x), so the crop's height becomes the output width.
            case 90:
                m.Rotate(90);
                m.Translate(oh, 0);
                break;
            // A point (x, y) becomes (ow - x, oh - y).
            case 180:
                m.Rotate(180);
                m.Translate(ow, oh);
                break;
            // A point (x, y) becomes (y, ow - x).
            case 270:
                m.Rotate(270);
                m.Translate(0, ow);
                break;
        }
        return m;
    }

    /// <summary>Strichfarbe einer Markierung; unbekannte Werte zeichnen rot.</summary>
    public static WinMedia.Color Farbe(Markierungsfarbe f) => f switch
    {
        Markierungsfarbe.Gelb => WinMedia.Color.FromRgb(250, 204, 21),
        Markierungsfarbe.Weiss => WinMedia.Colors.White,
        Markierungsfarbe.Schwarz => WinMedia.Color.FromRgb(17, 24, 39),
        Markierungsfarbe.Blau => WinMedia.Color.FromRgb(34, 105, 213),
        _ => WinMedia.Color.FromRgb(220, 38, 38),
    };

    /// <summary>
    /// Text colour on a mark's filled background: dark on yellow or white, white on every other
    /// colour.
    /// </summary>
    public static WinMedia.Color Gegenfarbe(Markierungsfarbe f) =>
        f is Markierungsfarbe.Gelb or Markierungsfarbe.Weiss
            ? WinMedia.Color.FromRgb(17, 24, 39) : WinMedia.Colors.White;

    /// <summary>
    /// Eine Anmerkung im idealen Koordinatensystem (normiert, x rechts, y unten).
    /// Diese eine Zeichenroutine tragen Darstellung und Export gemeinsam.
    /// </summary>
    public static void ZeichneAnmerkung(WinMedia.DrawingContext dc, Anmerkung an,
        Func<double, double, System.Windows.Point> abb, double lang)
    {
        var farbe = new WinMedia.SolidColorBrush(Farbe(an.Farbe));
        farbe.Freeze();
        var gegen = new WinMedia.SolidColorBrush(Gegenfarbe(an.Farbe));
        gegen.Freeze();
        // The stroke width is 0.6 % of the long side, with a floor of 2. For example, lang 1000
        // gives 6, and the halo below then gets 6 + 3 = 9.
        double sw = Math.Max(2, lang * 0.006);
        var pen = new WinMedia.Pen(farbe, sw)
        {
            StartLineCap = WinMedia.PenLineCap.Round,
            EndLineCap = WinMedia.PenLineCap.Round,
            LineJoin = WinMedia.PenLineJoin.Round,
        };
        pen.Freeze();
        // Breitere, halbdurchsichtige schwarze Umrandung unter dem Strich.
        var umrand = new WinMedia.Pen(new WinMedia.SolidColorBrush(
            WinMedia.Color.FromArgb(110, 0, 0, 0)), sw + Math.Max(1.5, sw * 0.5))
        {
            StartLineCap = WinMedia.PenLineCap.Round,
            EndLineCap = WinMedia.PenLineCap.Round,
            LineJoin = WinMedia.PenLineJoin.Round,
        };
        umrand.Freeze();

        // Both points go through the caller's mapping, so this routine draws the same way for
        // display and for export.
        System.Windows.Point p1 = abb(an.X1, an.Y1);
        System.Windows.Point p2 = abb(an.X2, an.Y2);
        // The two-point Rect constructor normalizes the corners, so the shape is the same
        // whichever way the points were dragged.
        System.Windows.Rect rect = new(p1, p2);

        // Kinds not listed here draw nothing. Each outlined shape draws the halo first and the
        // coloured stroke on top.
        switch (an.Art)
        {
            case AnmerkungsArt.Pfeil:
            {
                WinMedia.Geometry g = PfeilGeometrie(p1, p2, sw);
                dc.DrawGeometry(null, umrand, g);
                dc.DrawGeometry(null, pen, g);
                break;
            }
            case AnmerkungsArt.Kreis:
            {
                // The ellipse fits the box between the two points, centred in its middle with half
                // its width and half its height as radii.
                var mitte = new System.Windows.Point(
                    (rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
                dc.DrawEllipse(null, umrand, mitte, rect.Width / 2, rect.Height / 2);
                dc.DrawEllipse(null, pen, mitte, rect.Width / 2, rect.Height / 2);
                break;
            }
            case AnmerkungsArt.Rahmen:
            {
                dc.DrawRectangle(null, umrand, rect);
                dc.DrawRectangle(null, pen, rect);
                break;
            }
            case AnmerkungsArt.Detail:
            {
                dc.DrawRectangle(null, umrand, rect);
                dc.DrawRectangle(null, pen, rect);
                // A detail box carries its number as a square badge at the box's top-left corner.
                Marke(dc, an.Nummer.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    new System.Windows.Point(rect.Left, rect.Top), lang,
                    farbe, gegen, eckig: true);
                break;
            }
            case AnmerkungsArt.Nummer:
            {
                // A number mark is centred on the first point; the second point is not used.
                Marke(dc, an.Nummer.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    p1, lang, farbe, gegen, eckig: false);
                break;
            }
            case AnmerkungsArt.Text:
            {
                // Text starts at the first point, and its box extends right and down from there.
                Beschriftung(dc, an.Text, p1, lang, farbe, gegen);
                break;
            }
        }
    }

    /// <summary>Pfeil mit zwei Spitzenflügeln; die Spitze sitzt am Endpunkt.</summary>
    internal static WinMedia.Geometry PfeilGeometrie(
        System.Windows.Point von, System.Windows.Point nach, double sw)
    {
        var g = new WinMedia.StreamGeometry();
        using (WinMedia.StreamGeometryContext c = g.Open())
        {
            c.BeginFigure(von, false, false);
            c.LineTo(nach, true, true);
            System.Windows.Vector d = nach - von;
            double len = d.Length;
            // A zero-length arrow gets only the line, which also avoids dividing by zero.
            if (len > 0.001)
            {
                d /= len;
                // The head length is 35 % of the arrow, clamped to between 4.5 and 7 stroke
                // widths, with the 4.5 floor winning. For example, sw 6 with length 100 gives 35,
                // while length 20 gives 27.
                double kopf = Math.Max(sw * 4.5, Math.Min(len * 0.35, sw * 7));
                // senk is the unit normal. The wings sit 0.55 head lengths to either side of the
                // point kopf back from the tip.
                var senk = new System.Windows.Vector(-d.Y, d.X);
                System.Windows.Point basis = nach - d * kopf;
                System.Windows.Point a = basis + senk * (kopf * 0.55);
                System.Windows.Point b = basis - senk * (kopf * 0.55);
                // The head is a separate open, unfilled figure that runs from one wing through the
                // tip to the other.
                c.BeginFigure(a, false, false);
                c.LineTo(nach, true, true);
                c.LineTo(b, true, true);
            }
        }
        g.Freeze();
        return g;
    }

    /// <summary>Nummernmarke: eckig ab der linken oberen Ecke oder rund um den Ankerpunkt.</summary>
    private static void Marke(WinMedia.DrawingContext dc, string text,
        System.Windows.Point mitte, double lang, WinMedia.Brush grund, WinMedia.Brush schrift,
        bool eckig)
    {
        // The badge height is 3.2 % of the long side, at least 14, and the digits are 62 % of that
        // height.
        double höhe = Math.Max(14, lang * 0.032);
        var ft = new WinMedia.FormattedText(text,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Windows.FlowDirection.LeftToRight, Schrift, höhe * 0.62, schrift, 1.0);
        // breite is half the badge width and at least half its height. A single digit therefore
        // gives a circle or square, and longer numbers widen the badge.
        double breite = Math.Max(höhe / 2, ft.Width / 2 + höhe * 0.22);
        var rand = new WinMedia.Pen(new WinMedia.SolidColorBrush(
            WinMedia.Color.FromArgb(150, 0, 0, 0)), Math.Max(1, lang * 0.0015));
        rand.Freeze();
        if (eckig)
        {
            // In the square variant, the point is the badge's top-left corner despite the
            // parameter's name.
            var rect = new System.Windows.Rect(mitte.X, mitte.Y, breite * 2, höhe);
            dc.DrawRectangle(grund, rand, rect);
            dc.DrawText(ft, new System.Windows.Point(
                rect.Left + (rect.Width - ft.Width) / 2, rect.Top + (rect.Height - ft.Height) / 2));
        }
        else
        {
            // The round badge has a horizontal radius of breite and a vertical radius of half the
            // height, centred on the point.
            dc.DrawEllipse(grund, rand, mitte, breite, höhe / 2);
            dc.DrawText(ft, new System.Windows.Point(
                mitte.X - ft.Width / 2, mitte.Y - ft.Height / 2));
        }
    }

    /// <summary>Sachliche Bildtextanmerkung mit Hintergrund ab dem Anker.</summary>
    private static void Beschriftung(WinMedia.DrawingContext dc, string text,
        System.Windows.Point anker, double lang, WinMedia.Brush grund, WinMedia.Brush schrift)
    {
        // Empty or blank text draws no box at all.
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        // For example, lang 1000 gives 26-unit text that wraps at 450 units, with 7.8 units of
        // padding.
        double höhe = Math.Max(12, lang * 0.026);
        var ft = new WinMedia.FormattedText(text,
            System.Globalization.CultureInfo.GetCultureInfo("de-DE"),
            System.Windows.FlowDirection.LeftToRight, Schrift, höhe, schrift, 1.0)
        {
            MaxTextWidth = Math.Max(höhe * 6, lang * 0.45),
        };
        double innen = höhe * 0.3;
        // The box is sized from the wrapped text plus padding on every side.
        var rect = new System.Windows.Rect(anker,
            new System.Windows.Size(ft.Width + 2 * innen, ft.Height + 2 * innen));
        dc.DrawRectangle(grund, null, rect);
        dc.DrawText(ft, new System.Windows.Point(anker.X + innen, anker.Y + innen));
    }

    /// <summary>Bild als JPEG mit der angegebenen Qualität codieren (1–100).</summary>
    public static byte[] AlsJpeg(WinMedia.Imaging.BitmapSource bild, int qualitaet) => Sta.Run(() =>
    {
        // JPEG stores no alpha, so other formats, such as Pbgra32 from the renderer, are converted
        // to Bgr24 first.
        WinMedia.Imaging.BitmapSource bg = bild.Format == WinMedia.PixelFormats.Bgr24
            ? bild : new WinMedia.Imaging.FormatConvertedBitmap(
                bild, WinMedia.PixelFormats.Bgr24, null, 0);
        // Out-of-range quality values are clamped to 1 or 100 rather than rejected.
        var enc = new WinMedia.Imaging.JpegBitmapEncoder
        {
            QualityLevel = Math.Clamp(qualitaet, 1, 100),
        };
        enc.Frames.Add(WinMedia.Imaging.BitmapFrame.Create(bg));
        using var ms = new MemoryStream();
        enc.Save(ms);
        return ms.ToArray();
    });

    /// <summary>Bild als PNG codieren.</summary>
    public static byte[] AlsPng(WinMedia.Imaging.BitmapSource bild) => Sta.Run(() =>
    {
        // PNG is written in the source's own pixel format, alpha included.
        var enc = new WinMedia.Imaging.PngBitmapEncoder();
        enc.Frames.Add(WinMedia.Imaging.BitmapFrame.Create(bild));
        using var ms = new MemoryStream();
        enc.Save(ms);
        return ms.ToArray();
    });

    /// <summary>Bytepuffer als eingefrorene BitmapSource laden.</summary>
    public static WinMedia.Imaging.BitmapSource Lade(byte[] daten) => Sta.Run(() =>
    {
        var bi = new WinMedia.Imaging.BitmapImage();
        bi.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the result no longer needs the stream.
        // Freeze then allows the image to be used from other threads.
        bi.CacheOption = WinMedia.Imaging.BitmapCacheOption.OnLoad;
        bi.StreamSource = new MemoryStream(daten, writable: false);
        bi.EndInit();
        bi.Freeze();
        return bi;
    });

    /// <summary>Farbe der Schwärzungen.</summary>
    public static readonly WinMedia.Color Schwaerzungsfarbe = WinMedia.Color.FromRgb(31, 41, 55);

    /// <summary>
    /// A shared semibold Segoe UI typeface for badges and labels.
    /// </summary>
    private static readonly WinMedia.Typeface Schrift = new(
        new WinMedia.FontFamily("Segoe UI"),
        System.Windows.FontStyles.Normal,
        System.Windows.FontWeights.SemiBold,
        System.Windows.FontStretches.Normal);
}
