using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BribeRio.FotoReport.App.ViewModels;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// Der Editor: Bildkacheln lassen sich in die Rollen eines Punktes ziehen, Dateien werden beim Ablegen
/// auf eine Rolle eingelesen, und ein Bild, das in den Eingang gezogen wird, kommt aus dem Punkt heraus.
/// Doppelklick auf eine Kachel öffnet die Bearbeitung, Rechtsklick das Kachelmenü. Der
/// Hinweisstreifen folgt dem Tastaturfokus.
/// </summary>
public partial class EditorView : UserControl
{
    /// <summary>Schlüssel der Ziehdaten: nur Bilder aus der Ansicht sind zuordbar.</summary>
    private const string BildFormat = "BribeRio.FotoReport.Bild";

    /// <summary>Stelle und Bild des noch nicht losgelassenen Klicks – alles andere ist Ziehen.</summary>
    private Point? _druck;
    /// <summary>
    /// Stays set after a drag starts or a double-click clears _druck, so release can check it is
    /// still the same tile.
    /// </summary>
    private BildVM? _gedrueckt;

    public EditorView() => InitializeComponent();

    private EditorVM? Vm => DataContext as EditorVM;

    #region Ziehen und Ablegen

    /// <summary>
    /// Merkt sich Stelle und Bild des Drückens; ein Doppelklick öffnet die Bearbeitung und beendet
    /// den Klick, bevor ein Ziehen beginnen kann.
    /// </summary>
    private void Kachel_Druecken(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: BildVM bild })
        {
            return;
        }

        // Measured against the whole view, the same reference point Kachel_Ziehen uses for the
        // drag distance.
        _druck = e.GetPosition(this);
        _gedrueckt = bild;
        if (e.ClickCount == 2)
        {
            Vm?.BildBearbeitenCommand.Execute(bild);
            // Clearing the press means the next release is no click and a later move starts no
            // drag.
            _druck = null;
            e.Handled = true;
        }
    }

    /// <summary>
    /// Das Ziehen beginnt erst, wenn die Maus die Mindeststrecke des Systems überschritten hat –
    /// ein Zittern säße sonst ungefragt im falschen Punkt.
    /// </summary>
    private void Kachel_Ziehen(object sender, MouseEventArgs e)
    {
        // A null press means a drag already started, or a double-click or release ended the click,
        // so no second DoDragDrop begins.
        if (e.LeftButton != MouseButtonState.Pressed || _druck is not { } druck
            || sender is not FrameworkElement element || element.Tag is not BildVM bild)
        {
            return;
        }
        var stelle = e.GetPosition(this);
        // The drag starts once either axis reaches its system minimum. With a minimum of 4, moving
        // 5 px sideways and 0 px down already starts it.
        if (Math.Abs(stelle.X - druck.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(stelle.Y - druck.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        // Cleared before DoDragDrop, which blocks until the drop, so the release that follows does
        // not select the tile.
        _druck = null;
        var daten = new DataObject(BildFormat, bild);
        DragDrop.DoDragDrop(element, daten, DragDropEffects.Move);
    }

    /// <summary>
    /// Loslassen zählt als Klick und wählt das Bild, wenn auf derselben Kachel wie beim Drücken
    /// gelassen wird und kein Ziehen begonnen hat.
    /// </summary>
    private void Kachel_Loslassen(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement element && element.Tag is BildVM bild
            && _druck is not null && ReferenceEquals(_gedrueckt, bild))
        {
            Vm?.BildWaehlenCommand.Execute(bild);
        }

        _druck = null;
        _gedrueckt = null;
    }

    private void Rolle_DarueberZiehen(object sender, DragEventArgs e)
    {
        var zuordnen = e.Data.GetDataPresent(BildFormat);
        var importieren = e.Data.GetDataPresent(DataFormats.FileDrop);
        // An image from the view takes precedence over files when both are present: Move for
        // assigning, Copy for importing.
        e.Effects = !(zuordnen || importieren)
            ? DragDropEffects.None
            : zuordnen ? DragDropEffects.Move : DragDropEffects.Copy;
        if (zuordnen || importieren)
        {
            // Die Rolle zeigt, dass sie das Ablegen annimmt.
            if (sender is Border rahmen)
            {
                rahmen.BorderBrush = (System.Windows.Media.Brush)FindResource("B.Accent");
            }
        }

        e.Handled = true;
    }

    private void Rolle_Verlassen(object sender, DragEventArgs e)
    {
        if (sender is Border rahmen)
        {
            rahmen.ClearValue(Border.BorderBrushProperty);
        }
    }

    private async void Rolle_Ablegen(object sender, DragEventArgs e)
    {
        if (sender is not Border rahmen || rahmen.Tag is not RolleVM rolle || Vm is null)
        {
            return;
        }
        // The drop ends the drag over this border, so the highlight is reset here as well as in
        // Rolle_Verlassen.
        rahmen.ClearValue(Border.BorderBrushProperty);

        // Set before the await, because the event has already returned once the first await
        // yields.
        e.Handled = true;
        // Checked first, matching the Move effect DragOver shows when both formats are present.
        if (e.Data.GetData(BildFormat) is BildVM bild)
        {
            Vm.Zuordnen(bild, rolle);
            return;
        }

        if (e.Data.GetData(DataFormats.FileDrop) is string[] pfade)
        {
            await Vm.Importieren(pfade, rolle);
        }
    }

    /// <summary>Ein Bild, das in den Eingang gezogen wird, kommt aus dem Punkt heraus.</summary>
    private void Eingang_Ablegen(object sender, DragEventArgs e)
    {
        if (Vm is null || e.Data.GetData(BildFormat) is not BildVM bild)
        {
            return;
        }

        e.Handled = true;
        Vm.AusPunktNehmenCommand.Execute(bild);
    }

    /// <summary>Dateien über dem Fenster und nicht über einer Rolle: sie werden kopiert, nie verschoben.</summary>
    private void Fenster_DarueberZiehen(object sender, DragEventArgs e)
    {
        // Images dragged within the view keep the effects their own handlers give them.
        if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }
        e.Effects = DragDropEffects.Copy;
        e.Handled = true;
    }

    /// <summary>Fotos oder Ordner, die ins Fenster gezogen werden, landen im Eingang.</summary>
    private async void Fenster_Ablegen(object sender, DragEventArgs e)
    {
        // Drops on a role are handled there and do not arrive here.
        if (Vm is null || e.Data.GetData(DataFormats.FileDrop) is not string[] pfade)
        {
            return;
        }
        e.Effects = DragDropEffects.Copy;
        e.Handled = true;
        await Vm.Importieren(pfade);
    }

    #endregion

    #region Menüs und Hinweis

    private void Kachel_Menue(object sender, ContextMenuEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: BildVM bild } element
            || element.ContextMenu is not { } menu || Vm is not { } vm)
        {
            return;
        }

        // Rebuilt on every opening so the entries follow the current point and the image's hidden
        // state.
        menu.Items.Clear();
        menu.Items.Add(Eintrag("Markieren, zuschneiden, schwärzen …", () => vm.BildBearbeitenCommand.Execute(bild)));

        if (vm.GewaehlterPunkt is { } punkt)
        {
            var zuordnen = new MenuItem { Header = $"Zuordnen in {punkt.Kennung} als" };
            foreach (var rolle in punkt.Rollen)
            {
                zuordnen.Items.Add(Eintrag($"{rolle.Bezeichnung}{(rolle.Pflicht ? " (Pflicht)" : "")}",
                    () => vm.Zuordnen(bild, rolle)));
            }

            menu.Items.Add(zuordnen);

            // Reorder and remove entries appear only for an image already assigned to the selected
            // point.
            if (punkt.Punkt.Zuordnungen.Any(z => z.BildId == bild.Bild.Id))
            {
                menu.Items.Add(Eintrag("Nach vorn", () => vm.BildNachVornCommand.Execute(bild)));
                menu.Items.Add(Eintrag("Nach hinten", () => vm.BildNachHintenCommand.Execute(bild)));
                menu.Items.Add(Eintrag($"Aus {punkt.Kennung} nehmen", () => vm.AusPunktNehmenCommand.Execute(bild)));
            }
        }

        menu.Items.Add(new Separator());
        // A hidden image offers only the way back to the inbox, never a second removal.
        if (bild.Bild.Ausgeblendet)
        {
            menu.Items.Add(Eintrag("Zurück in den Eingang", () => vm.ZurueckholenCommand.Execute(bild)));
        }
        else
        {
            menu.Items.Add(Eintrag("Aus dem Bericht nehmen (bleibt im Projekt)", () => vm.AusBerichtNehmenCommand.Execute(bild)));
        }
    }

    private static MenuItem Eintrag(string text, Action aktion)
    {
        var eintrag = new MenuItem { Header = text };
        eintrag.Click += (_, _) => aktion();
        return eintrag;
    }

    /// <summary>Felder, Schaltflächen und Listen mit Namen melden sich im Hinweisstreifen.</summary>
    private void Eigenschaft_Fokus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (e.NewFocus is not FrameworkElement element)
        {
            return;
        }
        var name = System.Windows.Automation.AutomationProperties.GetName(element);
        // Elements without an automation name leave the strip showing the last hint.
        if (name.Length == 0)
        {
            return;
        }

        BeschreibungTitel.Text = name;

        // Only a string tooltip becomes the text; any other tooltip content clears it.
        BeschreibungText.Text = element.ToolTip as string ?? "";
    }

    #endregion
}
