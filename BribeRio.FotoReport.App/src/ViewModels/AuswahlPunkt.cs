using CommunityToolkit.Mvvm.ComponentModel;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Ein Punkt zur Auswahl; jede Änderung der Wahl wird dem Besitzer gemeldet.
/// </summary>
public partial class AuswahlPunkt : ObservableObject
{
    private readonly Action _geaendert;

    public AuswahlPunkt(PunktVM punkt, Action geaendert)
    {
        _geaendert = geaendert;
        Punkt = punkt;
    }

    public PunktVM Punkt { get; }

    [ObservableProperty] private bool gewaehlt;

    /// <summary>
    /// The toolkit calls this only when the value actually changes, so setting the same value does
    /// not notify the owner.
    /// </summary>
    partial void OnGewaehltChanged(bool value) => _geaendert();
}
