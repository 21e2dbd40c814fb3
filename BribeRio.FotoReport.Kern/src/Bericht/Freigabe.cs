using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BribeRio.FotoReport.Kern.Bilder;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Die EINE Entscheidung, was in einem Bericht steht.
///
/// Diese Schicht kennt kein Format.
/// </summary>
public static class Freigabe
{
    /// <summary>
    /// Die Bezeichnung mit der Versionsnummer (Programmstand-Stempel).
    /// Aus der Assembly-Version: kein zweiter Ort, der gepflegt werden muss.
    /// </summary>
    public static string Programmname
    {
        get
        {
            var versionsText = typeof(Freigabe).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
            // A '+' and everything after it is SemVer build metadata, so "1.4.2+abc" becomes
            // "1.4.2". A '+' at position 0 is not cut, and without the attribute only the bare
            // program name remains.
            var plus = versionsText.IndexOf('+');
            if (plus > 0) versionsText = versionsText.Substring(0, plus);
            return "BribeRio FotoReport " + versionsText;
        }
    }

    /// Welche Punkte der Bericht überhaupt aufführt.
    public static IReadOnlyList<Punkt> PunkteFuer(Projekt p, Berichtsauftrag a) => a.Art switch
    {
        AusgabeArt.Intern => p.Punkte.ToList(),
        AusgabeArt.Kunde => p.Punkte.Where(x => x.Freigegeben).ToList(),
        _ => p.Punkte.Where(x =>
            x.Freigegeben && a.Auswahl != null && a.Auswahl.Contains(x.Id)).ToList(),
    };

    /// <summary>
    /// Weitergabe-Prüfung: sind alle Pflichtrollen der Punkte erfüllt, und können
    /// die Bilder auch tatsächlich ausgegeben werden?
    ///
    /// Ohne `zugriff` wird nicht geprüft, ob die Originaldateien vorhanden sind.
    /// </summary>
    public static Pruefergebnis Pruefe(Projekt p, Bildzugriff? zugriff, Berichtsauftrag a) =>
        Vollstaendigkeit.Pruefe(p, PunkteFuer(p, a), a.IstExtern,
            zugriff == null ? null : o => File.Exists(zugriff.Ablage.Pfad(o)));

