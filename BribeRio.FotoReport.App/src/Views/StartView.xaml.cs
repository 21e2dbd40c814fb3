using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;
using BribeRio.FotoReport.Kern.Muster;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// Der Startbildschirm: Doppelklick auf eine Zeile oder Enter legt ein Projekt aus der Vorlage an
/// bzw. öffnet das Beispiel.
/// </summary>
public partial class StartView : UserControl
{
    public StartView() => InitializeComponent();

    private StartVM? Vm => DataContext as StartVM;

    /// <summary>
    /// Doppelklick zählt nur, wenn er auf eine Zeile fällt – nicht auf den Kopf oder den leeren Rest
    /// der Liste.
    /// </summary>
    private static bool AufZeile(ListView liste, MouseButtonEventArgs e)
    {
        // The header and empty list area lie in no item container, so they give no ListViewItem.
        return e.OriginalSource is DependencyObject stelle
            && ItemsControl.ContainerFromElement(liste, stelle) is ListViewItem;
    }

    private void Vorlage_Doppelklick(object sender, MouseButtonEventArgs e)
    {
        // Acts on the selected item; AufZeile only confirms the double-click landed on some row.
        if (sender is ListView { SelectedItem: VorlageEintrag eintrag } && AufZeile((ListView)sender, e))
        {
            Vm?.NeuCommand.Execute(eintrag);
        }
    }

    /// <summary>Enter legt das Projekt an wie der Doppelklick.</summary>
    private void Vorlage_Taste(object sender, KeyEventArgs e)
    {
        // Without a selected template Enter passes on unhandled.
        if (e.Key != Key.Enter || sender is not ListView { SelectedItem: VorlageEintrag eintrag })
        {
            return;
        }

        // Marked handled so the Enter key goes no further once it has created the project.
        e.Handled = true;
        Vm?.NeuCommand.Execute(eintrag);
    }

    private void Beispiel_Doppelklick(object sender, MouseButtonEventArgs e)
    {
        // Same rule as for templates: selection decides, AufZeile only filters out header and
        // empty space.
        if (sender is ListView { SelectedItem: Vorlagenbeispiel beispiel } && AufZeile((ListView)sender, e))
        {
            Vm?.BeispielOeffnenCommand.Execute(beispiel);
        }
    }

    /// <summary>Enter öffnet das Beispiel wie der Doppelklick.</summary>
    private void Beispiel_Taste(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter || sender is not ListView { SelectedItem: Vorlagenbeispiel beispiel })
        {
            return;
        }

        e.Handled = true;
        Vm?.BeispielOeffnenCommand.Execute(beispiel);
    }
}
