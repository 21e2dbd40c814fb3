/*
 * Backs the start page for choosing a template. VorlagenNeu merges the user's own templates with
 * the standard catalogue into _alle and rebuilds the area entries from it. Filtern then narrows
 * the visible Vorlagen collection by chosen area and search words. Changing Suche or
 * GewaehlterBereich reruns Filtern, and changing the selected template refreshes the example list
 * and picks its first example. Most commands act on a passed entry or fall back to the current
 * selection and hand the work to HauptVM.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>
/// Start: Vorlage wählen. Katalog in Sachgebieten, Suche und doppelklick-tauglich.
/// </summary>
public partial class StartVM : ObservableObject
{
    private readonly HauptVM _haupt;

    /// <summary>
    /// Fixed entries come first at indices 0 to 2 (all, frequent, own), then one entry per area;
    /// VorlagenNeu relies on index 2.
    /// </summary>
    public ObservableCollection<BereichEintrag> Bereiche { get; } = new();
    public ObservableCollection<VorlageEintrag> Vorlagen { get; } = new();

    /// <summary>
    /// Own templates first, then catalogue entries; only VorlagenNeu replaces it, and Filtern reads
    /// only from it.
    /// </summary>
    private List<VorlageEintrag> _alle = new();

    /// <summary>Suche und Bereich auf die Liste aus Katalog und eigenen Vorlagen anwenden.</summary>
    private void Filtern()
    {
        // Kept before clearing so the same template can be reselected afterwards, matched by Id
        // because VorlagenNeu recreates the entries.
        var bisher = GewaehlteVorlage;
        Vorlagen.Clear();
        // Every word must occur in Suchtext, so "bad fliesen" needs both; an empty search gives no
        // words, and All over none is true, so every entry passes.
        var worte = Suche.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The frequent area follows the order of Kernvorlagen and matches only catalogue entries,
        // so an own template with the same Id is not picked.
        var basis = GewaehlterBereich is { NurKern: true }
            ? VorlagenKatalog.Kernvorlagen.Select(id => _alle.First(e => !e.IstEigene && e.Vorlage.Id == id))
            : GewaehlterBereich is { NurEigene: true }
                ? _alle.Where(e => e.IstEigene)
                : GewaehlterBereich?.Bereich is { } bereich
                    ? _alle.Where(e => e.Bereich == bereich)
                    : _alle;
        foreach (var e in basis.Where(
            e => worte.All(w => e.Suchtext.Contains(w, StringComparison.Ordinal))))
        {
            Vorlagen.Add(e);
        }
        var gleiche = bisher is null ? null
            : Vorlagen.FirstOrDefault(e => e.Vorlage.Id == bisher.Vorlage.Id);
        // Falls back to the first visible entry, or null when nothing passed the filter.
        GewaehlteVorlage = gleiche ?? Vorlagen.FirstOrDefault();
        // Both texts depend on the count of Vorlagen, which raises no property change of its own.
        OnPropertyChanged(nameof(VorlagenTitel));
        OnPropertyChanged(nameof(LeerText));
    }

    [RelayCommand]
    private void Neu(VorlageEintrag? eintrag)
    {
        // A null parameter falls back to the current selection; with neither, nothing happens.
        eintrag ??= GewaehlteVorlage;
        if (eintrag is not null)
            _haupt.NeuerBericht(eintrag.Vorlage);
    }

    [RelayCommand]
    private async Task MusterOeffnen() => await _haupt.MusterberichtOeffnenAsync();

    /// <summary>
    /// Same fallback order as BeispielOeffnen: parameter, selected example, then first example of
    /// the selected template.
    /// </summary>
    private bool KannBeispielOeffnen(BribeRio.FotoReport.Kern.Muster.Vorlagenbeispiel? b)
        => (b ?? GewaehltesBeispiel ?? GewaehlteVorlage?.Beispiele.FirstOrDefault()) is not null;

    [RelayCommand(CanExecute = nameof(KannBeispielOeffnen))]
    private async Task BeispielOeffnen(BribeRio.FotoReport.Kern.Muster.Vorlagenbeispiel? b)
    {
        var zuOeffnen = b ?? GewaehltesBeispiel ?? GewaehlteVorlage?.Beispiele.FirstOrDefault();
        if (zuOeffnen is not null)
            await _haupt.BeispielOeffnenAsync(zuOeffnen);
    }

    [RelayCommand]
    private void NeueVorlage() => _haupt.NeueVorlage();

    [RelayCommand]
    private void VorlageAnpassen(VorlageEintrag? e)
    {
        e ??= GewaehlteVorlage;
        if (e is not null)
            _haupt.VorlageBearbeiten(e.Vorlage);
    }

    [RelayCommand]
    private void VorlageKopieren(VorlageEintrag? e)
    {
        e ??= GewaehlteVorlage;
        if (e is not null)
            _haupt.VorlageKopieren(e.Vorlage);
    }

    /// <summary>
    /// Only own templates can be deleted, so the command is disabled for catalogue entries.
    /// </summary>
    private bool KannLoeschen(VorlageEintrag? e)
        => (e ?? GewaehlteVorlage)?.IstEigene == true;

    [RelayCommand(CanExecute = nameof(KannLoeschen))]
    private void VorlageLoeschen(VorlageEintrag? e)
    {
        e ??= GewaehlteVorlage;
        // Rechecked here because execution does not depend on CanExecute having been asked.
        if (e?.IstEigene == true)
            _haupt.VorlageLoeschen(e.Vorlage);
    }

    [RelayCommand]
    private void VorlageExportieren(VorlageEintrag? e)
    {
        e ??= GewaehlteVorlage;
        if (e is not null)
            _haupt.VorlageExportieren(e.Vorlage);
    }

    [ObservableProperty] private string suche = "";

    /// <summary>
    /// Every change of the search text refilters at once.
    /// </summary>
    partial void OnSucheChanged(string value) => Filtern();

    [ObservableProperty] private BereichEintrag? gewaehlterBereich;

    partial void OnGewaehlterBereichChanged(BereichEintrag? value)
    {
        Filtern();
        _haupt.NavMarkieren();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatBeispiele))]
    [NotifyPropertyChangedFor(nameof(KeineBeispiele))]
    [NotifyPropertyChangedFor(nameof(BeispielTitel))]
    [NotifyPropertyChangedFor(nameof(IstEigene))]
    [NotifyCanExecuteChangedFor(nameof(VorlageLoeschenCommand))]
    [NotifyCanExecuteChangedFor(nameof(BeispielOeffnenCommand))]
    private VorlageEintrag? gewaehlteVorlage;

    /// <summary>
    /// Beispiele is computed from the selection, so its change is raised by hand; resetting
    /// GewaehltesBeispiel also refreshes BeispielOeffnenCommand.
    /// </summary>
    partial void OnGewaehlteVorlageChanged(VorlageEintrag? value)
    {
        OnPropertyChanged(nameof(Beispiele));
        GewaehltesBeispiel = Beispiele.FirstOrDefault();
    }

    [NotifyCanExecuteChangedFor(nameof(BeispielOeffnenCommand))]
    [ObservableProperty] private BribeRio.FotoReport.Kern.Muster.Vorlagenbeispiel? gewaehltesBeispiel;

    /// <summary>Die fertigen Beispiele der gewählten Vorlage.</summary>
    public IReadOnlyList<BribeRio.FotoReport.Kern.Muster.Vorlagenbeispiel> Beispiele
        => GewaehlteVorlage?.Beispiele ?? [];

    public bool HatBeispiele => Beispiele.Count > 0;

    public bool KeineBeispiele => !HatBeispiele;

    /// <summary>
    /// HatBeispiele is only true when a template is selected, since Beispiele is empty otherwise,
    /// so the null-forgiving access holds.
    /// </summary>
    public string BeispielTitel => HatBeispiele
        ? $"Beispiele zu „{GewaehlteVorlage!.Name}“ ({Beispiele.Count})"
        : "Beispiele";

    public string VorlagenTitel
        => $"Vorlagen – {GewaehlterBereich?.Titel ?? "Alle Vorlagen"} ({Vorlagen.Count})";

    /// <summary>
    /// The search message wins over the area messages; the text is empty whenever at least one
    /// template is shown.
    /// </summary>
    public string LeerText => Vorlagen.Count == 0
        ? Suche.Trim().Length > 0
            ? "Keine Vorlage passt zu „" + Suche.Trim() + "“. Suche leeren oder links einen anderen Bereich wählen."
            : (GewaehlterBereich?.NurEigene == true
                ? "Noch keine eigene Vorlage. Oben „Neue Vorlage …“ wählen oder eine Vorlage des Katalogs mit „Vorlage anpassen …“ als eigene übernehmen."
                : "Keine Vorlage in diesem Bereich.")
        : "";

    /// <summary>
    /// The own count is appended only when there are any, giving for three own templates a suffix
    /// like " · 3 eigene".
    /// </summary>
    public string Katalogstand
        => $"Vorlagenkatalog {VorlagenKatalog.Standard.Stand} · {VorlagenKatalog.Standard.Vorlagen.Count} Vorlagen"
           + (_haupt.EigeneVorlagenListe.Count > 0 ? $" · {_haupt.EigeneVorlagenListe.Count} eigene" : "");

    public string StatusLinks => "Vorlage doppelklicken oder wählen und „Bericht anlegen“. Unten stehen fertige Beispiele der Vorlage; „Vorlage anpassen“ macht eine eigene daraus.";
    public string StatusMitte => Katalogstand;
    public string StatusRechts => Freigabe.Programmname;

    public bool IstEigene => GewaehlteVorlage?.IstEigene == true;

    public static string LayoutName(Layout l) => VorlagenKatalog.LayoutName(l);

    public StartVM(HauptVM haupt)
    {
        _haupt = haupt;
        VorlagenNeu();
    }

    /// <summary>Eigene Vorlagen und Katalog in einer Liste, Bereiche neu aufbauen.</summary>
    public void VorlagenNeu(string? waehle = null)
    {
        var katalog = VorlagenKatalog.Standard;
        var meine = _haupt.EigeneVorlagenListe;
        // Own templates are placed first, so they lead the unfiltered list.
        _alle = meine.Select(v => new VorlageEintrag(v))
            .Concat(katalog.Vorlagen.Select(v => new VorlageEintrag(v)))
            .ToList();
        // Remembered by title because the area entries are rebuilt below.
        var bisher = GewaehlterBereich?.Titel;
        Bereiche.Clear();
        Bereiche.Add(new BereichEintrag("Alle Vorlagen", null, false, _alle.Count));
        Bereiche.Add(new BereichEintrag("Häufig", null, true, VorlagenKatalog.Kernvorlagen.Count));
        Bereiche.Add(new BereichEintrag("Eigene Vorlagen", null, false, meine.Count, true));
        // Catalogue areas plus areas of own templates, without a second "Eigene Vorlagen" entry
        // and without duplicates; each count covers own and catalogue entries.
        foreach (var b in katalog.Bereiche
            .Concat(meine.Select(v => v.Bereich))
            .Where(b => b != "Eigene Vorlagen")
            .Distinct())
        {
            Bereiche.Add(new BereichEintrag(b, b, false, _alle.Count(e => e.Bereich == b)));
        }
        BereichEintrag gewaehlt;
        // A newly named own template switches the view to the own area unless the previous area
        // already shows it; otherwise the previous area is kept by title, or all templates if it
        // vanished.
        if (waehle is not null && meine.Any(v => v.Id == waehle)
            && bisher != "Alle Vorlagen" && bisher != "Eigene Vorlagen")
            gewaehlt = Bereiche[2];
        else
            gewaehlt = Bereiche.FirstOrDefault(b => b.Titel == bisher) ?? Bereiche[0];
        // BereichEintrag is a record: setting an equal new entry raises no change and would
        // leave the list built from the old templates, so it is filtered here instead.
        if (Equals(GewaehlterBereich, gewaehlt))
            Filtern();
        else
            GewaehlterBereich = gewaehlt;
        // The requested template is selected only if it passed the current filter.
        if (waehle is not null)
        {
            var passend = Vorlagen.FirstOrDefault(e => e.Vorlage.Id == waehle);
            if (passend is not null)
                GewaehlteVorlage = passend;
        }
        // The catalogue line includes the count of own templates, which may have changed.
        OnPropertyChanged(nameof(Katalogstand));
        OnPropertyChanged(nameof(StatusMitte));
    }
}
