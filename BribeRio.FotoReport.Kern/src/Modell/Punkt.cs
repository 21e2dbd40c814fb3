/*
 * Holds one numbered report point with title, internal note, release and page-break flags, free
 * field values, per-role reasons for missing images and its image assignments. Field values and
 * missing reasons are trimmed on write, an empty result removes the key, and an unchanged value
 * raises no notification. Projekt.Verbinden subscribes to this point's PropertyChanged and to its
 * Zuordnungen collection to raise Veraendert.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Nummerierter Punkt des Berichts mit Feldwerten, Fehlgründen und
/// zugeordneten Bildern.
/// </summary>
public sealed class Punkt : Beobachtbar
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public int Nummer { get; init; }
    private string _titel = "";
    private string _interneNotiz = "";
    private bool _freigegeben = true;
    private bool _neueSeite;

    /// <summary>
    /// Ordinal keys, so "Titel" and "titel" are separate fields; only non-empty trimmed values are
    /// ever stored.
    /// </summary>
    private readonly Dictionary<string, string> _felder = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _fehlGruende = new(StringComparer.Ordinal);

    /// <summary>Ausgewiesene Nummer: P-03.</summary>
    public string Kennung => $"P-{Nummer:00}";

    public string Titel { get => _titel; set => Setze(ref _titel, value ?? ""); }
    public string InterneNotiz { get => _interneNotiz; set => Setze(ref _interneNotiz, value ?? ""); }
    public bool Freigegeben { get => _freigegeben; set => Setze(ref _freigegeben, value); }

    /// <summary>Neue Seite vor diesem Punkt.</summary>
    public bool NeueSeite { get => _neueSeite; set => Setze(ref _neueSeite, value); }

    /// <summary>
    /// A missing key reads as "", so SetzeWert treats an absent field and an empty one alike and
    /// skips writing "" to either.
    /// </summary>
    public string Wert(string schluessel)
        => _felder.TryGetValue(schluessel, out var wert) ? wert : "";

    public void SetzeWert(string schluessel, string wert)
    {
        wert = (wert ?? "").Trim();
        // Compares after trimming: writing " abc " over a stored "abc" changes nothing and raises
        // no notification.
        if (Wert(schluessel) == wert)
        {
            return;
        }
        if (wert.Length == 0)
        {
            _felder.Remove(schluessel);
        }
        else
        {
            _felder[schluessel] = wert;
        }

        // Reports the whole dictionary, not the key, so listeners must re-read Felder.
        Melde(nameof(Felder));
    }

    public IReadOnlyDictionary<string, string> Felder => _felder;

    /// <summary>Begründungen je Rolle, warum dort kein Bild vorliegt.</summary>
    public IReadOnlyDictionary<string, string> FehlGruende => _fehlGruende;

    public string FehlGrund(string rolle)
        => _fehlGruende.TryGetValue(rolle, out var wert) ? wert : "";

    public void SetzeFehlGrund(string rolle, string grund)
    {
        grund = (grund ?? "").Trim();
        if (FehlGrund(rolle) == grund)
        {
            return;
        }
        if (grund.Length == 0)
        {
            _fehlGruende.Remove(rolle);
        }
        else
        {
            _fehlGruende[rolle] = grund;
        }

        Melde(nameof(FehlGruende));
    }

    /// <summary>
    /// Get-only, so the collection Projekt.Verbinden hooks stays the one in use; assignments are
    /// added or removed, never swapped wholesale.
    /// </summary>
    public ObservableCollection<Zuordnung> Zuordnungen { get; } = [];

    /// <summary>Bild-IDs, die der angegebenen Rolle zugeordnet sind.</summary>
    public IEnumerable<Guid> BilderIn(string rolle)
        => Zuordnungen.Where(z => z.Rolle == rolle).Select(z => z.BildId);
}
