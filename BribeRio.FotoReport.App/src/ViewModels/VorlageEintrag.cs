/*
 * Wraps one template as a read-only row of the template list. The sample photos and a lowercase
 * search text are worked out once in the constructor. All other display strings are rebuilt from
 * the wrapped template each time they are read.
 */
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels
{
    /// <summary>Eine Vorlage in der Vorlagenliste — nur lesbar.</summary>
    public sealed class VorlageEintrag
    {
        public VorlageEintrag(Vorlage v)
        {
            Vorlage = v;
            // Own templates get an empty list without a catalog lookup, so BeispielZahl shows
            // nothing for them.
            Beispiele = v.Eigene ? [] : Vorlagenbeispiele.Fuer(v.Id);
            // Joins name, purpose, area, role labels and field labels with spaces, lowercased with
            // the invariant culture; a query matched against it needs the same lowercasing.
            Suchtext = string.Join(" ", v.Name, v.Zweck, v.Bereich,
                string.Join(" ", v.Rollen.Select(r => r.Bezeichnung)),
                string.Join(" ", v.Felder.Select(f => f.Bezeichnung))).ToLowerInvariant();
        }

        public Vorlage Vorlage { get; }
        public string Name => Vorlage.Name;
        public string Zweck => Vorlage.Zweck;
        public string Bereich => Vorlage.Bereich;
        public bool IstKern => VorlagenKatalog.IstKernvorlage(Vorlage.Id);
        public bool IstEigene => Vorlage.Eigene;
        public string Layout => StartVM.LayoutName(Vorlage.Layout);
        public string Herkunft => Vorlage.Eigene ? $"Eigene · Fassung {Vorlage.Fassung}" : "Katalog";
        /// <summary>Die mitgelieferten Fotos, die zeigen wie so eine Vorlage aussieht;
        /// leer für eine eigene Vorlage.</summary>
        public IReadOnlyList<Vorlagenbeispiel> Beispiele { get; }
        /// <summary>
        /// Zero samples give an empty string rather than "0".
        /// </summary>
        public string BeispielZahl => Beispiele.Count == 0 ? ""
            : Beispiele.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public string Aufnahmen => string.Join(", ", Vorlage.Hauptaufnahmen.Select(r => r.Bezeichnung));
        /// <summary>
        /// An asterisk marks a mandatory role, e.g. mandatory "Front" and optional "Detail" give
        /// "Front*, Detail".
        /// </summary>
        public string AlleAufnahmen => string.Join(", ", Vorlage.Rollen.Select(r => r.Bezeichnung + (r.Pflicht ? "*" : "")));
        public string Angaben => string.Join(", ", Vorlage.Felder.Select(f => f.Bezeichnung + (f.Pflicht ? "*" : "")));
        public string Abschlussfrage => Vorlage.Abschlussfrage;
        public string Suchtext { get; }
    }
}
