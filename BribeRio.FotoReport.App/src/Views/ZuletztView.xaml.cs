using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// „Zuletzt geöffnet“: Enter und der Doppelklick auf eine Zeile öffnen den gewählten Eintrag.
/// </summary>
public partial class ZuletztView : UserControl
{
    public ZuletztView() => InitializeComponent();

    private ZuletztVM? Vm => DataContext as ZuletztVM;

    private void Doppelklick(object sender, MouseButtonEventArgs e)
    {
        // Doppelklick auf eine Zeile öffnet — der Kopf der Liste trägt keine Zeile.
        if (e.OriginalSource is not DependencyObject stelle)
        {
            return;
        }
        // Opens the row that was clicked, taken from its container rather than from the selection.
        if (ItemsControl.ContainerFromElement(Liste, stelle) is ListViewItem { Content: ZuletztEintrag eintrag })
        {
            Vm?.OeffnenCommand.Execute(eintrag);
        }
    }

    private void Taste(object sender, KeyEventArgs e)
    {
        // Enter uses the selection of Liste, independent of which element sent the key.
        if (e.Key != Key.Enter || Liste.SelectedItem is not ZuletztEintrag eintrag)
        {
            return;
        }

        e.Handled = true;
        Vm?.OeffnenCommand.Execute(eintrag);
    }
}
