/*
 * WPF user control whose code-behind only loads the XAML markup when constructed.
 */
using System.Windows.Controls;

namespace BribeRio.FotoReport.App.Views;

/// <summary>Der Vorlagen-Editor.</summary>
public partial class VorlageEditorView : UserControl
{
    public VorlageEditorView() => InitializeComponent();
}
