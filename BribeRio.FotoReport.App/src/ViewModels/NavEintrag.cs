using CommunityToolkit.Mvvm.ComponentModel;

namespace BribeRio.FotoReport.App.ViewModels
{
    /// <summary>
    /// Eine Zeile der Seiten-Liste. Eine reine Überschrift (Ziel <see cref="NavZiel.Gruppe"/>) wird
    /// dargestellt, führt aber zu keiner Seite.
    /// </summary>
    public sealed partial class NavEintrag(NavZiel ziel, string titel, string hinweis = "") : ObservableObject
    {
        /// <summary>
        /// The field starts from the constructor argument; the generated Titel property raises
        /// change notification when it is reassigned later.
        /// </summary>
        [ObservableProperty] private string titel = titel;
        /// <summary>Eine reine Anzeige der Zahl neben dem Titel.</summary>
        [ObservableProperty] private string anzahl = "";
        /// <summary>
        /// Defaults to an empty string when no hint is passed.
        /// </summary>
        [ObservableProperty] private string hinweis = hinweis;

        /// <summary>Wohin diese Zeile führt.</summary>
        public NavZiel Ziel { get; } = ziel;
        /// <summary>Die Bereichssicht, die <see cref="NavZiel.Bereich"/> damit öffnet.</summary>
        public BereichEintrag? Bereich { get; set; }
        /// <summary>Eine reine Überschrift, die die anklickbaren Zeilen darunter gruppiert.</summary>
        public bool IstGruppe => Ziel == NavZiel.Gruppe;
    }
}
