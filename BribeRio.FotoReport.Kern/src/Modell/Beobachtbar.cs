using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Grundlage der Modellklassen: meldet jede geänderte Eigenschaft. Sie trägt selbst keine
/// öffentliche Eigenschaft, damit das JSON der abgeleiteten Klassen nur deren Werte enthält.
/// </summary>
public abstract class Beobachtbar : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Setzt das Feld und meldet die Eigenschaft; true nur, wenn sich der Wert geändert hat.</summary>
    protected bool Setze<T>(ref T feld, T wert, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(feld, wert))
        {
            return false;
        }
        feld = wert;
        Melde(name ?? "");
        return true;
    }

    /// <summary>Meldet eine Eigenschaft als geändert.</summary>
    protected void Melde(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
