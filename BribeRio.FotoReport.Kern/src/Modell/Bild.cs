using System.Runtime.CompilerServices;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Ein im Bericht verwendetes Bild. Dreht und beschriftet nur sein Abbild –
/// die Originaldatei bleibt unverändert. Durch den Zuschnitt wird aus einer
/// Aufnahme eine Übersicht oder ein Detail.
/// </summary>
public sealed class Bild : Beobachtbar
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public int Nummer { get; init; }
    public Guid OriginalId { get; init; }

    /// <summary>Bereich aus dem Original; Ganz = unzugeschnitten.</summary>
    private Rechteck _ausschnitt = Rechteck.Ganz;

    private int _drehung;

    private IReadOnlyList<Anmerkung> _anmerkungen = Array.Empty<Anmerkung>();
    private string _kurztext = "";
    private string _langtext = "";
    private string _interneNotiz = "";
    /// <summary>
    /// New images start out released.
    /// </summary>
    private bool _freigegeben = true;
    private bool _ausgeblendet;
    private DateTime? _aufnahmezeitNachgetragen;

    /// <summary>Ausgewiesene Nummer, z. B. B-007.</summary>
    public string Kennung => $"B-{Nummer:000}";

    /// <summary>Nachgetragene Aufnahmezeit; null, solange keine eingetragen ist.</summary>
    public DateTime? AufnahmezeitNachgetragen { get => _aufnahmezeitNachgetragen; set => Setze(ref _aufnahmezeitNachgetragen, value); }

    public Rechteck Ausschnitt { get => _ausschnitt; set => Setze(ref _ausschnitt, value); }
    /// <summary>
    /// Only 0, 90, 180 or 270 is stored. The value is folded into 0..359 and then rounded down to a
    /// quarter turn, so -90 becomes 270, 450 becomes 90 and 100 becomes 90.
    /// </summary>
    public int Drehung { get => _drehung; set => Setze(ref _drehung, ((value % 360) + 360) % 360 / 90 * 90); }

    public IReadOnlyList<Anmerkung> Anmerkungen { get => _anmerkungen; set => Setze(ref _anmerkungen, value); }

    /// <summary>
    /// Null is stored as an empty string, so the three texts never read as null.
    /// </summary>
    public string Kurztext { get => _kurztext; set => Setze(ref _kurztext, value ?? ""); }
    public string Langtext { get => _langtext; set => Setze(ref _langtext, value ?? ""); }
    public string InterneNotiz { get => _interneNotiz; set => Setze(ref _interneNotiz, value ?? ""); }
    public bool Freigegeben { get => _freigegeben; set => Setze(ref _freigegeben, value); }

    /// <summary>
    /// Ausgeblendet; die Originaldatei bleibt unangetastet, die Wahl gehört
    /// zum Projekt.
    /// </summary>
    public bool Ausgeblendet { get => _ausgeblendet; set => Setze(ref _ausgeblendet, value); }

    /// <summary>
    /// Quellbild, wenn dieses Bild als Detail aus einem anderen Bild
    /// zugeschnitten wurde.
    /// </summary>
    public Guid? QuelleBildId { get; init; }

    /// <summary>
    /// Being a detail depends only on QuelleBildId, which cannot change after creation.
    /// </summary>
    public bool IstDetail => QuelleBildId is not null;
}

/// <summary>Rolle eines Bildes in einem Punkt.</summary>
public sealed class Zuordnung : Beobachtbar
{
    /// <summary>
    /// The image reference is fixed at construction; role and size can change later and are
    /// reported.
    /// </summary>
    public Zuordnung(Guid bildId, string rolle, Bildgroesse groesse = Bildgroesse.Automatisch)
    {
        BildId = bildId;
        _rolle = rolle;
        _groesse = groesse;
    }

    public Guid BildId { get; }
    private string _rolle;
    public string Rolle { get => _rolle; set => Setze(ref _rolle, value); }

    /// <summary>Größe des Bildes im Erzeugnis.</summary>
    private Bildgroesse _groesse;
    public Bildgroesse Groesse { get => _groesse; set => Setze(ref _groesse, value); }
}
