/*
 * Defines the field and photo role records that templates are built from. Feld compares its option
 * list by content, and Bildrolle derives from its minimum and its flag whether a role is required
 * and how many photos it needs.
 */
namespace BribeRio.FotoReport.Kern.Vorlagen;

using BribeRio.FotoReport.Kern.Modell;

public sealed record Feld(
    string Schluessel,
    string Bezeichnung,
    Werttyp Typ,
    bool Pflicht)
{
    public string Hilfe { get; init; } = "";
    /// <summary>Auswahlliste; leer bei freiem Text.</summary>
    public IReadOnlyList<string> Werte { get; init; } = [];
    public string Vorgabe { get; init; } = "";

    public bool IstLangtext => Typ == Werttyp.Langtext;

    /// <summary>
    /// Default record equality would compare Werte as a reference, so here two fields with equal
    /// option lists in the same order are equal.
    /// </summary>
    public bool Equals(Feld? o) =>
        o is not null
        && Schluessel == o.Schluessel
        && Bezeichnung == o.Bezeichnung
        && Typ == o.Typ
        && Pflicht == o.Pflicht
        && Hilfe == o.Hilfe
        && Vorgabe == o.Vorgabe
        && Werte.SequenceEqual(o.Werte);

    /// <summary>
    /// The hash uses only the option count, which stays consistent with Equals because equal lists
    /// have equal counts.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Schluessel, Bezeichnung, Typ, Pflicht, Hilfe, Vorgabe, Werte.Count);
}

public sealed record Bildrolle(string Schluessel, string Bezeichnung, int Mindestens, bool PflichtOderGrund)
{
    public string Hinweis { get; init; } = "";

    public bool Pflicht => Mindestens > 0 || PflichtOderGrund;
    /// <summary>
    /// For example, Mindestens 0 with the flag set gives 1, and Mindestens 3 gives 3 either way.
    /// </summary>
    public int Benoetigt => Math.Max(Mindestens, PflichtOderGrund ? 1 : 0);
}