    /// <summary>
    /// Alles, was für diesen Bericht nötig ist.
    ///
    /// Die Prüfung lässt sich mit <c>AlsUnvollstaendigBestaetigt</c> bestätigen — ein
    /// Bericht mit fehlenden Fotos ist eine Entscheidung, kein Versehen. Wo die Lücke ist,
    /// steht anschließend im Bericht.
    /// </summary>
    public static Berichtsinhalt Erstellen(Projekt p, Bildzugriff zugriff, Berichtsauftrag a,
        IProgress<(int fertig, int gesamt)>? fortschritt = null, CancellationToken abbruch = default)
    {
        var punkte = PunkteFuer(p, a);
        // An excerpt without a selection, or with only unreleased points, ends up here. Internal
        // and external reports with no points are still produced.
        if (a.Art == AusgabeArt.Auszug && punkte.Count == 0)
            throw new InvalidOperationException("Für den Auszug ist kein freigegebener Punkt ausgewählt.");

        // Here the access object is always present, so the check also requires the original files
        // on disk.
        var pruefung = Pruefe(p, zugriff, a);
        if (!pruefung.Vollstaendig && !a.AlsUnvollstaendigBestaetigt)
            throw new UnvollstaendigException(pruefung);

        var intern = a.Art == AusgabeArt.Intern;

        // Die Projektfelder kommen an den Anfang — sie sind die Antwort auf „worum geht es".
        var felder = new List<InhaltFeld>();
        foreach (var feld in p.Berichtsfelder)
        {
            // Titel, Berichtsnummer und Version werden gesondert übergeben.
            if (feld.Schluessel is "titel" or "berichtsnummer" or "version") continue;

            var wert = Feldwerte.Anzeige(feld.Typ, p.Berichtswert(feld.Schluessel));
            // Fields with an empty display value are left out entirely.
            if (wert.Length > 0) felder.Add(new InhaltFeld(feld.Bezeichnung, wert));
        }

        var gestaltung = p.Gestaltung.Kopie();
        var layout = p.Layout;

        // Welche Bilder kommen aufs Blatt — einmal ermittelt, auch die Zählung unten braucht sie.
        var masse = Seitenmasse.Fuer(gestaltung);

        // The visible images are determined once per point so that the progress total, the image
        // loop and the cover choice all see the same set. Example: points with 2, 0 and 4 images
        // plus a cover sheet give a total of 7.
        var sichtbar = punkte.ToDictionary(pu => pu.Id, pu => SichtbareZuordnungen(p, pu, a).ToList());
        var gesamt = sichtbar.Values.Sum(l => l.Count) + (gestaltung.Deckblatt ? 1 : 0);
        var fertig = 0;

        var punkteInhalt = new List<InhaltPunkt>();
        foreach (var pu in punkte)
        {
            abbruch.ThrowIfCancellationRequested();

            var punktfelder = p.Vorlage.Felder
                .Select(f => new InhaltFeld(f.Bezeichnung, Feldwerte.Anzeige(f.Typ, pu.Wert(f.Schluessel))))
                .Where(f => f.Wert.Length > 0)
                .ToList();

            // Jedes sichtbare Bild in seiner Reihenfolge; die Zellgröße entscheidet
            // `Satzmasse.Groesse`.
            var bilder = new List<InhaltBild>();
            // Numbering restarts for each point, so the cell size depends on the position within
            // the point.
            var reihenfolge = 0;
            foreach (var (bild, rolle, zuordnung) in sichtbar[pu.Id])
            {
                abbruch.ThrowIfCancellationRequested();
                var groesse = Satzmasse.Groesse(layout, reihenfolge++, gestaltung.BilderJeReihe, zuordnung.Groesse);
                bilder.Add(Bild(p, zugriff, a, bild, rolle, masse.Pixel(groesse, a.Profil), intern) with
                {
                    Groesse = groesse,
                    GroesseFest = zuordnung.Groesse != Bildgroesse.Automatisch,
                });
                // The progress report is advanced after each image, so it shows the number of
                // images already rendered.
                if (fortschritt != null) fortschritt.Report((++fertig, gesamt));
            }

            // Was an Pflichtbildern fehlt und wie es begründet ist.
            var fehlend = new List<InhaltFehlend>();
            // Counting runs against the visible images only, so hidden images, or unreleased ones
            // in the external report, are listed as missing. Example: 3 required and 1 visible
            // gives two missing entries. Roles are matched by their label, not by their key.
            foreach (var rolle in p.Vorlage.Rollen.Where(r => r.Pflicht))
                for (var zaehler = bilder.Count(x => x.Rolle == rolle.Bezeichnung); zaehler < rolle.Benoetigt; zaehler++)
                    fehlend.Add(new InhaltFehlend(rolle.Bezeichnung, pu.FehlGrund(rolle.Schluessel)));

            punkteInhalt.Add(new InhaltPunkt(
                pu.Kennung, pu.Nummer, pu.Titel,
                punktfelder,
                bilder, fehlend,
                pruefung.Von(pu.Id).Select(l =>
                    l.Text + (l.Begruendet ? " (Grund: " + l.Grund + ")" : "")).ToList(),
                // Interne Notizen stehen nur im internen Bericht.
                intern && pu.InterneNotiz.Length > 0 ? pu.InterneNotiz : null,
                // Nur der interne Bericht markiert Punkte, die nicht freigegeben sind.
                intern && !pu.Freigegeben) { NeueSeite = pu.NeueSeite });
        }

        // ---- Deckblatt --------------------------------------------------
        InhaltBild? deckblatt = null;
        if (gestaltung.Deckblatt)
        {
            var alle = punkte.SelectMany(pu => sichtbar[pu.Id]).ToList();
            // FirstOrDefault on a tuple yields a tuple whose Bild is null, so the check below
            // tests Bild rather than the tuple itself.
            var vorgabe = alle.FirstOrDefault(k => k.Bild.Id == gestaltung.DeckblattBild);
            // If the chosen cover image is not visible in this report, the first visible image of
            // the first point takes its place.
            if (vorgabe.Bild == null && alle.Count > 0) vorgabe = alle[0];

            if (vorgabe.Bild != null)
            {
                abbruch.ThrowIfCancellationRequested();
                deckblatt = Bild(p, zugriff, a, vorgabe.Bild, vorgabe.Rolle, masse.DeckblattPixel(a.Profil), intern)
                    with { Groesse = Zellgroesse.Ganz };        // es hat die ganze Seite
            }
            // The cover step is always counted when the cover sheet is enabled, even if no image
            // was found, so the progress still reaches the total.
            if (fortschritt != null) fortschritt.Report((++fertig, gesamt));
        }

        return new Berichtsinhalt(
            a.Art, a.ArtText, a.Profil.Name, p.Vorlage.Name, p.VorlagenStand, layout,
            p.Titel.Length > 0 ? p.Titel : p.Vorlage.Name,
            p.Berichtsnummer,
            p.Berichtswert("version"),
            felder, punkteInhalt,
            pruefung.Vollstaendig,
            pruefung.Luecken.Select(l => l.Volltext).ToList(),
            p.Vorlage.Abschlussfrage, p.AbschlussfrageBestaetigt,
            a.Firma.Kopie(), a.Zeitpunkt, Programmname, a.Profil.Dpi,
            a.Art == AusgabeArt.Auszug ? punkte.Select(x => x.Kennung).ToList() : null)
        { Gestaltung = gestaltung, Deckblattbild = deckblatt };
    }

