using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Data.Pdf;
using Windows.Storage.Streams;
using System.IO;
using System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Zeichnet die Seiten einer fertigen PDF als Bilder. Sie setzt die PDF-Darstellung ein, die Windows mitbringt
/// (Windows.Data.Pdf), und liefert je Seite ein eingefrorenes Bild mit weißem Hintergrund.
/// </summary>
internal static class PdfSeiten
{
    /// <summary>Zeichnet alle Seiten der PDF; breite ist die Breite des Bildes in Pixel.</summary>
    public static async Task<List<BitmapSource>> Zeichnen(byte[] pdf, uint breite)
    {
        var seiten = new List<BitmapSource>();
        using var strom = new InMemoryRandomAccessStream();
        using (var daten = new DataWriter(strom.GetOutputStreamAt(0)))
        {
            daten.WriteBytes(pdf);
            await daten.StoreAsync();
            await daten.FlushAsync();
            // Detaching keeps strom open when the writer is disposed; the PDF is loaded from it
            // afterwards.
            daten.DetachStream();
        }

        PdfDocument dokument = await PdfDocument.LoadFromStreamAsync(strom);
        // A PDF without pages gives an empty list.
        for (uint i = 0; i < dokument.PageCount; i++)
        {
            using var seite = dokument.GetPage(i);
            using var bild = new InMemoryRandomAccessStream();
            var optionen = new PdfPageRenderOptions
            {
                DestinationWidth = breite,
                BackgroundColor = Windows.UI.Color.FromArgb(255, 255, 255, 255),
            };
            await seite.RenderToStreamAsync(bild, optionen);

            var bytes = new byte[bild.Size];
            using (var lesen = new DataReader(bild.GetInputStreamAt(0)))
            {
                // The cast to uint holds only for page images smaller than 4 GiB.
                await lesen.LoadAsync((uint)bild.Size);
                lesen.ReadBytes(bytes);
            }
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the bitmap no longer needs the
            // MemoryStream and can be frozen.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(bytes);
            bitmap.EndInit();
            bitmap.Freeze();
            seiten.Add(bitmap);
        }
        return seiten;
    }
}
