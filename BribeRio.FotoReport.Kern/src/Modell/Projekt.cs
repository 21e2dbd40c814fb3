using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>Protokolleintrag zu einer erzeugten Ausgabe.</summary>
public sealed record AusgabeEintrag(Guid Id, DateTimeOffset Zeit, string Art, string Profil, string Version,
    IReadOnlyList<int> Punkte, string Datei, long Groesse, string Sha256,
    bool Vollstaendig, int Luecken);

/// <summary>Ein Fotoreport-Projekt samt Bildliste, Punkten, Berichtswerten und Protokoll.</summary>
public sealed class Projekt : Beobachtbar
{
    /// <summary>
    /// The constructor does not call Verbinden; only Neu does. Without that call, Veraendert is
    /// never raised.
    /// </summary>
    public Projekt(Vorlage vorlage, string vorlagenStand, string layoutBeschreibung,
        IReadOnlyList<Feld> berichtsfelder)
    {
        Vorlage = vorlage;
        VorlagenStand = vorlagenStand;
        LayoutBeschreibung = layoutBeschreibung;
        Berichtsfelder = berichtsfelder;
        Gestaltung = new Berichtsgestaltung();
    }

    /// <summary>Neues Projekt; die Vorgaben der gewählten Vorlage werden eingetragen.</summary>
    public static Projekt Neu(Vorlage vorlage, VorlagenKatalog? katalog = null, string? stand = null)
    {
        katalog ??= VorlagenKatalog.Standard;
        // An explicit stand wins. Otherwise custom templates use their own stand and all others
        // use the catalog's. A layout missing from the catalog gives an empty description.
        var p = new Projekt(
            vorlage,
            stand ?? (vorlage.Eigene ? EigeneVorlagen.Stand(vorlage) : katalog.Stand),
            katalog.Layouts.TryGetValue(vorlage.Layout, out var l) ? l : "",
            vorlage.Berichtsfelder ?? katalog.Berichtsfelder)
        { Angelegt = DateTimeOffset.Now };

        // Gestaltung von der Vorlage vorbelegen, nach der dieses Projekt
        // eröffnet wurde; im Bedarfsfall im Projekt nachjustieren.
        if (vorlage.Gestaltung is { } g)
        {
            p.Gestaltung.UebernehmeVon(g);
        }

        // Das Deckblattbild wird nicht aus der Vorlage übernommen.
        p.Gestaltung.DeckblattBild = null;

        // aufnahmetag is never prefilled from its default; empty defaults are skipped.
        foreach (var f in p.Berichtsfelder.Where(f => f.Vorgabe.Length > 0 && f.Schluessel != "aufnahmetag"))
        {
            p.SetzeBerichtswert(f.Schluessel, f.Vorgabe);
        }
        p.SetzeBerichtswert("version", "1");
        // Wiring comes last, after all defaults are in place.
        p.Verbinden();

        return p;
    }

    public Guid Id { get; init; } = Guid.NewGuid();
    public Vorlage Vorlage { get; }
    public string VorlagenStand { get; }
    public string LayoutBeschreibung { get; }

    public Layout Layout => Gestaltung.LayoutFuer(Vorlage.Layout);

    /// <summary>Felder des Berichts, deren Werte im Projekt gepflegt werden.</summary>
    public IReadOnlyList<Feld> Berichtsfelder { get; }

    private readonly Dictionary<string, string> _berichtswerte = new(StringComparer.Ordinal);

    /// <summary>Zeitpunkt, zu dem das Projekt angelegt wurde.</summary>
    public DateTimeOffset Angelegt { get; init; }

    public Berichtsgestaltung Gestaltung { get; }

    /// <summary>
    /// NeuerPunkt and NeuesBild only ever increment these counters, so numbers are not reused after
    /// removals unless a counter is set back.
    /// </summary>
    public int NaechstePunktnummer { get; set; } = 1;
    public int NaechsteBildnummer { get; set; } = 1;

    public ObservableCollection<Punkt> Punkte { get; } = [];
    public ObservableCollection<Original> Originale { get; } = [];
    public ObservableCollection<Bild> Bilder { get; } = [];
    public ObservableCollection<AusgabeEintrag> Ausgaben { get; } = [];

    public IReadOnlyDictionary<string, string> Berichtswerte => _berichtswerte;

