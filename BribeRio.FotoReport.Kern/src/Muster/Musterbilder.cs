/*
 * Draws made-up sewer-inspection photos at a fixed 1600×1200 size with WPF drawing calls and can
 * encode any of them as a JPEG with EXIF tags. Each public scene method passes a drawing delegate
 * through Sta.Run to Rendern. Rendern runs the delegate, stamps the watermark, rasterizes the
 * result, adds per-pixel noise and returns a frozen bitmap. The integer seed drives both the
 * random scene details and the noise, so equal arguments give pixel-identical images. AlsJpeg is a
 * separate step that takes a finished upright bitmap and adds orientation, camera, time and
 * optional GPS metadata.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Eine Bibliothek fiktiver Kanal-Fotos für Demo/Smoke. Jedes Bild ist 1600×1200 groß und trägt
/// das <c>Musterbild (fiktiv)</c>-Wasserzeichen.
/// </summary>
public static partial class Musterbilder
{
  /// <summary>Feste Render-Größe.</summary>
  public const int Breite = 1600;
  public const int Hoehe = 1200;

  /// <summary>
  /// Creates a solid brush from RGB plus an optional alpha, which defaults to opaque. The brush is
  /// frozen so it is immutable and can be used from threads other than the one that created it.
  /// </summary>
  private static SolidColorBrush Pinsel(byte r, byte g, byte b, byte a = 255)
  {
    var pinsel = new SolidColorBrush(Color.FromArgb(a, r, g, b));
    pinsel.Freeze();
    return pinsel;
  }

  /// <summary>
  /// Font size and coordinates are in device-independent units at 1.0 pixels per dip. When schrift
  /// is null, the Sans typeface is used.
  /// </summary>
  private static void Text(DrawingContext dc, string text, double x, double y, double groesse, Brush farbe,
    Typeface? schrift = null, bool mitte = false)
  {
    var ft = new FormattedText(text, CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight,
      schrift ?? Sans, groesse, farbe, 1.0);
    // With mitte set, x is the horizontal centre rather than the left edge. For example, "KANAL"
    // at x 800 with a width of 200 starts at 700. The y value is always the top of the text.
    dc.DrawText(ft, new Point(mitte ? x - ft.Width / 2.0 : x, y));
  }

  /// <summary>Kennzeichnung „Musterbild (fiktiv)“ in der rechten unteren Ecke.</summary>
  private static void Kennzeichnung(DrawingContext dc)
  {
    var ft = new FormattedText("Musterbild (fiktiv)", CultureInfo.GetCultureInfo("de-DE"),
      FlowDirection.LeftToRight, Sans, 26, Brushes.White, 1.0);
    // The dark box sits 14 px from the right edge and 18 px from the bottom edge. Its width is
    // Breite − w − 34 + (w + 20) = 1586, and its height is Hoehe − h − 26 + (h + 8) = 1182.
    var flaeche = new Rect(Breite - ft.Width - 34, Hoehe - ft.Height - 26, ft.Width + 20, ft.Height + 8);
    dc.DrawRectangle(Pinsel(0, 0, 0, 120), null, flaeche);
    // The text is inset 10 px horizontally and 4 px vertically, which centres it in the padded
    // box.
    dc.DrawText(ft, new Point(flaeche.X + 10, flaeche.Y + 4));
  }

  /// <summary>
  /// Zeichnet das Muster samt Kennzeichnung auf 1600×1200 und legt je Pixel ein gleichmäßiges
  /// Rauschen von ±<paramref name="rauschen"/> auf alle drei Farbkanäle.
  /// </summary>
  private static BitmapSource Rendern(Action<DrawingContext> zeichnen, int rauschen = 7, int saat = 0)
  {
    var visual = new DrawingVisual();
    using (var dc = visual.RenderOpen())
    {
      zeichnen(dc);
      // The watermark is drawn after the scene, so it always lies on top of every scene element.
      Kennzeichnung(dc);
    }

    // The bitmap is rasterized at 96 DPI, so one drawing unit equals one pixel. Pbgra32 stores
    // bytes in B, G, R, A order.
    var rtb = new RenderTargetBitmap(Breite, Hoehe, 96, 96, PixelFormats.Pbgra32);
    rtb.Render(visual);
    var wb = new WriteableBitmap(rtb);
    // The buffer uses 4 bytes per pixel: 6400 bytes per row and 7,680,000 bytes in total.
    var stride = Breite * 4;
    var pixel = new byte[stride * Hoehe];
    wb.CopyPixels(pixel, stride, 0);

    // Seeding from saat makes the noise reproducible, so the same seed yields the same grain.
    var zufall = new Random(saat);
    for (var i = 0; i < pixel.Length; i += 4)
    {
      // The upper bound is exclusive, so with rauschen 7 delta lies in −7…7. One delta is applied
      // to B, G and R alike, which shifts brightness without tinting. The alpha byte at i+3 is
      // left untouched.
      var delta = zufall.Next(-rauschen, rauschen + 1);
      // Clamping stops byte wrap-around. For example, 252 + 7 becomes 255 rather than 3.
      pixel[i] = (byte)Math.Clamp(pixel[i] + delta, 0, 255);
      pixel[i + 1] = (byte)Math.Clamp(pixel[i + 1] + delta, 0, 255);
      pixel[i + 2] = (byte)Math.Clamp(pixel[i + 2] + delta, 0, 255);
    }

    wb.WritePixels(new Int32Rect(0, 0, Breite, Hoehe), pixel, stride, 0);
    // Freezing makes the returned bitmap read-only, so it can be used outside the thread that
    // rendered it.
    wb.Freeze();
    return wb;
  }

  /// <summary>
  /// Kodiert ein aufrechtes Bild als JPEG mit EXIF-Tags (Ausrichtung, Kamera, Aufnahmezeit,
  /// Zeitversatz und auf Wunsch GPS-Version und Breitenhalbkugel).
  /// </summary>
  public static byte[] AlsJpeg(BitmapSource aufrecht, MusterExif? exif = null, int qualitaet = 88)
  {
    // When exif is omitted, a MusterExif built from two nulls supplies the tag values.
    exif ??= new MusterExif(null, null);
    return Sta.Run(() =>
    {
      // Die Pixel werden passend zur EXIF-Orientierung gedreht.
      BitmapSource bild = exif.Orientierung switch
      {
        6 => new TransformedBitmap(aufrecht, new RotateTransform(270)),
        8 => new TransformedBitmap(aufrecht, new RotateTransform(90)),
        3 => new TransformedBitmap(aufrecht, new RotateTransform(180)),
        _ => aufrecht
      };

      // The queries write TIFF tags into the JPEG APP1 block: 274 Orientation, 271 Make and 272
      // Model.
      var meta = new BitmapMetadata("jpg");
      meta.SetQuery("/app1/ifd/{ushort=274}", (ushort)exif.Orientierung);
      meta.SetQuery("/app1/ifd/{ushort=271}", "Musterkamera");
      meta.SetQuery("/app1/ifd/{ushort=272}", exif.Kamera);
      // The capture time (tag 36867) uses the EXIF "yyyy:MM:dd HH:mm:ss" form. The invariant
      // culture keeps the colons and digits independent of the current culture.
      if (exif.Aufnahme is { } zeit)
        meta.SetQuery("/app1/ifd/exif/{ushort=36867}", zeit.ToString("yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture));
      // Tag 36881 holds the time-zone offset of the capture time and is written only when a value
      // is present.
      if (exif.Versatz is { } v)
        meta.SetQuery("/app1/ifd/exif/{ushort=36881}", v);
      if (exif.MitOrtsdaten)
      {
        meta.SetQuery("/app1/ifd/gps/{ushort=0}", new byte[] { 2, 3, 0, 0 });           // Versionsstring 2.3.0.0
        meta.SetQuery("/app1/ifd/gps/{ushort=1}", "N");                                // Breitenhalbkugel
      }

      // JpegBitmapEncoder accepts quality levels from 1 to 100; the default here is 88.
      var jpg = new JpegBitmapEncoder { QualityLevel = qualitaet };
      // JPEG has no alpha channel, so the pixels are converted to Bgr24 before the frame is
      // created with the prepared metadata.
      jpg.Frames.Add(BitmapFrame.Create(new FormatConvertedBitmap(bild, PixelFormats.Bgr24, null, 0), null, meta, null));
      using var ms = new MemoryStream();
      jpg.Save(ms);
      return ms.ToArray();
    });
  }

  /// <summary>
  /// Rohrinnenansicht vor bzw. nach der Reinigung mit Haltung, Aufnahmezeit und Station.
  /// </summary>
  public static BitmapSource Rohr(bool vorher, string haltung, double station, string zeit, int saat)
  {
    return Sta.Run(() =>
    {
      return Rendern(dc =>
      {
        // This is the vanishing point of the pipe. The vignette, the rings, the dark hole and the
        // sole curve all converge on it.
        var offung = new Point(800, 560);

        dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, Breite, Hoehe));

        // Radialer Verlauf: dunkel in der Mitte, nach außen heller, am Rand wieder dunkler.
        var vignette = new RadialGradientBrush
        {
          Center = new Point(0.5, 0.47), GradientOrigin = new Point(0.5, 0.47),
          RadiusX = 0.62, RadiusY = 0.7
        };
        // Gradient offsets run from the centre (0.0) to the rim (1.0). Brightness peaks around
        // 0.86 and falls again at the edge.
        vignette.GradientStops.Add(new GradientStop(Color.FromRgb(20, 19, 17), 0.0));
        vignette.GradientStops.Add(new GradientStop(Color.FromRgb(46, 43, 38), 0.22));
        vignette.GradientStops.Add(new GradientStop(Color.FromRgb(109, 102, 90), 0.62));
        vignette.GradientStops.Add(new GradientStop(Color.FromRgb(154, 145, 130), 0.86));
        vignette.GradientStops.Add(new GradientStop(Color.FromRgb(74, 69, 61), 1.0));
        vignette.Freeze();
        dc.DrawEllipse(vignette, null, offung, 860, 760);

        // Neun Rohrringe, nach innen kleiner und blasser.
        for (var g = 0; g < 9; g++)
        {
          // Each ring is 0.72 times the size of the previous one. Ring 0 has a radius of 840 and
          // ring 8 about 61. Alpha drops by 15 per ring, from 200 to 80.
          var f = 840.0 * Math.Pow(0.72, g);
          // The width 22·0.72^g falls below 2 at ring 8 (about 1.59), so Math.Max keeps it at 2
          // px. Ring centres move down by 7.2 px per step.
          var stift = new Pen(Pinsel(34, 31, 27, (byte)(200 - g * 15)), Math.Max(2, 22 * Math.Pow(0.72, g)));
          stift.Freeze();
          dc.DrawEllipse(null, stift, new Point(offung.X, offung.Y + 18 * g * 0.4), f, f * 0.9);
        }

        // This dark core covers the innermost rings and reads as the far end of the pipe.
        dc.DrawEllipse(Pinsel(10, 10, 9), null, offung, 70, 62);

        // Sohle: braune Fläche vorher, graugrüne Fläche nachher.
        var welle = new StreamGeometry();
        using (var c = welle.Open())
        {
          // A larger hoehe raises the sole on the left and right. For vorher, the first control
          // point is at y = 1200 − 300·1.15 = 855; for nachher it is 1050.5. The apex sits at y
          // 630 for vorher and 740 for nachher, so the deposit looks higher before cleaning.
          var hoehe = vorher ? 300 : 130;
          c.BeginFigure(new Point(80, 1200), true, true);
          c.BezierTo(new Point(300, 1200 - hoehe * 1.15), new Point(560, 620 + (vorher ? 40 : 160)),
                     new Point(800, 600 + (vorher ? 30 : 140)), true, true);
          c.BezierTo(new Point(1040, 620 + (vorher ? 40 : 160)), new Point(1300, 1200 - hoehe),
                     new Point(1520, 1200), true, true);
        }
        welle.Freeze();
        // With an angle of 90 the gradient runs from top to bottom, darker at the top.
        var farbe = vorher
          ? new LinearGradientBrush(Color.FromRgb(58, 45, 28), Color.FromRgb(122, 97, 62), 90)
          : new LinearGradientBrush(Color.FromRgb(46, 52, 51), Color.FromRgb(111, 124, 122), 90);
        farbe.Freeze();
        dc.DrawGeometry(farbe, null, welle);

        // Ablagerungsflecken nur vorher. 70 braune Kleckse, nah am Grund.
        var zufall = new Random(saat);
        // The random generator is seeded even for nachher, but only vorher draws from it. Blobs
        // fall within x 330–1270 and y 820–1150, with radii 8–34 stretched 1.3 times horizontally.
        if (vorher)
          for (var i = 0; i < 70; i++)
          {
            var x = 330 + zufall.NextDouble() * 940;
            var y = 820 + zufall.NextDouble() * 330;
            var r = 8 + zufall.NextDouble() * 26;
            dc.DrawEllipse(Pinsel((byte)(74 + zufall.Next(40)), (byte)(58 + zufall.Next(30)), (byte)(37 + zufall.Next(20))),
                           null, new Point(x, y), r * 1.3, r);
          }
        else
        {
          // Two semi-transparent light strokes suggest wet reflections on the cleaned sole.
          var glanz = new Pen(Pinsel(216, 224, 222, 110), 10); glanz.Freeze();
          dc.DrawLine(glanz, new Point(600, 1010), new Point(780, 840));
          dc.DrawLine(glanz, new Point(1000, 1040), new Point(860, 860));
        }

        var schrift = Pinsel(255, 255, 255, 235);
        Text(dc, haltung, 40, 30, 40, schrift, Mono);
        // The time text starts 460 px from the right edge, so long strings can run off the image.
        Text(dc, zeit, Breite - 460, 30, 40, schrift, Mono);
        // German formatting gives a decimal comma; for example, 12.5 becomes "12,50 m".
        Text(dc, station.ToString("0.00", CultureInfo.GetCultureInfo("de-DE")) + " m",
          40, Hoehe - 80, 46, schrift, Mono);
        Text(dc, vorher ? "VOR REINIGUNG" : "NACH REINIGUNG", 40, 86, 30, schrift, Mono);
      }, 10, saat);
    });
  }

  /// <summary>
  /// Nahaufnahme einer Muffe, vor der Reinigung mit Ablagerungen an der Sohle.
  /// </summary>
  public static BitmapSource RohrDetail(bool vorher, int saat)
  {
    return Sta.Run(() =>
    {
      return Rendern(dc =>
      {
        // The background is a vertical gradient, darker at the top, standing in for the pipe wall.
        var hg = new LinearGradientBrush(Color.FromRgb(94, 87, 76), Color.FromRgb(143, 134, 119), 90);
        hg.Freeze();
        dc.DrawRectangle(hg, null, new Rect(0, 0, 1600, 1200));

        // Muffe als dunkles Querband.
        var mitte = new Pen(Pinsel(42, 38, 32), 46); mitte.Freeze();
        // The band is slightly slanted, moving 60 px to the right over the full height.
        dc.DrawLine(mitte, new Point(760, 0), new Point(820, 1200));

        var zufall = new Random(saat);
        // Deposits are drawn only on the lower part of the image (y 600–1160). There are 160 of
        // them, with radii 10–50 stretched 1.4 times.
        if (vorher)
          for (var i = 0; i < 160; i++)
          {
            var x = 200 + zufall.NextDouble() * 1200;
            var y = 600 + zufall.NextDouble() * 560;
            var r = 10 + zufall.NextDouble() * 40;
            dc.DrawEllipse(Pinsel((byte)(80 + zufall.Next(50)), (byte)(60 + zufall.Next(35)), (byte)(34 + zufall.Next(25))),
                           null, new Point(x, y), r * 1.4, r);
          }
        else
        {
          // The translucent grey-green fade, stronger at the top, covers the lower 440 px and
          // stands in for the cleaned sole.
          var tg = new LinearGradientBrush(Color.FromArgb(140, 156, 174, 170), Color.FromArgb(40, 156, 174, 170), 90);
          tg.Freeze();
          dc.DrawRectangle(tg, null, new Rect(0, 760, 1600, 440));
        }

        Text(dc, vorher ? "Muffe, Ablagerung an der Sohle" : "Muffe, Sohle frei", 40, 30, 36,
          Pinsel(255, 255, 255, 230), Mono);
      }, 9, saat);
    });
  }

  /// <summary>
  /// Schachtdeckel mit Aufschrift „KANAL“ und Kennung.
  /// </summary>
  public static BitmapSource Schacht(string kennung, int saat)
  {
    return Sta.Run(() =>
    {
      return Rendern(dc =>
      {
        // The grey asphalt fill goes under the 900 seeded speckles that give it texture.
        dc.DrawRectangle(Pinsel(85, 88, 92), null, new Rect(0, 0, 1600, 1200));

        var zufall = new Random(saat);
        for (var i = 0; i < 900; i++)
          dc.DrawEllipse(Pinsel((byte)(64 + zufall.Next(60)), (byte)(66 + zufall.Next(60)), (byte)(70 + zufall.Next(60))),
                         null, new Point(zufall.NextDouble() * 1600, zufall.NextDouble() * 1200),
                         3 + zufall.NextDouble() * 6, 3 + zufall.NextDouble() * 5);

        // Schachtdeckel mit Rand und Riffelung.
        dc.DrawEllipse(Pinsel(59, 61, 64), new Pen(Pinsel(38, 40, 42), 18), new Point(800, 600), 420, 420);
        var riff = new Pen(Pinsel(46, 48, 51), 14); riff.Freeze();
        // Thirteen ribs at a spacing of 55 px span x 470–1130 and y 260–940 across the lid, which
        // is centred at (800, 600) with a radius of 420.
        for (var x = -6; x <= 6; x++)
          dc.DrawLine(riff, new Point(800 + x * 55, 260), new Point(800 + x * 55, 940));

        // "KANAL" is horizontally centred on the lid, with the top of its text at y 560.
        Text(dc, "KANAL", 800, 560, 64, Pinsel(107, 111, 116), SansFett, mitte: true);
        Text(dc, kennung, 40, 30, 40, Pinsel(255, 255, 255, 235), Mono);
      }, 8, saat);
    });
  }

  /// <summary>
  /// Servicefahrzeug mit Kennzeichen; liefert zusätzlich die Kennzeichenfläche relativ zur Bildgröße.
  /// </summary>
  public static (BitmapSource Bild, Rechteck Feld) Fahrzeug(string kennzeichen, int saat)
  {
    return Sta.Run(() =>
    {
      // Das Kennzeichenschild richtet sich nach der Textbreite und steht vor dem Zeichnen fest.
      var schrift = new FormattedText(kennzeichen, CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight,
        SansFett, 40, Brushes.Black, 1.0);
      // The plate width is the rounded-up text width plus a 34 px blue stripe, a 12 px gap and 14
      // px of right padding. For a text width of 200.3 this gives 261 px. The rectangle is fixed
      // before rendering because the same values are needed for the returned region.
      var schild = new Rect(1110, 820, Math.Ceiling(schrift.Width) + 34 + 12 + 14, 62);

      // The plate is painted last, so no other shape covers it.
      var bild = Rendern(dc =>
      {
        var hg = new LinearGradientBrush(Color.FromRgb(191, 211, 230), Color.FromRgb(233, 238, 242), 90);
        hg.Freeze();
        dc.DrawRectangle(hg, null, new Rect(0, 0, 1600, 760));
        dc.DrawRectangle(Pinsel(107, 110, 114), null, new Rect(0, 760, 1600, 440));
        dc.DrawRectangle(Pinsel(241, 241, 238), null, new Rect(0, 1040, 1600, 14));

        var korb = new StreamGeometry();
        using (var c = korb.Open())
        {
          c.BeginFigure(new Point(180, 900), true, true);
          c.LineTo(new Point(180, 420), true, true);
          c.LineTo(new Point(1080, 420), true, true);
          c.LineTo(new Point(1300, 560), true, true);
          c.LineTo(new Point(1440, 600), true, true);
          c.LineTo(new Point(1460, 900), true, true);
        }
        korb.Freeze();
        dc.DrawGeometry(Pinsel(238, 239, 240), new Pen(Pinsel(154, 157, 161), 4), korb);
        dc.DrawRectangle(Pinsel(245, 158, 11), null, new Rect(180, 700, 1280, 34));
        dc.DrawRectangle(Pinsel(51, 65, 85), null, new Rect(1100, 470, 170, 150));

        Text(dc, "Kanalservice Muster (fiktiv)", 230, 520, 54, Pinsel(16, 35, 63), SansFett);

        // Räder mit heller Nabe.
        foreach (var rad in new[] { 420.0, 1220.0 })
        {
          dc.DrawEllipse(Pinsel(31, 41, 55), null, new Point(rad, 905), 95, 95);
          dc.DrawEllipse(Pinsel(156, 163, 175), null, new Point(rad, 905), 42, 42);
        }

        dc.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 3), schild);
        dc.DrawRectangle(Pinsel(29, 78, 216), null, new Rect(schild.X, schild.Y, 34, schild.Height));
        // Kennzeichentext vertikal zentriert rechts neben dem blauen Streifen.
        dc.DrawText(schrift, new Point(schild.X + 34 + 12, schild.Y + (schild.Height - schrift.Height) / 2));
      }, 7, saat);

      // Kennzeichenfläche mit 2 px Rand, relativ zur Bildgröße.
      var feld = new Rechteck((schild.X - 2) / 1600.0, (schild.Y - 2) / 1200.0, (schild.Width + 4) / 1600.0, (schild.Height + 4) / 1200.0);
      // The returned region is the plate grown by 2 px on every side, divided by the image size.
      // For a 261 × 62 plate at (1110, 820) this gives (0.6925, 0.6817, 0.1656, 0.055).
      return (bild, feld);
    });
  }

  /// <summary>
  /// Straßenszene mit Häuserzeile, Fahrbahn, Baustelle und Warndreiecken.
  /// </summary>
  public static BitmapSource Strasse(int saat)
  {
    return Sta.Run(() =>
    {
      return Rendern(dc =>
      {
        var hg = new LinearGradientBrush(Color.FromRgb(169, 196, 222), Color.FromRgb(228, 235, 241), 90);
        hg.Freeze();
        dc.DrawRectangle(hg, null, new Rect(0, 0, 1600, 560));

        // Häuserzeile mit je drei Fenstern.
        var zufall = new Random(saat);
        // Nine houses start 190 px apart, beginning at x −40, so the first and last (1480–1660)
        // run past the edges. Heights range from 160 to 379 px, and the bottoms sit on the kerb
        // line at y 560.
        for (var i = 0; i < 9; i++)
        {
          var x = i * 190 - 40;
          var hoehe = 160 + zufall.Next(220);
          dc.DrawRectangle(Pinsel((byte)(184 + zufall.Next(30)), (byte)(176 + zufall.Next(30)), (byte)(164 + zufall.Next(30))),
                           null, new Rect(x, 560 - hoehe, 180, hoehe));
          for (var f = 0; f < 3; f++)
            dc.DrawRectangle(Pinsel(107, 122, 140), null, new Rect(x + 24 + f * 50, 560 - hoehe + 30, 30, 40));
        }

        // Fahrbahn mit Bordstein.
        var fahrbahn = new StreamGeometry();
        using (var c = fahrbahn.Open())
        {
          c.BeginFigure(new Point(0, 1200), true, true);
          c.LineTo(new Point(0, 600), true, true);
          c.LineTo(new Point(1600, 600), true, true);
          c.LineTo(new Point(1600, 1200), true, true);
        }
        fahrbahn.Freeze();
        dc.DrawGeometry(Pinsel(95, 99, 104), null, fahrbahn);
        // The kerb strip lies between the sky and the road, from y 560 to 600.
        dc.DrawRectangle(Pinsel(168, 169, 166), null, new Rect(0, 560, 1600, 40));

        // Gestrichelte Leitlinie.
        var strich = new Pen(Pinsel(244, 244, 240), 16); strich.DashStyle = new DashStyle(new[] { 4.0, 3.0 }, 0); strich.Freeze();
        // Dash lengths are in multiples of the pen thickness, so {4, 3} at 16 px gives 64 px
        // dashes with 48 px gaps.
        dc.DrawLine(strich, new Point(0, 930), new Point(1600, 930));

        // Baustelle mit orangem Warnband.
        dc.DrawRectangle(Pinsel(238, 239, 240), new Pen(Pinsel(154, 157, 161), 3), new Rect(160, 560, 560, 230));
        // The orange band across the site matches the stripe colour used on the vehicle scene.
        dc.DrawRectangle(Pinsel(245, 158, 11), null, new Rect(160, 700, 560, 18));

        // Räder und Schachtöffnung.
        dc.DrawEllipse(Pinsel(31, 41, 55), null, new Point(270, 790), 46, 46);
        dc.DrawEllipse(Pinsel(31, 41, 55), null, new Point(630, 790), 46, 46);
        // This flattened ellipse is a manhole seen in perspective, drawn with a lighter rim.
        dc.DrawEllipse(Pinsel(38, 40, 42), new Pen(Pinsel(59, 61, 64), 10), new Point(1080, 820), 130, 58);

        // Drei orange Warndreiecke.
        foreach (var x in new[] { 880.0, 1290.0, 1060.0 })
        {
          var d = new StreamGeometry();
          using (var c = d.Open())
          {
            // The triangle at 1060 is placed 80 px lower than the others and is drawn last, so it
            // appears in front. Each triangle is 80 px wide and 140 px tall.
            c.BeginFigure(new Point(x - 40, x == 1060 ? 980 : 900), true, true);
            c.LineTo(new Point(x, x == 1060 ? 840 : 760), true, true);
            c.LineTo(new Point(x + 40, x == 1060 ? 980 : 900), true, true);
          }
          d.Freeze();
          dc.DrawGeometry(Pinsel(234, 88, 12), null, d);
        }

        Text(dc, "Musterstraße (fiktiv)", 40, 30, 40, Pinsel(16, 35, 63), SansFett);
      }, 8, saat);
    });
  }
}
