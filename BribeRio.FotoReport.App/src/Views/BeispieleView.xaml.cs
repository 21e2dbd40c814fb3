using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// Die mitgelieferten Beispiele: Doppelklick auf eine Zeile oder Enter öffnet das Beispiel als eigene Kopie.
/// </summary>
public partial class BeispieleView : UserControl
{
    public BeispieleView() => InitializeComponent();

    private BeispieleVM? Vm => DataContext as BeispieleVM;

    private void Liste_Doppelklick(object sender, MouseButtonEventArgs e)
    {
        // Only a double-click on a row counts, not one on the header or the empty rest of the list.
        if (sender is ListView liste && e.OriginalSource is DependencyObject stelle
            && ItemsControl.ContainerFromElement(liste, stelle) is ListViewItem { Content: BeispielEintrag eintrag })
        {
            Vm?.OeffnenCommand.Execute(eintrag);
        }
    }

    private void Liste_Taste(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || Vm is not { Gewaehlt: { } eintrag } vm)
        {
            return;
        }
        e.Handled = true;
        vm.OeffnenCommand.Execute(eintrag);
    }
}
