using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// Vorschau und Ausgabe: links die Seiten, rechts Auswahl, Ausgabe und Gestaltung. Ein Klick auf eine
/// Seite wählt das Feld unter dem Mauszeiger; ein Klick neben die Seiten hebt die Auswahl auf.
/// </summary>
public partial class AusgabeView : UserControl
{
    public AusgabeView() => InitializeComponent();

    private AusgabeVM? Vm => DataContext as AusgabeVM;

    private void Seite_Klick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: Seitenbild seite } blatt || Vm is not { } vm)
        {
            return;
        }
        // Handled keeps the click from reaching Leer_Klick, which would clear the selection again.
        e.Handled = true;
        // The page is shown Anzeigebreite pixels wide for PtBreite points, the inverse of the scale
        // Seitenbild.Markiere uses; both axes share it because the aspect ratio is kept.
        Point stelle = e.GetPosition(blatt);
        double s = seite.PtBreite / seite.Anzeigebreite;
        vm.Waehle(seite.Nummer, stelle.X * s, stelle.Y * s);
    }

    private void Leer_Klick(object sender, MouseButtonEventArgs e) => Vm?.AuswahlAufhebenCommand.Execute(null);
}
