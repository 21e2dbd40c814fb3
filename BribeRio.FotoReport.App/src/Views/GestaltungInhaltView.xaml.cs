/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace BribeRio.FotoReport.App.Views;

public partial class GestaltungInhaltView : UserControl
{
    public GestaltungInhaltView() => InitializeComponent();
}
