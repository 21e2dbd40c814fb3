using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;

namespace BribeRio.FotoReport.App;

/// <summary>
/// Das Hauptfenster: Navigation links, die gezeigte Seite (<see cref="HauptVM.Aktuell"/>) rechts,
/// Meldungsleiste oben und Statuszeile unten.
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();

    /// <summary>
    /// Eine offene Vorlagenbearbeitung darf das Schließen ablehnen; sonst wird der offene Bericht
    /// vorher gespeichert.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (DataContext is HauptVM vm)
        {
            // A text box hands on its text only when it loses focus, which closing does not do.
            (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            if (!vm.DarfWechseln())
            {
                e.Cancel = true;
                return;
            }
            vm.Editor?.JetztSpeichern();
        }
        base.OnClosing(e);
    }
}