    /// <summary>Berichtstitel.</summary>
    public string Titel => Berichtswert("titel");

    public string Berichtsnummer => Berichtswert("berichtsnummer");

    private bool _abschlussfrageBestaetigt;
    private DateTimeOffset? _abschlussfrageZeit;

    /// <summary>
    /// Bestätigung der Abschlussfrage. Mit der Bestätigung wird der Zeitpunkt
    /// gemerkt; wird sie zurückgenommen, entfällt er.
    /// </summary>
    public bool AbschlussfrageBestaetigt
    {
        get => _abschlussfrageBestaetigt;
        set
        {
            // The time is touched only when Setze reports a change, so confirming twice keeps the
            // first time stamp.
            if (Setze(ref _abschlussfrageBestaetigt, value))
            {
                AbschlussfrageZeit = value ? DateTimeOffset.Now : null;
            }
        }
    }

    /// <summary>Zeitpunkt der Bestätigung; null, solange nicht bestätigt.</summary>
    public DateTimeOffset? AbschlussfrageZeit
    {
        get => _abschlussfrageZeit;
        set => Setze(ref _abschlussfrageZeit, value);
    }

    public string Berichtswert(string schluessel)
        => _berichtswerte.TryGetValue(schluessel, out var wert) ? wert : "";

    public void SetzeBerichtswert(string schluessel, string wert)
    {
        wert = (wert ?? "").Trim();
        if (Berichtswert(schluessel) == wert)
        {
            return;
        }

        if (wert.Length == 0)
        {
            _berichtswerte.Remove(schluessel);
        }
        else
        {
            _berichtswerte[schluessel] = wert;
        }

        // Titel and Berichtsnummer read from the dictionary, so they must be reported by name as
        // well.
        Melde(nameof(Berichtswerte));
        if (schluessel == "titel")
        {
            Melde(nameof(Titel));
        }
        if (schluessel == "berichtsnummer")
        {
            Melde(nameof(Berichtsnummer));
        }
    }

    public Original? Original(Guid id) => Originale.FirstOrDefault(o => o.Id == id);
    public Bild? Bild(Guid id) => Bilder.FirstOrDefault(b => b.Id == id);
    public Punkt? Punkt(Guid id) => Punkte.FirstOrDefault(p => p.Id == id);

    /// <summary>Nicht ausgeblendete Bilder, die noch keinem Punkt zugeordnet sind.</summary>
    public IEnumerable<Bild> Eingang
    {
        get
        {
            // The set of assigned images is built when the getter is called, while Bilder is
            // filtered only during enumeration. Hidden images are left out even when they are
            // unassigned.
            var zugeordnet = Punkte.SelectMany(p => p.Zuordnungen).Select(z => z.BildId).ToHashSet();
            return Bilder.Where(b => !b.Ausgeblendet && !zugeordnet.Contains(b.Id));
        }
    }

    /// <summary>Punkte, denen ein Bild zugeordnet ist.</summary>
    public IEnumerable<Punkt> PunkteMit(Guid bildId)
        => Punkte.Where(p => p.Zuordnungen.Any(z => z.BildId == bildId));

    public Punkt NeuerPunkt(string titel = "")
    {
        // The number is taken before the counter is incremented. Defaults come from
        // Vorlage.Felder, not from the report fields.
        var punkt = new Punkt { Nummer = NaechstePunktnummer++, Titel = titel };
        foreach (var feld in Vorlage.Felder.Where(f => f.Vorgabe.Length > 0))
        {
            punkt.SetzeWert(feld.Schluessel, feld.Vorgabe);
        }

        // The point is added only after its defaults are set, so filling them in does not count as
        // separate changes through Veraendert.
        Punkte.Add(punkt);
        return punkt;
    }

    /// <summary>
    /// Bild aus einem Original, optional mit Ausschnitt. Der Ausschnitt wird
    /// im Bild, nicht im Original festgehalten, so dass viele Bilder aus einer
    /// Aufnahme entstehen können.
    /// </summary>
    public Bild NeuesBild(Original original, Guid? quelle = null, Rechteck? ausschnitt = null)
    {
        var bild = new Bild { Nummer = NaechsteBildnummer++, OriginalId = original.Id, QuelleBildId = quelle };
        if (ausschnitt is { } a)
        {
            bild.Ausschnitt = a;
        }
        Bilder.Add(bild);
        return bild;
    }

