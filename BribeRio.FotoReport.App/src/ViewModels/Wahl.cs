namespace BribeRio.FotoReport.App.ViewModels
{
    /// <summary>Eine wählbare Option mit Wert, Anzeigename und Beschreibung.</summary>
    public sealed record Wahl<T>(T Wert, string Name, string Beschreibung = "")
    {
        /// <summary>
        /// Controls without a template display the name rather than the type.
        /// </summary>
        public override string ToString() => Name;
    }
}