    /// <summary>Wie <see cref="SichtbareZuordnungen"/> — aber ohne die Zuordnungen.</summary>
    public static IEnumerable<(Bild Bild, Bildrolle Rolle)> SichtbareBilder(Projekt p, Punkt pu, Berichtsauftrag a) =>
        SichtbareZuordnungen(p, pu, a).Select(x => (x.Bild, x.Rolle));

    /// <summary>
    /// Die Bilder eines Punktes, die der Bericht zeigt, in der Reihenfolge der Rollen.
    /// Ausgeblendete Bilder fehlen immer, im Externbericht auch die nicht freigegebenen.
    /// </summary>
    public static IEnumerable<(Bild Bild, Bildrolle Rolle, Zuordnung Zuordnung)> SichtbareZuordnungen(
        Projekt p, Punkt pu, Berichtsauftrag a)
    {
        // Im Plan-Layout stehen Skizzen und Pläne vorn.
        IEnumerable<Bildrolle> abfolge = p.Layout == Layout.Plan
            ? p.Vorlage.Rollen.OrderBy(r => r.Schluessel.Contains("skizze", StringComparison.Ordinal)
                                         || r.Schluessel.Contains("plan", StringComparison.Ordinal) ? 0 : 1)
            : p.Vorlage.Rollen.AsEnumerable();
        // OrderBy is stable, so sketch and plan roles, and all other roles, keep their template
        // order within their group.
        foreach (var rolle in abfolge)
        {
            foreach (var zuordnung in pu.Zuordnungen.Where(z => z.Rolle == rolle.Schluessel))
            {
                var b = p.Bild(zuordnung.BildId);
                // Assignments whose image no longer exists are skipped without a gap entry.
                if (b == null || b.Ausgeblendet) continue;
                if (a.IstExtern && !b.Freigegeben) continue;
                yield return (b, rolle, zuordnung);
            }
        }
    }

    private static InhaltBild Bild(Projekt p, Bildzugriff zugriff, Berichtsauftrag a,
        Bild b, Bildrolle rolle, int px, bool intern)
    {
        // One missing original aborts the whole report, not just this image.
        var original = p.Original(b.OriginalId)
            ?? throw new InvalidOperationException($"Zu {b.Kennung} fehlt das Original.");

        var ansicht = zugriff.AnsichtJpeg(p, b, px, a.Profil.Qualitaet);

        string? herkunft = null;
        string? herkunftKurz = null;
        // The origin is only given while the source image still exists in the project.
        if (b.QuelleBildId is { } q && p.Bild(q) is { } mutter)
        {
            // The number comes from the source image's first detail annotation that points to this
            // image.
            var nummer = mutter.Anmerkungen
                .FirstOrDefault(x => x.Art == AnmerkungsArt.Detail && x.ZielBildId == b.Id)?.Nummer;
            herkunft = nummer is { } n
                ? $"Ausschnitt {n} aus {mutter.Kennung}"
                : "Ausschnitt aus " + mutter.Kennung;
            herkunftKurz = nummer is { } n2 ? $"Ausschnitt {n2}" : "Ausschnitt";
        }

        InhaltNachweis? nachweis = null;
        // The import evidence is only in the internal report.
        if (intern)
        {
            nachweis = new InhaltNachweis(
                Dateiname: original.Dateiname,
                Importzeit: original.Importzeit.ToString("dd.MM.yyyy, HH:mm:ss", De),
                Kamerazeit: original.Kamerazeit is { } kzz
                    ? kzz.ToString("dd.MM.yyyy, HH:mm:ss", De) +
                      (original.KamerazeitVersatz is { } vv ? " (UTC" + vv + ")"
                                                            : " (Zeitzone unbekannt)")
                    : "keine",
                Kamera: original.Kamera ?? "",
                Sha256: original.Sha256,
                HatteOrtsdaten: original.HatOrtsdaten,
                OriginalUnveraendert: zugriff.Ablage.OriginalUnveraendert(original));
        }

        return new InhaltBild(
            Kennung: b.Kennung,
            Rolle: rolle.Bezeichnung,
            Zeit: Feldwerte.Zeitangabe(original, b),
            Kurztext: b.Kurztext,
            Langtext: b.Langtext,
            Jpeg: ansicht.Item1,
            Breite: ansicht.Item2,
            Hoehe: ansicht.Item3,
            Herkunft: herkunft,
            InterneNotiz: intern && b.InterneNotiz.Length > 0 ? b.InterneNotiz : null,
            Nachweis: nachweis,
            NichtFreigegeben: intern && !b.Freigegeben)
        { HerkunftKurz = herkunftKurz };
    }

    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");
}
