/*
 * Holds the view models for the report preview. Seitenbild carries one rendered page with its size
 * in points and its display width, and places a highlight box, in display units, around a
 * Satzeintrag that lies on that page. VorschauAuswahl wraps the current selection, whose kind is
 * the Art string. Its setters write edits straight into the Punkt, Bild or Zuordnung objects,
 * raise change notification and then call AusgabeVM.VonHandGeaendert. IstPaarbild and
 * IstDeckblattbild are read from outside state, so Melden must be called to refresh them.
 */
using System;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.App.ViewModels;

/// <summary>Eine gerenderte Seite in Bildschirmauflösung.</summary>
public partial class Seitenbild : ObservableObject
{
    public Seitenbild(int nummer, BitmapSource bild, double ptBreite, double ptHoehe, double anzeigebreite)
    {
        Nummer = nummer;
        Bild = bild;
        PtBreite = ptBreite;
        PtHoehe = ptHoehe;
        Anzeigebreite = anzeigebreite;
    }

    public int Nummer { get; }
    public BitmapSource Bild { get; }
    public double PtBreite { get; }
    public double PtHoehe { get; }
    public double Anzeigebreite { get; }
    /// <summary>
    /// The display height keeps the page's aspect ratio. For example, a 595×842 pt page shown 400
    /// wide is 400·842/595 ≈ 566 high.
    /// </summary>
    public double Anzeigehoehe => Anzeigebreite * PtHoehe / PtBreite;

    [ObservableProperty] private bool markiert;
    [ObservableProperty] private double markeX;
    [ObservableProperty] private double markeY;
    [ObservableProperty] private double markeB;
    [ObservableProperty] private double markeH;

    /// <summary>Setzt die Markierung um den Satzeintrag, wenn er auf dieser Seite steht; sonst wird sie ausgeschaltet.</summary>
    public void Markiere(Satzeintrag? e)
    {
        // A null entry or an entry on another page only clears Markiert; the old box values stay
        // as they are.
        if (e is null || e.Seite != Nummer)
        {
            Markiert = false;
            return;
        }
        // s converts points to display units. The box is widened by 3 pt on every side, hence +6
        // on width and height. Only X and Y are clamped at 0, so the width is not shortened at the
        // page edge.
        double s = Anzeigebreite / PtBreite;
        MarkeX = Math.Max(0, (e.X - 3) * s);
        MarkeY = Math.Max(0, (e.Y - 3) * s);
        MarkeB = (e.Breite + 6) * s;
        MarkeH = (e.Hoehe + 6) * s;
        Markiert = true;
    }
}

/// <summary>Die Auswahl in der Vorschau: ein Bild, ein Punktkopf oder eine Lücke.</summary>
public class VorschauAuswahl : ObservableObject
{
    private readonly AusgabeVM _ausgabe;
    public VorschauAuswahl(AusgabeVM ausgabe, string art,
        Punkt? punkt, Bild? bild, Zuordnung? zuordnung, string rolle)
    {
        _ausgabe = ausgabe;
        Art = art;
        Punkt = punkt;
        Bild = bild;
        Zuordnung = zuordnung;
        Rolle = rolle;
    }

    public string Art { get; }
    public Punkt? Punkt { get; }
    public Bild? Bild { get; }
    public Zuordnung? Zuordnung { get; }
    public string Rolle { get; }

    public bool IstBild => Bild is not null && Zuordnung is not null;
    public bool HatPunkt => Punkt is not null;
    public bool HatBild => Bild is not null;

    /// <summary>
    /// Any Art other than the three named ones is shown as an image in a point.
    /// </summary>
    public string Titel => Art switch
    {
        "Deckblatt" => $"Deckblattbild {Bild?.Kennung}",
        "Punkt" => $"Punkt {Punkt?.Kennung} – {Punkt?.Titel}",
        "Luecke" => $"Fehlende Aufnahme „{Rolle}“ in {Punkt?.Kennung}",
        _ => $"{Bild?.Kennung} · {Rolle} in {Punkt?.Kennung}",
    };

    public string NeueSeiteText => Punkt is null ? "" : $"{Punkt.Kennung} beginnt auf neuer Seite";

    public bool IstPaarbild => _ausgabe.IstPaarbild(this);

    /// <summary>Die Größe des Bildes an dieser Stelle.</summary>
    public Bildgroesse Groesse
    {
        get => Zuordnung?.Groesse ?? default;
        set
        {
            // Changing nothing, or having no Zuordnung, neither notifies nor counts as a manual
            // change.
            if (Zuordnung is null || Zuordnung.Groesse == value) return;
            Zuordnung.Groesse = value;
            OnPropertyChanged();
            _ausgabe.VonHandGeaendert();
        }
    }

    /// <summary>Beginnt der Punkt, zu dem die Auswahl gehört, auf einer neuen Seite.</summary>
    public bool NeueSeite
    {
        get => Punkt?.NeueSeite ?? false;
        set
        {
            if (Punkt is null || Punkt.NeueSeite == value) return;
            Punkt.NeueSeite = value;
            OnPropertyChanged();
            _ausgabe.VonHandGeaendert();
        }
    }

    /// <summary>
    /// True when the project's design names this image's Id as the cover image.
    /// </summary>
    public bool IstDeckblattbild => Bild is not null && _ausgabe.Editor.Projekt.Gestaltung.DeckblattBild == Bild.Id;

    public string Unterschrift
    {
        get => Bild?.Kurztext ?? "";
        set
        {
            // Null is stored as an empty string, so setting null on an empty caption is a no-op.
            if (Bild is null || Bild.Kurztext == (value ?? "")) return;
            Bild.Kurztext = value ?? "";
            OnPropertyChanged();
            _ausgabe.VonHandGeaendert();
        }
    }

    /// <summary>Der Titel des Punktes, zu dem die Auswahl gehört.</summary>
    public string PunktTitel
    {
        get => Punkt?.Titel ?? "";
        set
        {
            if (Punkt is null || Punkt.Titel == (value ?? "")) return;
            Punkt.Titel = value ?? "";
            OnPropertyChanged();
            _ausgabe.VonHandGeaendert();
        }
    }

    /// <summary>Der Titel wird nur bei einem ausgewählten Punktkopf angeboten.</summary>
    public bool ZeigtPunktTitel => Art == "Punkt" && Punkt is not null;

    /// <summary>
    /// These two values depend on state outside this object, so they are re-announced here.
    /// </summary>
    public void Melden()
    {
        OnPropertyChanged(nameof(IstDeckblattbild));
        OnPropertyChanged(nameof(IstPaarbild));
    }
}
