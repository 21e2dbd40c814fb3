using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using BribeRio.FotoReport.App.ViewModels;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.App.Views;

/// <summary>
/// Der Bildeditor: die Zeichenfläche zeigt das ganze Original mit Zuschnitt, Schwärzungen und
/// Anmerkungen. Ziehen oder Klicken mit dem gewählten Werkzeug wird in Koordinaten des Originals
/// (0 bis 1) umgerechnet und an das Viewmodel gegeben.
/// </summary>
public partial class BildEditorView : UserControl
{
    private BildEditorVM? _vm;
    /// <summary>Anfang und Stand des Ziehens in Koordinaten des Originals; null, solange nicht gezogen wird.</summary>
    private Point? _anfang;
    private Point _stand;
    /// <summary>Die Markierung, die mit dem Auswahlwerkzeug gezogen wird.</summary>
    private Guid? _verschieben;

    public BildEditorView()
    {
        InitializeComponent();
        // The colour buttons show their colour in the bullet, taken from the core so it matches the output.
        foreach (RadioButton knopf in Leiste.Children.OfType<RadioButton>())
            if (knopf.CommandParameter is Markierungsfarbe f) knopf.Background = new SolidColorBrush(BildRechner.Farbe(f));
        // The overflow menu checks a button through automation, which runs no command. A checked button
        // therefore hands on its value once the click path is through, unless the view model already holds it.
        Leiste.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler((_, e) =>
            Dispatcher.BeginInvoke(() => Uebernehmen((RadioButton)e.OriginalSource))));
        DataContextChanged += (_, _) => Anbinden();
    }

    private void Anbinden()
    {
        if (_vm is not null) _vm.PropertyChanged -= Geaendert;
        _vm = DataContext as BildEditorVM;
        if (_vm is not null) _vm.PropertyChanged += Geaendert;
        _anfang = null;
        LeisteZeigen();
        Zeichnen();
    }

    private void Geaendert(object? sender, PropertyChangedEventArgs e)
    {
        // Stand changes with every edit, undo and redo included, so it alone covers the marks.
        if (e.PropertyName is nameof(BildEditorVM.Werkzeug) or nameof(BildEditorVM.Farbe)) LeisteZeigen();
        else if (e.PropertyName is nameof(BildEditorVM.Stand) or nameof(BildEditorVM.Auswahl) or nameof(BildEditorVM.Hintergrund)) Zeichnen();
    }

    /// <summary>Der gewählte Werkzeug- und Farbknopf folgt dem Viewmodel, auch wenn es selbst wechselt.</summary>
    private void LeisteZeigen()
    {
        if (_vm is null) return;
        foreach (RadioButton knopf in Leiste.Children.OfType<RadioButton>())
            knopf.IsChecked = Gewaehlt(knopf.CommandParameter);
    }

    /// <summary>Ob das Viewmodel das Werkzeug oder die Farbe eines Knopfes schon hält.</summary>
    private bool Gewaehlt(object? wert) => wert switch
    {
        Werkzeug w => w == _vm?.Werkzeug,
        Markierungsfarbe f => f == _vm?.Farbe,
        _ => false,
    };

    private void Uebernehmen(RadioButton knopf)
    {
        if (_vm is not null && knopf.IsChecked == true && !Gewaehlt(knopf.CommandParameter) && knopf.Command is { } befehl)
            befehl.Execute(knopf.CommandParameter);
    }

    #region Zeichnen

    private void Zeichnen()
    {
        if (_vm is null)
        {
            Marken.Source = null;
            return;
        }
        double w = _vm.Original.Breite, h = _vm.Original.Hoehe;
        Flaeche.Width = w;
        Flaeche.Height = h;
        // Turning the surface as a layout transform keeps mouse positions in unturned original pixels.
        // It is replaced only when the turn changes, so dragging does not redo the layout on every move.
        if (Flaeche.LayoutTransform is not RotateTransform { Angle: var winkel } || winkel != _vm.Modell.Drehung)
            Flaeche.LayoutTransform = new RotateTransform(_vm.Modell.Drehung);
        Rect Pixel(Rechteck r) => new(r.X * w, r.Y * h, r.B * w, r.H * h);
        double lang = Math.Max(w, h);
        var linie = new Pen(Brushes.DeepSkyBlue, Math.Max(1, lang * 0.002)) { DashStyle = DashStyles.Dash };

        var gruppe = new DrawingGroup { ClipGeometry = new RectangleGeometry(new Rect(0, 0, w, h)) };
        using (DrawingContext dc = gruppe.Open())
        {
            // A transparent ground fixes the drawing to the size of the original, so it lines up with the photo.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, w, h));
            if (_vm.HatZuschnitt)
            {
                var aussen = new CombinedGeometry(GeometryCombineMode.Exclude,
                    new RectangleGeometry(new Rect(0, 0, w, h)), new RectangleGeometry(Pixel(_vm.Modell.Ausschnitt)));
                dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(150, 0, 0, 0)), null, aussen);
            }
            var schwarz = new SolidColorBrush(BildRechner.Schwaerzungsfarbe);
            foreach (Schwaerzung s in _vm.Original.Schwaerzungen)
                dc.DrawRectangle(schwarz, null, Pixel(s.Bereich));
            foreach (Anmerkung a in _vm.Modell.Anmerkungen)
                BildRechner.ZeichneAnmerkung(dc, a, (x, y) => new Point(x * w, y * h), lang);

            // Die gewählte Markierung, beim Verschieben um die gezogene Strecke versetzt.
            if (_vm.Auswahl is { } id && Umriss(id) is { } umriss)
            {
                if (_anfang is { } a0 && _verschieben == id) umriss.Offset(_stand.X - a0.X, _stand.Y - a0.Y);
                dc.DrawRectangle(null, linie, new Rect(umriss.X * w, umriss.Y * h, umriss.Width * w, umriss.Height * h));
            }
            // Vorschau des Ziehens: Linie für den Pfeil, sonst das aufgezogene Rechteck.
            if (_anfang is { } p0 && _verschieben is null && _vm.Werkzeug != Werkzeug.Auswahl)
            {
                if (_vm.Werkzeug == Werkzeug.Pfeil)
                    dc.DrawLine(linie, new Point(p0.X * w, p0.Y * h), new Point(_stand.X * w, _stand.Y * h));
                else
                    dc.DrawRectangle(null, linie, new Rect(new Point(p0.X * w, p0.Y * h), new Point(_stand.X * w, _stand.Y * h)));
            }
        }
        Marken.Source = new DrawingImage(gruppe);
    }

    /// <summary>Der Bereich einer Markierung in Koordinaten des Originals, zum Treffen und Hervorheben.</summary>
    private Rect? Umriss(Guid id)
    {
        if (_vm is null) return null;
        if (_vm.Modell.Anmerkungen.FirstOrDefault(a => a.Id == id) is { } an)
        {
            // Numbers sit centred on their point, texts start there; both use only the first point.
            Rect r = an.Art switch
            {
                AnmerkungsArt.Nummer => new Rect(an.X1 - 0.03, an.Y1 - 0.03, 0.06, 0.06),
                AnmerkungsArt.Text => new Rect(an.X1, an.Y1, 0.25, 0.06),
                _ => new Rect(new Point(an.X1, an.Y1), new Point(an.X2, an.Y2)),
            };
            r.Inflate(0.01, 0.01);
            return r;
        }
        return _vm.Original.Schwaerzungen.FirstOrDefault(s => s.Id == id) is { } sw
            ? new Rect(sw.Bereich.X, sw.Bereich.Y, sw.Bereich.B, sw.Bereich.H) : null;
    }

    /// <summary>Die kleinste Markierung unter der Stelle, damit eine Nummer im Rahmen vor dem Rahmen kommt.</summary>
    private Guid? Treffer(Point p)
    {
        if (_vm is null) return null;
        return _vm.Modell.Anmerkungen.Select(a => a.Id).Concat(_vm.Original.Schwaerzungen.Select(s => s.Id))
            .Select(id => (Id: id, Umriss: Umriss(id)))
            .Where(x => x.Umriss is { } r && r.Contains(p))
            .OrderBy(x => x.Umriss!.Value.Width * x.Umriss.Value.Height)
            .Select(x => (Guid?)x.Id)
            .FirstOrDefault();
    }

    #endregion

    #region Maus

    /// <summary>Mausposition in Koordinaten des Originals, auf das Bild begrenzt.</summary>
    private Point Stelle(MouseEventArgs e)
    {
        Point p = e.GetPosition(Flaeche);
        return new Point(Math.Clamp(p.X / Flaeche.Width, 0, 1), Math.Clamp(p.Y / Flaeche.Height, 0, 1));
    }

    private void Flaeche_Druecken(object sender, MouseButtonEventArgs e)
    {
        if (_vm is not { } vm || vm.Hintergrund is null) return;
        // The surface takes the focus so that Entf, Strg+Z and Esc reach the view's key bindings.
        Flaeche.Focus();
        e.Handled = true;
        Point p = Stelle(e);
        _stand = p;
        _verschieben = null;
        switch (vm.Werkzeug)
        {
            case Werkzeug.Auswahl:
                vm.Auswahl = Treffer(p);
                _verschieben = vm.Auswahl;
                if (_verschieben is null) return;
                break;
            // Text and number are placed with a single click.
            case Werkzeug.Text:
                vm.AnmerkungHinzu(new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Text, p.X, p.Y, 0, 0, "Text", 0, vm.Farbe));
                // The text field has only just been shown, so it is focused once layout has run.
                Dispatcher.BeginInvoke(() => { TextFeld.Focus(); TextFeld.SelectAll(); }, System.Windows.Threading.DispatcherPriority.Input);
                return;
            case Werkzeug.Nummer:
                vm.AnmerkungHinzu(new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Nummer, p.X, p.Y, 0, 0, "", vm.NaechsteNummer, vm.Farbe));
                return;
        }
        _anfang = p;
        Flaeche.CaptureMouse();
    }

    private void Flaeche_Ziehen(object sender, MouseEventArgs e)
    {
        if (_anfang is null) return;
        _stand = Stelle(e);
        Zeichnen();
    }

    private void Flaeche_Loslassen(object sender, MouseButtonEventArgs e)
    {
        if (_anfang is not { } a || _vm is not { } vm) return;
        Point b = Stelle(e);
        Guid? verschieben = _verschieben;
        _anfang = null;
        _verschieben = null;
        Flaeche.ReleaseMouseCapture();
        var bereich = new Rechteck(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
        // A mere click with a drawing tool adds nothing.
        bool gezogen = bereich.B + bereich.H >= 0.01;
        switch (vm.Werkzeug)
        {
            case Werkzeug.Auswahl when verschieben is { } id:
                vm.Verschieben(id, b.X - a.X, b.Y - a.Y);
                break;
            // The arrow runs from where the drag began (shaft) to where it ended (tip).
            case Werkzeug.Pfeil when gezogen:
                vm.AnmerkungHinzu(new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Pfeil, a.X, a.Y, b.X, b.Y, "", 0, vm.Farbe));
                break;
            case Werkzeug.Kreis when gezogen:
                vm.AnmerkungHinzu(new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Kreis, a.X, a.Y, b.X, b.Y, "", 0, vm.Farbe));
                break;
            case Werkzeug.Rahmen when gezogen:
                vm.AnmerkungHinzu(new Anmerkung(Guid.NewGuid(), AnmerkungsArt.Rahmen, a.X, a.Y, b.X, b.Y, "", 0, vm.Farbe));
                break;
            case Werkzeug.Schwaerzen when gezogen:
                vm.SchwaerzungHinzu(bereich);
                break;
            case Werkzeug.Zuschneiden:
                vm.Zuschneiden(bereich);
                break;
            case Werkzeug.Detail:
                vm.DetailAnlegen(bereich);
                break;
        }
        // Redrawn in any case, so a drag that added nothing leaves no preview behind.
        Zeichnen();
    }

    #endregion
}
