/*
 * View models for one point in the points view. PunktVM builds one FeldVM per template field,
 * which reads and writes its value on the point by field key. It also builds one RolleVM per
 * template image role. RollenAktualisieren sorts the point's image assignments into those roles by
 * role key and then refreshes each role's flags. Any change to the assignments is passed to the
 * editor through StrukturGeaendert. Changes to Luecken and Begruendet drive the Stand text through
 * their generated change hooks.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;

using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Eine Bildrolle der Vorlage im Punkt: ihre Bilder und die Mitte für Fehlendes.</summary>
public partial class RolleVM(PunktVM punkt, Bildrolle rolle) : ObservableObject
{
    private readonly PunktVM _punkt = punkt;
    public ObservableCollection<BildVM> Bilder { get; } = [];

    public Bildrolle Rolle { get; } = rolle;
    public PunktVM Punkt => _punkt;
    public string Bezeichnung => Rolle.Bezeichnung;
    public string Hinweis => Rolle.Hinweis;
    public bool HatHinweis => Rolle.Hinweis.Length > 0;

    /// <summary>
    /// Benoetigt of 0 or 1 shows plain "Pflicht"; a Benoetigt of 3 shows "Pflicht · 3 Aufnahmen".
    /// </summary>
    public string Art => !Rolle.Pflicht
        ? "optional"
        : Rolle.Benoetigt <= 1
        ? "Pflicht"
        : $"Pflicht · {Rolle.Benoetigt} Aufnahmen";

    public bool Pflicht => Rolle.Pflicht;
    /// <summary>Eine Pflichtrolle ohne ihr Bild: der Rand färbt sich rot, damit sie auffällt.</summary>
    public bool Fehlt => Rolle.Pflicht && Bilder.Count < Rolle.Benoetigt;

    public bool Leer => Bilder.Count == 0;

    /// <summary>Kommt eine Pflicht-Aufnahme nicht zustande, wird der Grund am Punkt vermerkt.</summary>
    public string FehlGrund
    {
        // The reason is stored on the underlying point under the role key, so it stays with the
        // point and not with this view model.
        get => _punkt.Punkt.FehlGrund(Rolle.Schluessel);
        set { _punkt.Punkt.SetzeFehlGrund(Rolle.Schluessel, value); OnPropertyChanged(nameof(FehlGrund)); }
    }

    /// <summary>
    /// Fehlt and Leer derive from Bilder, whose count changes raise no notification for them, so
    /// this must be called after Bilder is changed.
    /// </summary>
    public void Melden()
    {
        OnPropertyChanged(nameof(Fehlt));
        OnPropertyChanged(nameof(Leer));
        OnPropertyChanged(nameof(FehlGrund));
    }
}

/// <summary>Ein Punkt in der Punktesicht: bearbeitbare Felder, Lückenanzeige, Rand zum Bild hin.</summary>
public partial class PunktVM : ObservableObject
{
    private readonly EditorVM _editor;

    public PunktVM(EditorVM editor, Punkt punkt)
    {
        _editor = editor;
        Punkt = punkt;
        Felder = editor.Projekt.Vorlage.Felder
            .Select(f => new FeldVM(f, () => punkt.Wert(f.Schluessel), w => punkt.SetzeWert(f.Schluessel, w)))
            .ToList();
        Rollen = new ObservableCollection<RolleVM>(editor.Projekt.Vorlage.Rollen
            .Select(r => new RolleVM(this, r)));
        // Each add or remove of an assignment reports this point to the editor; the role lists are
        // not rebuilt here.
        punkt.Zuordnungen.CollectionChanged += (_, _) => editor.StrukturGeaendert(this);
        punkt.PropertyChanged += (_, e) =>
        {
            // Anzeige derives from the title, so a title change raises both properties.
            if (e.PropertyName == nameof(Punkt.Titel)) OnPropertyChanged(nameof(Titel));
            if (e.PropertyName == nameof(Punkt.Titel)) OnPropertyChanged(nameof(Anzeige));
            if (e.PropertyName == nameof(Punkt.NeueSeite)) OnPropertyChanged(nameof(NeueSeite));
        };
        // Fills the roles once at construction so they reflect the assignments the point already
        // has.
        RollenAktualisieren();
    }

    public Punkt Punkt { get; }
    public string Kennung => Punkt.Kennung;
    /// <summary>Spaltenzahl für die Bildrollen, höchstens drei.</summary>
    public int RollenSpalten => Math.Clamp(Rollen.Count, 1, 3);

    /// <summary>Die Nummer des Punkts, zweistellig.</summary>
    public string Nummer => Punkt.Nummer.ToString("00", System.Globalization.CultureInfo.InvariantCulture);
    public IReadOnlyList<FeldVM> Felder { get; }
    public ObservableCollection<RolleVM> Rollen { get; }

    public string Titel { get => Punkt.Titel; set => Punkt.Titel = value; }
    /// <summary>Die Bezeichnung, die das Feldnotizbuch zeigt.</summary>
    public string Anzeige => Punkt.Titel.Length > 0 ? Punkt.Titel : "Ohne Bezeichnung";

    public string InterneNotiz { get => Punkt.InterneNotiz; set => Punkt.InterneNotiz = value; }
    public bool Freigegeben { get => Punkt.Freigegeben; set { Punkt.Freigegeben = value; OnPropertyChanged(nameof(Freigegeben)); } }
    public bool NeueSeite { get => Punkt.NeueSeite; set { Punkt.NeueSeite = value; OnPropertyChanged(nameof(NeueSeite)); } }

    [ObservableProperty]
    private int luecken;

    [ObservableProperty]
    private int begruendet;

    /// <summary>
    /// With 0 gaps this shows "vollständig"; 2 gaps with 2 justified show "2 begründet"; otherwise
    /// 1 gives "1 Lücke" and 3 gives "3 Lücken".
    /// </summary>
    public string Stand => Luecken == 0 ? "vollständig"
        : Luecken == Begruendet ? $"{Luecken} begründet"
        : $"{Luecken} {(Luecken == 1 ? "Lücke" : "Lücken")}";
    public bool IstVollstaendig => Luecken == 0;
    /// <summary>
    /// Counts every assignment, including those whose image resolves to no BildVM.
    /// </summary>
    public int Bildzahl => Punkt.Zuordnungen.Count;

    public void RollenAktualisieren()
    {
        foreach (var rolle in Rollen)
        {
            // OfType drops assignments whose image id yields no BildVM from the editor.
            var bilder = Punkt.Zuordnungen.Where(z => z.Rolle == rolle.Rolle.Schluessel)
                .Select(z => _editor.BildVon(z.BildId)).OfType<BildVM>().ToList();
            // The list is rebuilt only when membership or order differs, which avoids needless
            // collection notifications.
            if (!bilder.SequenceEqual(rolle.Bilder))
            {
                rolle.Bilder.Clear();
                foreach (var b in bilder) rolle.Bilder.Add(b);
            }
            // Runs even when the images are unchanged, so that FehlGrund and the flags still
            // refresh.
            rolle.Melden();
        }
        OnPropertyChanged(nameof(Bildzahl));
    }

    /// <summary>
    /// Stand and IstVollstaendig derive from Luecken, so they are raised again whenever it changes.
    /// </summary>
    partial void OnLueckenChanged(int value)
    {
        OnPropertyChanged(nameof(Stand));
        OnPropertyChanged(nameof(IstVollstaendig));
    }

    partial void OnBegruendetChanged(int value)
    {
        OnPropertyChanged(nameof(Stand));
    }
}
