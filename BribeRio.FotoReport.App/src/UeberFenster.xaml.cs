using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BribeRio.FotoReport.App;

/// <summary>Das Über-Fenster: Programmname und Fassung.</summary>
public partial class UeberFenster : Window
{
    public UeberFenster() => InitializeComponent();

    /// <summary>Zeigt das Fenster modal über dem Hauptfenster.</summary>
    public static void Zeigen()
    {
        var fenster = new UeberFenster();
        // Owner is only set to a shown window; WPF refuses an owner that was never shown.
        if (Application.Current?.MainWindow is { IsVisible: true } haupt)
            fenster.Owner = haupt;
        fenster.ShowDialog();
    }

    /// <summary>
    /// Zeichnet den Fensterinhalt ohne Bildschirm als PNG nach <paramref name="ziel"/>
    /// (<c>--ueberfenster</c>). Exitcodes: 0 erfolgreich, 1 Schreibfehler.
    /// </summary>
    public static int BildSchreiben(string ziel)
    {
        var fenster = new UeberFenster();
        // The content is taken out of the never-shown window and laid out on its own; its
        // DynamicResource brushes come from the application resources.
        var inhalt = (FrameworkElement)fenster.Content;
        fenster.Content = null;
        inhalt.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        inhalt.Arrange(new Rect(inhalt.DesiredSize));
        inhalt.UpdateLayout();
        var bild = new RenderTargetBitmap((int)Math.Ceiling(inhalt.ActualWidth), (int)Math.Ceiling(inhalt.ActualHeight),
            96, 96, PixelFormats.Pbgra32);
        bild.Render(inhalt);
        var png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(bild));
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
            using var datei = File.Create(ziel);
            png.Save(datei);
            return 0;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    private void Schliessen_Click(object sender, RoutedEventArgs e) => Close();
}
