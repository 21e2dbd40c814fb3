namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Eine Bereichs-Filterzeile. NurKern = die Kernvorlagen ohne Eigene; NurEigene = allein die Eigenen.</summary>
public sealed record BereichEintrag(string Titel, string? Bereich, bool NurKern, int Anzahl, bool NurEigene = false)
{
    /// <summary>
    /// Only the row with no area and neither flag set stands for all templates.
    /// </summary>
    public bool IstAlle => Bereich is null && !NurKern && !NurEigene;
}
