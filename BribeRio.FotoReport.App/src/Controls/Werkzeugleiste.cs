using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BribeRio.FotoReport.App.Controls;

/// Werkzeugleiste mit Kompakt-Schaltung.
///
/// Das Panel misst seine Kinder zuerst in der beschrifteten Form. Passt diese Summe nicht, schaltet es `Kompakt` ein und misst einmal neu.
/// Passt es auch dann nicht, klappen die hinteren Einträge in ein Menü hinter dem Überlaufschalter.
public sealed class Werkzeugleiste : Panel
{
    /// Übergreifender Zustand, den die Kinder erben.
    public static readonly DependencyProperty KompaktProperty =
        DependencyProperty.RegisterAttached("Kompakt", typeof(bool), typeof(Werkzeugleiste),
            new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.Inherits));

    /// Markiert den Schalter, der das Überlaufmenü öffnet. Er zählt nicht zu den Einträgen und erscheint nur, wenn Einträge überlaufen.
    public static readonly DependencyProperty UeberlaufProperty =
        DependencyProperty.RegisterAttached("Ueberlauf", typeof(bool), typeof(Werkzeugleiste),
            new PropertyMetadata(false));

    public static bool GetKompakt(DependencyObject element) => (bool)element.GetValue(KompaktProperty);
    public static void SetKompakt(DependencyObject element, bool wert) => element.SetValue(KompaktProperty, wert);
    public static bool GetUeberlauf(DependencyObject element) => (bool)element.GetValue(UeberlaufProperty);
    public static void SetUeberlauf(DependencyObject element, bool wert) => element.SetValue(UeberlaufProperty, wert);

    private double _vollBreite;

    /// Anzahl der Einträge, die in der Leiste stehen.
    private int _inLeiste = int.MaxValue;

    /// Sichtbare Einträge, die nicht mehr in die Leiste passen.
    public IReadOnlyList<UIElement> ImUeberlauf => Eintraege().Skip(_inLeiste).Where(e => e.Visibility != Visibility.Collapsed).ToList();

    /// <summary>
    /// Registered on the panel so that clicks bubbling up from any child button reach it.
    /// </summary>
    public Werkzeugleiste() => AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Geklickt));

    /// Der Überlaufschalter.
    private UIElement? Knopf() => InternalChildren.OfType<UIElement>().FirstOrDefault(GetUeberlauf);

    /// Alle Kinder außer dem Überlaufschalter.
    private List<UIElement> Eintraege() => InternalChildren.OfType<UIElement>().Where(k => !GetUeberlauf(k)).ToList();

    protected override Size MeasureOverride(Size verfuegbar)
    {
        List<UIElement> eintraege = Eintraege();
        UIElement? schalter = Knopf();
        
        Size beschriftet = Beschriftet(eintraege, verfuegbar);
        if (schalter == null || Passt(beschriftet.Width, verfuegbar.Width))
        {
            // int.MaxValue means every entry stays in the bar and ImUeberlauf is empty.
            _inLeiste = int.MaxValue;
            // Still measured, but with no space, so it takes no width when nothing overflows.
            schalter?.Measure(new Size(0, 0));
            return beschriftet;
        }

        // Infinite width gives the button its natural width, which is reserved before entries are
        // placed.
        schalter.Measure(new Size(double.PositiveInfinity, verfuegbar.Height));
        double frei = verfuegbar.Width - schalter.DesiredSize.Width;
        
        double summe = 0;
        int anzahl = 0;
        // Entries are taken from the front while they fit; collapsed entries measure 0 and always
        // fit. Example: 300 available, button 40, so 260 free; entries 100, 120, 8, 60: 228 and
        // 236 fit, 296 does not, so three entries. The trailing group is then dropped, leaving two
        // entries at 220.
        while (anzahl < eintraege.Count && Passt(summe + eintraege[anzahl].DesiredSize.Width, frei))
            summe += eintraege[anzahl++].DesiredSize.Width;
        
        // Keine Gruppe und kein ausgeblendeter Eintrag am Ende der Leiste.
        while (anzahl > 0 && (IstTrenner(eintraege[anzahl - 1]) || eintraege[anzahl - 1].Visibility == Visibility.Collapsed))
            summe -= eintraege[--anzahl].DesiredSize.Width;

        _inLeiste = anzahl;
        return new Size(summe + schalter.DesiredSize.Width, Math.Max(beschriftet.Height, schalter.DesiredSize.Height));
    }

    protected override Size ArrangeOverride(Size endgroesse)
    {
        double x = 0;
        List<UIElement> eintraege = Eintraege();
        for (int i = 0; i < eintraege.Count; i++)
        {
            UIElement e = eintraege[i];
            bool sichtbar = i < _inLeiste;
            Zeigen(e, sichtbar);
            double b = sichtbar ? e.DesiredSize.Width : 0;
            // Overflowed entries get a zero rectangle, so they take no space in the bar.
            e.Arrange(new Rect(x, 0, b, sichtbar ? Math.Max(endgroesse.Height, e.DesiredSize.Height) : 0));
            x += b;
        }

        UIElement? s = Knopf();
        if (s != null)
        {
            // The button appears only if at least one entry was left out of the bar.
            bool zeigen = _inLeiste < eintraege.Count;
            Zeigen(s, zeigen);
            s.Arrange(zeigen
                ? new Rect(x, 0, s.DesiredSize.Width, Math.Max(endgroesse.Height, s.DesiredSize.Height))
                : new Rect(x, 0, 0, 0));
        }

        return endgroesse;
    }

    protected override void OnVisualChildrenChanged(DependencyObject hinzu, DependencyObject weg)
    {
        base.OnVisualChildrenChanged(hinzu, weg);
        _vollBreite = 0; // Die beschriftete Breite ist für die alten Kinder gemessen worden.
    }

    private Size Beschriftet(List<UIElement> eintraege, Size verfuegbar)
    {
        if (!GetKompakt(this))
        {
            Size w = Messen(eintraege, verfuegbar.Height);
            _vollBreite = w.Width;
            if (Passt(w.Width, verfuegbar.Width)) return w;
            Umschalten(eintraege, true);
            return Messen(eintraege, verfuegbar.Height);
        }

        // The labeled form is only retried when its last measured width would fit, so a compact
        // bar does not flip back and forth on every pass. After a child change _vollBreite is 0,
        // which forces one retry.
        if (Passt(_vollBreite, verfuegbar.Width))
        {
            Umschalten(eintraege, false);
            Size w = Messen(eintraege, verfuegbar.Height);
            _vollBreite = w.Width;
            if (Passt(w.Width, verfuegbar.Width)) return w;
            Umschalten(eintraege, true);
        }

        return Messen(eintraege, verfuegbar.Height);
    }

    /// <summary>
    /// The 0.01 tolerance lets a width that equals the space up to floating-point rounding count as
    /// fitting.
    /// </summary>
    private static bool Passt(double breite, double verfuegbar) => breite <= verfuegbar + 0.01;

    /// Alles, was nicht auf einen Druck reagiert, ist eine Gruppe; Schaltflächen sind es nicht.
    private static bool IstTrenner(UIElement e) => e is not ButtonBase;

    private static Size Messen(List<UIElement> eintraege, double hoehe)
    {
        Size unbegrenzt = new(double.PositiveInfinity, hoehe);
        double x = 0, y = 0;
        foreach (UIElement e in eintraege)
        {
            e.Measure(unbegrenzt);
            x += e.DesiredSize.Width;
            y = Math.Max(y, e.DesiredSize.Height);
        }

        return new Size(x, y);
    }

    private void Umschalten(List<UIElement> eintraege, bool kompakt)
    {
        SetKompakt(this, kompakt);
        // Kompakt does not affect measure by itself, so every visible entry and its whole visual
        // subtree are invalidated; otherwise Measure would return the cached labeled size.
        foreach (UIElement e in eintraege)
            if (e.Visibility != Visibility.Collapsed) Ungueltig(e);
    }

    private static void Ungueltig(DependencyObject element)
    {
        if (element is UIElement u) u.InvalidateMeasure();
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            Ungueltig(VisualTreeHelper.GetChild(element, i));
    }

    private static void Zeigen(UIElement e, bool sichtbar)
    {
        if (e.Visibility == Visibility.Collapsed) return; // Zusammengeklappte Einträge bleiben zusammengeklappt.
        // Hidden, not Collapsed: hidden entries are still measured at their real width, so the fit
        // test stays correct and an entry can move back into the bar once space grows.
        Visibility gewuenscht = sichtbar ? Visibility.Visible : Visibility.Hidden;
        if (e.Visibility != gewuenscht) e.SetCurrentValue(VisibilityProperty, gewuenscht);
    }

    /// Ein Klick auf den Überlaufschalter öffnet das Menü mit den übergelaufenen Einträgen. Alle anderen Klicks laufen unverändert weiter.
    private void Geklickt(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is not ButtonBase b || !GetUeberlauf(b)) return;

        // Handled stops the click from bubbling further. The menu is rebuilt on every click from
        // the current overflow.
        e.Handled = true;
        ContextMenu menue = new() { PlacementTarget = b, Placement = PlacementMode.Bottom };
        foreach (Control eintrag in Menueeintraege()) menue.Items.Add(eintrag);
        if (menue.Items.Count > 0) menue.IsOpen = true;
    }

    /// Menüpunkte in Leistenfolge. Schaltflächen und Wechselschalter werden zu je einem Menüpunkt, Gruppen werden zu Trennlinien.
    public IReadOnlyList<Control> Menueeintraege()
    {
        List<Control> eintraege = [];
        bool trennen = false;
        foreach (UIElement e in ImUeberlauf)
        {
            // A separator is added only before a following button and only after an earlier one.
            // The menu therefore never starts or ends with one, and several groups in a row give a
            // single line.
            if (e is not ButtonBase b) { trennen = eintraege.Count > 0; continue; }
            if (trennen) eintraege.Add(new Separator());
            trennen = false;
            eintraege.Add(Menuepunkt(b));
        }

        return eintraege;
    }

    private static MenuItem Menuepunkt(ButtonBase b)
    {
        // The name falls back from the automation name to string content, then to a string
        // tooltip, else empty.
        string name = AutomationProperties.GetName(b) is { Length: > 0 } n ? n : b.Content as string ?? b.ToolTip as string ?? "";
        MenuItem item = new() { Header = name, ToolTip = b.ToolTip, IsEnabled = b.IsEnabled };
        // MenuItem hat einen eigenen Automation-Peer; der Name wird darum explizit gesetzt.
        AutomationProperties.SetName(item, name);

        if (b is RadioButton { IsChecked: true }) item.IsChecked = true;
        else if (b.Tag is Geometry symbol) item.Icon = Symbol(symbol); // Gewählte Radio-Punkte zeigen das Häkchen statt des Symbols.

        item.Click += (_, _) =>
        {
            // Checked at click time, since the button can be disabled while the menu is open.
            if (!b.IsEnabled) return;
            // Dieselbe Handlung wie die Schaltfläche
            AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(b);
            // Selection is tried first so a radio button is selected rather than toggled. Other
            // buttons are invoked or toggled the way automation would operate them.
            if (peer is ISelectionItemProvider sel) sel.Select();
            else if (peer is IInvokeProvider inv) inv.Invoke();
            else if (peer is IToggleProvider tog) tog.Toggle();
        };
        return item;
    }

    /// Liniensymbol, eingefärbt über die Ressource.
    private static Shape Symbol(Geometry form)
    {
        Path pfad = new Path { Data = form, Width = 15, Height = 15, Stretch = Stretch.Uniform, StrokeThickness = 1.3,
            StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
        // A resource reference, so the stroke follows when the resource changes.
        pfad.SetResourceReference(Shape.StrokeProperty, "B.Ink3");
        return pfad;
    }
}