    /// <summary>
    /// Detailfoto: von einem Übersichtsbild aus einen Bereich abschneiden.
    /// Die Übersicht bleibt unverändert im Bericht verwendbar; die Markierung
    /// kommt als Detailanmerkung daran.
    /// </summary>
    public Bild NeuesDetail(Bild uebersicht, Rechteck bereich, Markierungsfarbe farbe = Markierungsfarbe.Rot)
    {
        var original = Original(uebersicht.OriginalId)
            ?? throw new InvalidOperationException("Original fehlt.");
        // The check runs on the bounded region, so the area that is stored is the one that was
        // checked.
        bereich = bereich.Begrenzt();
        if (bereich.IstLeer)
        {
            throw new ArgumentException("Der Ausschnitt ist leer.", nameof(bereich));
        }

        // The next detail number is the highest Nummer among number and detail annotations plus
        // one. With existing 1 and 3 it is 4, with none it is 1, and gaps are never refilled.
        var nummer = uebersicht.Anmerkungen
            .Where(a => a.Art is AnmerkungsArt.Nummer or AnmerkungsArt.Detail)
            .Select(a => a.Nummer).DefaultIfEmpty(0).Max() + 1;

        // The detail is created and added first, because the annotation needs its Id as
        // ZielBildId.
        var detail = NeuesBild(original, uebersicht.Id, bereich);
        detail.Kurztext = $"Detail {nummer} aus {uebersicht.Kennung}";
        // The list is replaced by a new array instead of being changed in place, so the
        // Anmerkungen setter runs and reports the change.
        uebersicht.Anmerkungen = uebersicht.Anmerkungen.Append(new Anmerkung(
            Guid.NewGuid(), AnmerkungsArt.Detail, bereich.X, bereich.Y, bereich.Rechts, bereich.Unten, "", nummer, farbe,
            ZielBildId: detail.Id)).ToArray();
        return detail;
    }

    private bool _verbunden;

    /// <summary>
    /// Verdrahtet Änderungen am Projekt, an der Gestaltung, an den Listen und
    /// ihren Einträgen mit <see cref="Veraendert"/>; nur einmal wirksam.
    /// </summary>
    public void Verbinden()
    {
        // Repeated calls return here; a second wiring would raise Veraendert twice per change.
        if (_verbunden)
        {
            return;
        }
        _verbunden = true;

        PropertyChanged += (_, _) => Veraendert?.Invoke();
        Gestaltung.PropertyChanged += (_, e) =>
        {
            // Layout is derived from Gestaltung, so its change is also reported on the project.
            if (e.PropertyName == nameof(Berichtsgestaltung.Layout))
            {
                Melde(nameof(Layout));
            }
            Veraendert?.Invoke();
        };

        Haenge(Punkte);
        Haenge(Originale);
        Haenge(Bilder);
        // Entries in Ausgaben are records without notifications, so only additions and removals
        // count.
        Ausgaben.CollectionChanged += (_, _) => Veraendert?.Invoke();

        // Points that already exist are wired here; points added later are wired by the handler
        // below.
        foreach (var p in Punkte)
        {
            Haenge(p.Zuordnungen);
        }
        Punkte.CollectionChanged += (_, e) =>
        {
            if (e.NewItems != null)
            {
                foreach (Punkt p in e.NewItems)
                {
                    Haenge(p.Zuordnungen);
                }
            }
        };
    }

    private void Haenge<T>(ObservableCollection<T> liste) where T : INotifyPropertyChanged
    {
        foreach (var x in liste)
        {
            x.PropertyChanged += Teil;
        }

        liste.CollectionChanged += (_, e) =>
        {
            if (e.OldItems != null)
            {
                foreach (T x in e.OldItems)
                {
                    x.PropertyChanged -= Teil;
                }
            }
            if (e.NewItems != null)
            {
                foreach (T x in e.NewItems)
                {
                    x.PropertyChanged += Teil;
                }
            }

            Veraendert?.Invoke();
        };
    }

    /// <summary>
    /// Any property change on any item raises Veraendert, without saying what changed.
    /// </summary>
    private void Teil(object? sender, PropertyChangedEventArgs e) => Veraendert?.Invoke();

    /// <summary>Wird bei jeder Änderung am Projekt, einem Unterobjekt oder Zuordnungen gemeldet.</summary>
    public event Action? Veraendert;
}
