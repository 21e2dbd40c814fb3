/*
 * Builds ready-made sample inspection-report projects for building and property trades.
 * BauUndImmobilie lists each sample with an id, a type key, a title, a summary, two counts and a
 * builder method; the builders are only referenced there and are not run. Each builder takes a
 * folder and creates an Aufbau for it. It then registers its photos, adds report points with
 * key/value fields, and links whole photos and cropped details to those points. Last, it returns
 * what Fertig yields. Later calls address photos by their position in the result of Fotos, so the
 * order of the Foto arguments fixes every index used afterwards.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Fertige Prüfbericht-Vorlagen für Bau-, Immobilien- und Werkstattbetriebe, die als Muster
/// ausgeliefert werden. Jede Vorlage ist ein Projekt mit den Elementen ihres Berichtstyps;
/// sie wird mit einem fiktiven Fall befüllt. Gelesen werden die Vorlagen über <see cref="Alle"/>.
/// </summary>
public static partial class Vorlagenbeispiele
{
    /// <summary>
    /// These are fictional party names shared by the templates. They serve both as the parties
    /// handed to Aufbau and as values of the zustandiger field, and each string carries the suffix
    /// (fiktiv) wherever it ends up.
    /// </summary>
    private const string Haustechnik = "Haustechnik Muster GmbH (fiktiv)";
    private const string Elektro = "Elektro Beispiel GmbH (fiktiv)";
    private const string Kanalbetrieb = "Kanalservice Muster GmbH (fiktiv)";
    private const string Werkstatt = "Werkstatt Muster KG (fiktiv)";
    private const string Grosshandel = "Großhandel Muster GmbH (fiktiv)";
    private const string Baufirma = "Bau Muster GmbH (fiktiv)";
    private const string Hausverwaltung = "Hausverwaltung Muster (fiktiv)";
    private const string Gebaeudeservice = "Gebäudeservice Muster GmbH (fiktiv)";
    private const string Maler = "Malerbetrieb Beispiel (fiktiv)";
    private const string Fliesenleger = "Fliesen Muster (fiktiv)";
    private const string Musterkunde = "Musterkunde GmbH (fiktiv)";
    private const string Eigentuemergemeinschaft = "Eigentümergemeinschaft Musterweg 8 (fiktiv)";
    private const string Eigentuemer = "Eigentümer Muster (fiktiv)";
    private const string Gemeinde = "Gemeinde Musterstadt, Tiefbau (fiktiv)";

    /// <summary>
    /// The fifteen entries pass their builders as method groups, so no project is built while this
    /// list is created. For every builder in this file, the two numbers match the count of Punkt
    /// calls and of Foto objects. MaengelWohnung makes three points from two photos, and
    /// BaufortschrittRohbau makes one point from two photos. If a builder gains or loses a point or
    /// a photo, its pair no longer matches.
    /// </summary>
    private static IEnumerable<Vorlagenbeispiel> BauUndImmobilie() =>
    [
        Beispiel("maengel-wohnung", "maengel", "Mängelbegehung Wohnung 3", "Drei offene Mängel mit Ort, Zuständigem und Zieltermin; eine Badübersicht dient zwei Punkten.", 3, 2, MaengelWohnung),
        Beispiel("maengel-aussenanlage", "maengel", "Mängelbegehung Außenanlage", "Pfütze auf dem Pflaster und Fassadenriss mit gerissenen Gipsmarken, je mit Detailausschnitt; die Ursache des Risses bleibt offen.", 2, 2, MaengelAussenanlage),
        Beispiel("maengel-buero", "maengel", "Abnahmebegehung Büro 1. OG", "Zwei offene Punkte mit Detailausschnitt; beim Wasserfleck ist der nicht angesehene Raum über der Decke benannt.", 2, 2, MaengelBuero),
        Beispiel("baufortschritt-rohbau", "baufortschritt", "Baufortschritt Rohbau KW 49", "Baugrube aus fast gleicher Richtung wie in der Vorwoche, mit Ausschnitt der verlegten Bewehrung.", 1, 2, BaufortschrittRohbau),
        Beispiel("baufortschritt-innenausbau", "baufortschritt", "Baufortschritt Innenausbau Wohnung 4", "Unterverteilung eine Woche nach dem Setzen, mit offenem Punkt zu Abdeckung und Prüfung.", 1, 2, BaufortschrittInnenausbau),
        Beispiel("verdeckt-vorwand-bad", "verdeckt", "Vorwand im Bad vor dem Beplanken", "Steigleitungen und Anschlüsse hinter dem neuen Ständerwerk, Türöffnung als Bezug; ohne Maßstab im Bild, darum ohne Maße.", 1, 2, VerdecktVorwand),
        Beispiel("verdeckt-elektro-trennwand", "verdeckt", "Elektroleitungen in der Trennwand", "Dosenöffnungen und Leitungsschlitze vor dem Verputzen, mit Türzarge als Bezug und Aufnahmerichtung; Höhen ausdrücklich nicht gemessen.", 1, 2, VerdecktElektro),
        Beispiel("objektuebergabe-wohnung", "objektuebergabe", "Wohnungsübergabe beim Auszug", "Drei Räume, übergebene Schlüssel, zurückgelassene Möbel und ausdrücklich ungeprüfte Bereiche.", 3, 4, ObjektuebergabeWohnung),
        Beispiel("objektuebergabe-buero", "objektuebergabe", "Übergabe Büroetage an Mieter", "Großraum mit offenem Punkt aus der Abnahme und Besprechungsecke mit ungeprüftem Bildschirm.", 2, 2, ObjektuebergabeBuero),
        Beispiel("zaehler-strom-keller", "zaehler", "Zählerablesung Strom im Keller", "Neuer Zähler im Zählerschrank mit Anfangsstand, Zählernummer und Ablesezeit; der zweite Zählerplatz ist noch leer.", 1, 2, ZaehlerStrom),
        Beispiel("zaehler-wasser-schacht", "zaehler", "Zählerablesung Wasser im Schacht", "Wasserzähler im Schacht mit Rollenzählwerk; schwarze und rote Rollen sind getrennt notiert, eine verdeckte Rolle ausdrücklich nicht.", 1, 2, ZaehlerWasser),
        Beispiel("nachkontrolle-riss", "nachkontrolle", "Nachkontrolle Riss mit Gipsmarke", "Frühere und aktuelle Ansicht einer Gipsmarke auf der Bodenplatte; bewertet wird nur der besichtigte Punkt.", 1, 2, NachkontrolleRiss),
        Beispiel("nachkontrolle-feuchte", "nachkontrolle", "Nachkontrolle Wasserflecken", "Wasserränder an einer Wand im Vergleich zur Erstaufnahme: unverändert, Feuchte noch nicht gemessen.", 1, 2, NachkontrolleFeuchte),
        Beispiel("leckage-aussenwand", "leckage", "Feuchte an der Außenwand", "Messstelle mit Messwert, Gerät und Bedingungen; der fehlende Vergleichswert ist benannt, die Vermutung als solche.", 1, 2, LeckageAussenwand),
        Beispiel("leckage-heizungskeller", "leckage", "Wasser am Boden im Heizungskeller", "Wasser auf dem ganzen Boden, Schläuche und abgeplatzter Putz; woher das Wasser kommt, bleibt ausdrücklich offen.", 1, 2, LeckageHeizungskeller),
    ];

    // --- Vorlagen ---

    private static (ProjektAblage Ablage, Projekt Projekt) MaengelWohnung(string ordner)
    {
        // The type key repeats the one given to Beispiel for this sample. Datum takes the month
        // first and then the day, as the captions of the progress reports confirm for their own
        // dates.
        var aufbau = new Aufbau(ordner, "maengel", "MB-2026-014", "Mängelbegehung Wohnung 3, 1. OG (fiktiv)", "AU-0814 (Muster)", Datum(11, 5), Baufirma, Eigentuemergemeinschaft, "Musterweg 8, Wohnung 3, 00000 Musterstadt (fiktiv)", "A. Beispiel");
        // Index 0 is the bath photo and index 1 the hallway photo; every later call picks them by
        // that position.
        var bilder = aufbau.Fotos(
            new Foto("MB014_01.jpg", "10:02", Echtfotos.Foto("bau/bad-fliese-gebrochen")),
            new Foto("MB014_02.jpg", "10:15", Echtfotos.Foto("bau/flur-wandfuss-feuchte")));

        // Each Punkt gets a heading plus key/value pairs. The status value joins the state and,
        // after a dash, the next step to take.
        var p1 = aufbau.Punkt("Bad, Bodenfliesen vor der Wanne",
            ("raum_oder_bauteil", "Bad, dunkle Bodenfliesen zwischen WC und Wanne, Mitte des Raums"),
            ("beobachtung", "Risse in mehreren dunklen Bodenfliesen, teils über die Fuge in die Nachbarfliese weiterlaufend; Rissbreite nicht gemessen."),
            ("zustandiger", Fliesenleger),
            ("zieltermin", "2026-12-04"),
            ("status", "offen – vor dem Austausch den Untergrund prüfen"));
        // The overview caption already names frame 1 and frame 2, one for each bath point, because
        // the same photo also serves p2.
        aufbau.Zu(p1, bilder[0], "ubersicht", "Bad, Blick von der Tür auf WC und Wanne; Rahmen 1 = Risse, Rahmen 2 = abgeplatzte Ecke");
        // All four values are fractions below 1, and the sums 0.30 + 0.50 = 0.80 and 0.45 + 0.40 =
        // 0.85 stay below 1 too. The same holds for every Rechteck in this file.
        var detail1 = aufbau.Detail(bilder[0], new Rechteck(0.30, 0.45, 0.50, 0.40), "Risse durch mehrere Bodenfliesen");
        // The caption reuses the detail's own Kurztext instead of a second string.
        aufbau.Zu(p1, detail1, "detail", detail1.Kurztext);

        var p2 = aufbau.Punkt("Bad, Bodenfliese an der Wanne",
            ("raum_oder_bauteil", "Bad, dunkle Bodenfliese an der gefliesten Wannenverkleidung, zweite Reihe von der Wand"),
            ("beobachtung", "An der Fliese ist eine Ecke abgeplatzt, die Bruchstelle liegt offen."),
            ("zustandiger", Fliesenleger),
            ("zieltermin", "2026-12-04"),
            ("status", "offen"));
        // This adds the bath overview to p2 directly as a new Zuordnung, with no caption and with
        // Bildgroesse.Automatisch. As a result, the same photo id is now linked from both p1 and
        // p2, which is the shared overview the Beispiel summary describes.
        p2.Zuordnungen.Add(new Zuordnung(bilder[0].Id, "ubersicht", Bildgroesse.Automatisch));
        // This is a separate crop of the same bath photo, so each point has its own detail while
        // both share one overview.
        var detail2 = aufbau.Detail(bilder[0], new Rechteck(0.58, 0.22, 0.34, 0.20), "Abgeplatzte Fliesenecke an der Wannenverkleidung");
        aufbau.Zu(p2, detail2, "detail", detail2.Kurztext);

        // The third point is the only one in this builder that uses the hallway photo. It is also
        // the only one whose zustandiger is a literal string rather than one of the constants.
        var p3 = aufbau.Punkt("Flur, Wandfuß an der Badtür",
            ("raum_oder_bauteil", "Flur, Wandecke neben der Badtür, Wandfuß"),
            ("beobachtung", "Dunkle, wolkige Verfärbung an der Wand über dem Boden. Sockelleiste abgenommen; am Wandfuß stecken zwei Elektroden eines Feuchtemessgeräts (Messung des Sachverständigen, Anzeige im Foto nicht lesbar)."),
            ("zustandiger", "Sachverständigenbüro Muster (fiktiv)"),
            ("zieltermin", "2026-11-12"),
            ("status", "offen – Messergebnis abwarten, danach Ursache klären"));
        aufbau.Zu(p3, bilder[1], "ubersicht", "Flur, Ecke neben der Badtür, Sockelleiste abgenommen");
        var detail3 = aufbau.Detail(bilder[1], new Rechteck(0.20, 0.08, 0.42, 0.26), "Verfärbung und Messelektroden am Wandfuß");
        aufbau.Zu(p3, detail3, "detail", detail3.Kurztext);

        // Fertig comes after all points and links exist, and its pair of storage and project is
        // returned unchanged.
        return aufbau.Fertig();
    }

    private static (ProjektAblage Ablage, Projekt Projekt) MaengelAussenanlage(string ordner)
    {
        // The client here is the Hausverwaltung constant, while the other two defect reports use
        // the owners' association and the sample customer.
        var aufbau = new Aufbau(ordner, "maengel", "MB-2026-019", "Mängelbegehung Außenanlage Haus 2 (fiktiv)", "AU-0819 (Muster)", Datum(11, 16), Baufirma, Hausverwaltung, "Musterring 5, Hof und Fassade Haus 2 (fiktiv)", "A. Beispiel");
        var bilder = aufbau.Fotos(
            new Foto("MB019_1.jpg", "09:20", Echtfotos.Foto("bau/pflaster-pfuetze")),
            new Foto("MB019_2.jpg", "09:31", Echtfotos.Foto("bau/fassadenriss")));

        // The status explains why the target lies later than in the other points: the work waits
        // until after the frost period.
        var p1 = aufbau.Punkt("Hof, Pflaster an der Zufahrt",
            ("raum_oder_bauteil", "Hof Haus 2, Verbundpflaster an der Zufahrt zu den Stellplätzen"),
            ("beobachtung", "Nach Regen steht auf dem Pflaster eine große Pfütze, das Wasser läuft nicht ab. Größe und Tiefe der Mulde nicht gemessen."),
            ("zustandiger", "Garten- und Wegebau Muster (fiktiv)"),
            ("zieltermin", "2027-03-31"),
            ("status", "offen – Ausführung nach der Frostperiode"));
        aufbau.Zu(p1, bilder[0], "ubersicht", "Pflaster mit stehendem Wasser nach Regen");
        var detail1 = aufbau.Detail(bilder[0], new Rechteck(0.50, 0.38, 0.45, 0.35), "Rand der Pfütze auf dem Verbundpflaster");
        aufbau.Zu(p1, detail1, "detail", detail1.Kurztext);

        // The observation deliberately gives no cause, in line with the summary saying the cause
        // of the crack stays open.
        var p2 = aufbau.Punkt("Hoffassade, Riss über der Öffnung links",
            ("raum_oder_bauteil", "Hoffassade Haus 2, Erdgeschoss, Außenputz über der linken Öffnung mit Klinkerumrandung"),
            ("beobachtung", "Breiter Riss im Außenputz vom Klinkersturz senkrecht nach oben bis über den Bildrand. Zwei Gipsmarken auf dem Riss sind durchgerissen, ein Rissmonitor ist gesetzt (nicht abgelesen). Klinker an der linken Ecke der Umrandung gebrochen; rechts läuft ein feiner Riss zur Umrandung. Eine Ursache ist aus den Aufnahmen nicht ablesbar."),
            ("zustandiger", "Tragwerksplanung Muster (fiktiv)"),
            ("zieltermin", "2026-12-18"),
            ("status", "offen – Rissmonitor ablesen, Tragwerksplaner hinzuziehen"));
        // The caption's (Kreis) and the words feiner Riss refer to the marks added on the next
        // line.
        aufbau.Zu(p2, bilder[1], "ubersicht", "Hoffassade: Riss vom Sturz nach oben, Klinkerecke gebrochen (Kreis), feiner Riss rechts");
        // These marks are added to the facade photo after it is linked to p2. They are a red
        // circle from (0.21, 0.71) to (0.38, 0.90), a red arrow whose two y values are both 0.50,
        // running from 0.64 to 0.83, and a red label at (0.50, 0.42).
        Markiere(bilder[1], Kreis(0.21, 0.71, 0.38, 0.90, Markierungsfarbe.Rot), Pfeil(0.64, 0.50, 0.83, 0.50, Markierungsfarbe.Rot), Beschriftung(0.50, 0.42, "feiner Riss", Markierungsfarbe.Rot));
        var detail2 = aufbau.Detail(bilder[1], new Rechteck(0.26, 0.06, 0.21, 0.30), "Gipsmarke durchgerissen, darunter der Rissmonitor");
        aufbau.Zu(p2, detail2, "detail", detail2.Kurztext);

        // Two points with one overview and one detail each give the counts 2 and 2 listed for this
        // sample.
        return aufbau.Fertig();
    }

    private static (ProjektAblage Ablage, Projekt Projekt) MaengelBuero(string ordner)
    {
        // Datum(12, 3) is the latest date of the three defect reports in this file.
        var aufbau = new Aufbau(ordner, "maengel", "MB-2026-023", "Abnahmebegehung Büro 1. OG (fiktiv)", "AU-0823 (Muster)", Datum(12, 3), Baufirma, Musterkunde, "Beispielplatz 4, 1. OG (fiktiv)", "A. Beispiel");
        var bilder = aufbau.Fotos(
            new Foto("MB023_1.jpg", "14:00", Echtfotos.Foto("bau/buero-boxen")),
            new Foto("MB023_2.jpg", "14:12", Echtfotos.Foto("bau/decke-wasserfleck")));

        // Both points of this acceptance walk share a target date but name different responsible
        // firms: Elektro for the hanging cables and Haustechnik for the ceiling stain.
        var p1 = aufbau.Punkt("Großraum 1.04, Zuleitungen der Besprechungsboxen",
            ("raum_oder_bauteil", "Großraum 1.04, Besprechungsboxen in der Raummitte, Zuleitungen von der Decke"),
            ("beobachtung", "Die Zuleitungen kommen in grauen Schutzschläuchen aus der Decke und hängen in Bögen frei auf die Dächer der Boxen; sie sind weder abgehängt noch in einem Kanal geführt."),
            ("zustandiger", Elektro),
            ("zieltermin", "2026-12-10"),
            ("status", "offen – Leitungsführung mit dem Mieter abstimmen"));
        aufbau.Zu(p1, bilder[0], "ubersicht", "Großraum 1.04, Besprechungsboxen von der Fensterseite");
        var detail1 = aufbau.Detail(bilder[0], new Rechteck(0.26, 0.10, 0.46, 0.26), "Frei hängende Zuleitungen über den Boxen");
        aufbau.Zu(p1, detail1, "detail", detail1.Kurztext);

        // The observation records that the panel was not lifted, which is the unseen space above
        // the ceiling mentioned in the summary.
        var p2 = aufbau.Punkt("WC 1.09, Deckenplatte",
            ("raum_oder_bauteil", "WC 1.09, abgehängte Decke über der Wand gegenüber der Tür"),
            ("beobachtung", "Eine Deckenplatte hat einen großen braunen Wasserfleck mit dunklem, rissigem Rand; die Nachbarplatten sind ohne Fleck. Die Platte wurde nicht angehoben, der Raum über der Decke nicht angesehen."),
            ("zustandiger", Haustechnik),
            ("zieltermin", "2026-12-10"),
            ("status", "offen – Ursache über der Decke suchen, danach Platte tauschen"));
        aufbau.Zu(p2, bilder[1], "ubersicht", "WC 1.09, Blick zur Decke");
        var detail2 = aufbau.Detail(bilder[1], new Rechteck(0.32, 0.13, 0.36, 0.42), "Wasserfleck auf der Deckenplatte");
        aufbau.Zu(p2, detail2, "detail", detail2.Kurztext);

        // As in the other defect reports, every point ends up with exactly one overview and one
        // detail.
        return aufbau.Fertig();
    }

    private static (ProjektAblage Ablage, Projekt Projekt) BaufortschrittRohbau(string ordner)
    {
        // Progress reports use a different key set: bauabschnitt, berichtszeitraum,
        // ausgefuhrte_leistung and offener_punkt. The whole site is covered by a single point.
        var aufbau = new Aufbau(ordner, "baufortschritt", "BF-2026-049", "Baufortschritt Rohbau Haus C, KW 49 (fiktiv)", "AU-0949 (Muster)", Datum(12, 4), Baufirma, "Bauherr Muster (fiktiv)", "Musterstraße 5, 00000 Musterstadt (fiktiv)", "B. Muster");
        // The earlier photo comes first and carries its own Datum, one week before the report
        // date, while the current photo passes no date. So bilder[0] is last week's view and
        // bilder[1] the current one.
        var bilder = aufbau.Fotos(
            new Foto("BF_KW48.jpg", "15:30", Echtfotos.Foto("bau/baugrube-1"), Datum(11, 27)),
            new Foto("BF_KW49.jpg", "15:20", Echtfotos.Foto("bau/baugrube-2")));

        var p = aufbau.Punkt("Haus C, Baugrube vom Bauzaun an der Zufahrt",
            ("bauabschnitt", "Haus C, Baugrube und Gründung"),
            ("berichtszeitraum", "KW 49: 30.11. bis 04.12.2026"),
            ("ausgefuhrte_leistung", "Baugrube auf ganzer Fläche ausgehoben und Sohle abgezogen; im vorderen Teil Bewehrung für ein Fundament verlegt; Turmdrehkran rechts aufgestellt; rechte Böschung mit Planen abgedeckt."),
            ("offener_punkt", "Fundament erst nach Abnahme der Bewehrung betonieren (Termin offen); die Schachtringe am linken Rand liegen noch lose."));
        // The current view is linked first as standortansicht and the older one second as
        // vergleich_vorwoche, which is the reverse of their indices.
        aufbau.Zu(p, bilder[1], "standortansicht", "Stand am 04.12.2026, Blick vom Bauzaun an der Zufahrt");
        // The caption notes the slightly different camera position, since the two photos are meant
        // to be compared.
        aufbau.Zu(p, bilder[0], "vergleich_vorwoche", "Stand am 27.11.2026 aus fast gleicher Richtung, etwas näher am Zaun: Aushub der Gräben läuft");
        // The detail is cut from the current photo, not from the comparison photo.
        var detail = aufbau.Detail(bilder[1], new Rechteck(0.33, 0.58, 0.48, 0.22), "Bewehrung für das Fundament im vorderen Teil der Baugrube");
        aufbau.Zu(p, detail, "detail", detail.Kurztext);

        return aufbau.Fertig();
    }

    private static (ProjektAblage Ablage, Projekt Projekt) BaufortschrittInnenausbau(string ordner)
    {
        // Here Elektro is the contractor and Baufirma the client, the reverse of how Baufirma is
        // used in the other builders of this file.
        var aufbau = new Aufbau(ordner, "baufortschritt", "BF-2026-050", "Baufortschritt Innenausbau Wohnung 4, KW 48 (fiktiv)", "AU-0950 (Muster)", Datum(11, 27), Elektro, Baufirma, "Musterweg 8, Wohnung 4, Flur (fiktiv)", "M. Muster");
        // This follows the same pattern as BaufortschrittRohbau: last week's photo first, with
        // Datum(11, 20) seven days before the report's Datum(11, 27).
        var bilder = aufbau.Fotos(
            new Foto("UV_KW47.jpg", "16:00", Echtfotos.Foto("bau/verteiler-montiert"), Datum(11, 20)),
            new Foto("UV_KW48.jpg", "15:45", Echtfotos.Foto("bau/verteiler-angeschlossen")));

        // The offener_punkt field carries what the summary calls the open point on cover and
        // testing.
        var p = aufbau.Punkt("Wohnung 4, Unterverteilung im Flur",
            ("bauabschnitt", "Wohnung 4, Elektroinstallation: Unterverteilung im Flur"),
            ("berichtszeitraum", "KW 48: 23.11. bis 27.11.2026"),
            ("ausgefuhrte_leistung", "Alle Stromkreise aufgelegt: Leitungen von oben links und über die beiden Kabelkanäle unten eingeführt und an Schutzschaltern und Klemmen angeschlossen."),
            ("offener_punkt", "Anschluss an das Netz, Abdeckung und Beschriftung stehen noch aus; Messung und Prüfprotokoll folgen (Termin offen)."));
        // The link order matches the shell-construction report, with the current view first and
        // the previous week second.
        aufbau.Zu(p, bilder[1], "standortansicht", "Unterverteilung am 27.11.2026, Blick aus dem Flur");
        aufbau.Zu(p, bilder[0], "vergleich_vorwoche", "Am 20.11.2026: Verteiler gesetzt und innen verdrahtet, abgehende Leitungen noch nicht angeschlossen");
        // The crop comes from bilder[1], the photo with the connected circuits, which is the state
        // the ausgefuhrte_leistung field describes.
        var detail = aufbau.Detail(bilder[1], new Rechteck(0.30, 0.62, 0.42, 0.27), "Abgehende Leitungen an den Schutzschaltern und in den Kabelkanälen");
        aufbau.Zu(p, detail, "detail", detail.Kurztext);

        // One point with two photos gives the counts 1 and 2 listed for this sample.
        return aufbau.Fertig();
    }
}
