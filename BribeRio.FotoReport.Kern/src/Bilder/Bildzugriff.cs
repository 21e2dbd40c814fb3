using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows.Media.Imaging;

using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Bilder;

/// <summary>
/// Lädt Beweisbilder für die Anzeige. Vorschauen werden beim ersten Abruf im Projekt abgelegt
/// und danach von dort gelesen.
/// </summary>
public sealed class Bildzugriff
{
    public const int Klein = 400;
    public const int Gross = 1600;

    /// <summary>
    /// Limit on the summed size of all cached view JPEGs, 96 × 1024 × 1024 bytes. Going past it
    /// empties the whole cache rather than evicting single entries.
    /// </summary>
    private const long JpegGrenze = 96L * 1024 * 1024;     // das sind 96 MB

    public Bildzugriff(ProjektAblage ablage)
    {
        Ablage = ablage;
    }

    // Fertige JPEG-Fassungen je Bearbeitungsstand; über der Grenze wird der Speicher geleert.
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, (byte[] Daten, int B, int H)> _jpegs =
        new(StringComparer.Ordinal);
    private long _jpegBytes;

    public ProjektAblage Ablage { get; }

    /// <summary>Legt die Vorschau beim ersten Abruf ab und liefert sie danach als fertiges Bild.</summary>
    public BitmapSource Vorschau(Original o, bool gross)
        => BildRechner.Lade(VorschauDaten(o, gross));

    /// <summary>Die Vorschau als JPEG-Bytes, aus der Ablage oder neu erzeugt.</summary>
    public byte[] VorschauDaten(Original o, bool gross)
    {
        string pfad = Ablage.Vorschaupfad(o, gross);
        // A preview file that exists but cannot be read is rebuilt from the original, just as if
        // it were missing.
        if (File.Exists(pfad))
        {
            try { return File.ReadAllBytes(pfad); }
            catch (IOException) { /* dann neu dekodieren */ }
        }
        byte[] original = Ablage.LiesOriginal(o);
        byte[] jpeg = ErzeugeVorschau(original, o.ExifOrientierung, gross ? Gross : Klein);
        // A failed write leaves the preview uncached, but the caller still gets the freshly
        // encoded bytes.
        try {
            Directory.CreateDirectory(Ablage.VorschauOrdner);
            File.WriteAllBytes(pfad, jpeg);
        }
        catch (IOException) { /* geht auf einen Datenträger ohne Schreibrecht: einfach jedes Mal neu dekodieren */ }
        catch (UnauthorizedAccessException) { }
        return jpeg;
    }

    /// <summary>Dekodieren, ausrichten, auf die lange Seite skalieren und als JPEG kodieren,
    /// auf dem STA-Faden der Bildwerkstatt.</summary>
    public static byte[] ErzeugeVorschau(byte[] original, int orientierung, int langeSeite)
        => Sta.Run(() => BildRechner.AlsJpeg(BildLeser.Aufrecht(original, orientierung, langeSeite), 85));

    /// <summary>Zeichnet das Bild in der gewünschten Größe, auf Wunsch mit Anmerkungen.</summary>
    public BitmapSource Ansicht(Projekt p, Bild b, int maxLangeSeite, bool mitAnmerkungen = true)
    {
        Original o = p.Original(b.OriginalId) ?? throw new InvalidOperationException($"Zu {b.Kennung} fehlt das Original.");
        return BildRechner.Zeichne(Quelle(o, b, maxLangeSeite), o, b, maxLangeSeite, mitAnmerkungen);
    }

    /// <summary>Die gezeichnete Fassung als JPEG samt Pixelmaßen, zwischengespeichert je Bearbeitungsstand.</summary>
    public (byte[] Daten, int B, int H) AnsichtJpeg(Projekt p, Bild b, int maxLangeSeite, int qualitaet)
    {
        Original o = p.Original(b.OriginalId) ?? throw new InvalidOperationException($"Zu {b.Kennung} fehlt das Original.");
        // The edit-state hash is part of the key, so any edit yields a new key. Older entries stay
        // until the size limit clears the cache.
        string schl = $"{b.Id:N}|{maxLangeSeite}|{qualitaet}|{Bearbeitungsstand(o, b)}";
        if (_jpegs.TryGetValue(schl, out var schon)) return schon;
        BitmapSource fertig = Ansicht(p, b, maxLangeSeite);
        var frisch = (BildRechner.AlsJpeg(fertig, qualitaet), fertig.PixelWidth, fertig.PixelHeight);
        // Running total of cached bytes. When it exceeds the limit, every entry is dropped and the
        // total restarts at the new entry alone.
        long jetzt = Interlocked.Add(ref _jpegBytes, frisch.Item1.Length);
        if (jetzt > JpegGrenze)
        {
            _jpegs.Clear();
            Interlocked.Exchange(ref _jpegBytes, frisch.Item1.Length);
        }
        _jpegs[schl] = frisch;
        return frisch;
    }

    /// <summary>Ändert sich, was diese Fassung zeigt.</summary>
    private static string Bearbeitungsstand(Original o, Bild b)
    {
        string aus = JsonSerializer.Serialize(new { o.Sha256, o.ExifOrientierung, o.Schwaerzungen, b.Ausschnitt, b.Drehung, b.Anmerkungen, b.QuelleBildId });
        // Only the first 20 hex characters (80 bits) of the hash go into the key.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(aus)))[..20];
    }

    public BitmapSource Quelle(Original o, Bild b, int maxLangeSeite)
    {
        // Das Quellbild muss so viele Pixel liefern, wie das Ergebnis braucht (am Originalseitenverhältnis des Ausschnitts gerechnet).
        Rechteck auss = b.Ausschnitt.Begrenzt();
        // An empty crop counts as the whole image.
        if (auss.IstLeer) auss = Rechteck.Ganz;
        // Example: a 4000×3000 original with crop width and height 0.5 gives max(2000, 1500) /
        // 4000 = 0.5. For maxLangeSeite 1000 the source then needs 2000 pixels on its long side.
        double anteil = Math.Max(auss.B * o.Breite, auss.H * o.Hoehe) / Math.Max(o.Breite, o.Hoehe);
        // The floor of 0.001 keeps a degenerate crop from dividing by zero.
        int benoetigt = (int)Math.Ceiling(maxLangeSeite / Math.Max(anteil, 0.001));

        int langeSeiteOriginal = Math.Max(o.Breite, o.Hoehe);
        // A preview is used only if it covers the need and the original is larger than it.
        // Otherwise the original is decoded at no more than its own long side.
        if (benoetigt <= Klein && langeSeiteOriginal > Klein) return Vorschau(o, false);
        if (benoetigt <= Gross && langeSeiteOriginal > Gross) return Vorschau(o, true);

        byte[] daten = Ablage.LiesOriginal(o);
        // Dekodieren auf dem STA-Faden der Bildwerkstatt.
        return Sta.Run(() => BildLeser.Aufrecht(daten, o.ExifOrientierung, Math.Min(benoetigt, langeSeiteOriginal)));
    }
}
