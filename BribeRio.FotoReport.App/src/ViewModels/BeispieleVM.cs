using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Ein Beispielbericht in der Ansicht, mit der Vorlage und dem Bereich, zu dem er gehört.</summary>
public sealed class BeispielEintrag
{
    public BeispielEintrag(Vorlagenbeispiel b, Vorlage? v)
    {
        Beispiel = b;
        // Without a matching template the Id is shown as the name and the area stays empty, so the
        // entry appears only under AlleBereiche.
        Vorlage = v?.Name ?? b.VorlageId;
        Bereich = v?.Bereich ?? "";
        Suchtext = $"{b.Titel} {b.Beschreibung} {v?.Name} {v?.Bereich}".ToLowerInvariant();
    }

    public Vorlagenbeispiel Beispiel { get; }
    public string Titel => Beispiel.Titel;
    public string Beschreibung => Beispiel.Beschreibung;
    public int Punkte => Beispiel.Punkte;
    public int Fotos => Beispiel.Fotos;
    public string Vorlage { get; }
    public string Bereich { get; }
    public string Umfang => $"{Punkte} {(Punkte == 1 ? "Punkt" : "Punkte")}, {Fotos} {(Fotos == 1 ? "Foto" : "Fotos")}";
    public string Suchtext { get; }
}

/// <summary>
/// Listet die mitgelieferten Beispielberichte (<see cref="Vorlagenbeispiele"/>). Sie lassen sich nach den
/// Bereichen der Vorlagen filtern. Ein Doppelklick oder der Knopf öffnet das Beispiel als eigene Kopie.
/// </summary>
public partial class BeispieleVM : ObservableObject
{
    public const string AlleBereiche = "Alle Bereiche";
    private readonly HauptVM _haupt;
    private readonly List<BeispielEintrag> _alle;

    public BeispieleVM(HauptVM haupt)
    {
        _haupt = haupt;
        var katalog = VorlagenKatalog.Standard;
        // Die Beispiele in der Reihenfolge des Katalogs.
        var reihenfolge = katalog.Vorlagen.Select((v, i) => (v.Id, i)).ToDictionary(x => x.Id, x => x.i);
        // Examples whose template is missing from the catalog go last. OrderBy is stable, so
        // examples of one template keep their order in Vorlagenbeispiele.Alle. Template Ids in the
        // catalog must be unique, or ToDictionary throws.
        _alle = Vorlagenbeispiele.Alle
            .Select(b => new BeispielEintrag(b, katalog.Vorlagen.FirstOrDefault(v => v.Id == b.VorlageId)))
            .OrderBy(e => reihenfolge.GetValueOrDefault(e.Beispiel.VorlageId, int.MaxValue)).ToList();

        var bereiche = new List<string> { AlleBereiche };
        bereiche.AddRange(katalog.Bereiche);
        Bereiche = bereiche;
        VorlagenZahl = _alle.Select(e => e.Beispiel.VorlageId).Distinct().Count();

        Filtern();
    }

    /// <summary>Die Zahl der Vorlagen, zu denen es Beispiele gibt.</summary>
    public int VorlagenZahl { get; }

    /// <summary>Überschrift der Ansicht, mit dem gewählten Bereich und der Anzahl.</summary>
    public string Titel => $"Beispiele – {GewaehlterBereich} ({Liste.Count})";
    public bool IstLeer => Liste.Count == 0;

    public ObservableCollection<BeispielEintrag> Liste { get; } = new();

    /// <summary>Die Bereiche für das Auswahlfeld, der erste Eintrag zeigt alle.</summary>
    public IReadOnlyList<string> Bereiche { get; }

    [ObservableProperty] private string suche = "";
    /// <summary>
    /// HatWahl reads Gewaehlt, so both commands must re-check whether they can run when it changes.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(OeffnenCommand), nameof(ZurVorlageCommand))]
    private BeispielEintrag? gewaehlt;
    [ObservableProperty] private string gewaehlterBereich = AlleBereiche;

    // Statusleiste
    public string StatusLinks => "Beispiel doppelklicken: es öffnet sich als eigene Kopie zum Ausprobieren. Angaben "
                                 + "und Personen sind erfunden, die Fotos sind frei lizenzierte Beispielfotos.";
    public string StatusMitte => $"{_alle.Count} Beispiele zu {VorlagenZahl} Vorlagen";
    public string StatusRechts => Freigabe.Programmname;

    private void Filtern()
    {
        var z = Gewaehlt;
        Liste.Clear();
        // Every space-separated word must occur in Suchtext; both sides are lower-cased, so the
        // search ignores case. An empty search matches every entry.
        var worte = Suche.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        foreach (var e in _alle.Where(e => (GewaehlterBereich == AlleBereiche || e.Bereich == GewaehlterBereich)
                                            && worte.All(w => e.Suchtext.Contains(w, StringComparison.Ordinal))))
            Liste.Add(e);
        // Keeps the selection if it is still listed, otherwise takes the first entry, or null when
        // the list is empty.
        Gewaehlt = z != null && Liste.Contains(z) ? z : Liste.FirstOrDefault();
        // Titel and IstLeer are derived from Liste and raise no change notice of their own.
        OnPropertyChanged(nameof(Titel));
        OnPropertyChanged(nameof(IstLeer));
    }

    partial void OnSucheChanged(string value) => Filtern();
    partial void OnGewaehlterBereichChanged(string value) => Filtern();

    /// <summary>Öffnet das gewählte Beispiel als eigene Kopie.</summary>
    [RelayCommand(CanExecute = nameof(HatWahl))]
    private async Task Oeffnen(BeispielEintrag? e)
    {
        // Without a parameter the current selection is used.
        e ??= Gewaehlt;
        if (e != null)
            await _haupt.BeispielOeffnenAsync(e.Beispiel, null);
    }

    /// <summary>Zeigt zur Vorlage des gewählten Beispiels im Katalog.</summary>
    [RelayCommand(CanExecute = nameof(HatWahl))]
    private void ZurVorlage(BeispielEintrag? e)
    {
        e ??= Gewaehlt;
        if (e != null)
            _haupt.VorlageZeigen(e.Beispiel.VorlageId);
    }

    private bool HatWahl(BeispielEintrag? e) => (e ?? Gewaehlt) != null;
}
