/*
 * Builds invented sample projects for spare parts, used goods and sewer cleaning, each as a pair
 * of ProjektAblage and Projekt. Each builder method follows the same order. It creates an Aufbau
 * for a folder with the header data, registers its photos with Fotos, and creates one Punkt with
 * key/value details. It then links photos or Detail crops to that Punkt with Zu, adds overlay
 * shapes with Markiere, and calls Fertig last to get the result. Kanalservice lists the sewer
 * examples, each pairing an id, a category, a title, a description and two counts with the builder
 * that fills a given folder.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Vorlagenbeispiele: fertig angelegte Beispielprojekte mit Fotos, Markierungen und Angaben.
/// Alle Aufträge, Adressen und Personen sind frei erfunden.
/// </summary>
public static partial class Vorlagenbeispiele
{
    /// <summary>Teileanfrage oder Teilebestellung zu einem beschädigten Ersatzteil.</summary>
    private static (ProjektAblage Ablage, Projekt Projekt) ErsatzteilZahnrad(string ordner)
    {
        // The arguments are the folder, category key, project number, title, order reference,
        // date, two parties, site and person; Datum(11, 11) gives only month and day. The category
        // key "ersatzteil" is the same as in ErsatzteilKugellager, so both spare-part examples
        // share one set of fields.
        var a = new Aufbau(ordner, "ersatzteil", "ET-2026-023", "Teileanfrage Kettenrad Förderband FB-600 (fiktiv)", "AU-0623 (Muster)", Datum(11, 11), Werkstatt, Musterkunde, "Werkstatt, Beispielweg 2 (fiktiv)", "N. Beispiel");

        // Fotos keeps the order of its arguments, so fotos[0] and fotos[1] below refer to these
        // entries in turn. Both come from the same source picture; the second passes a Rechteck to
        // show only part of it.
        var fotos = a.Fotos(
            new("ET023_1.jpg", "10:05", Echtfotos.Foto("handel/kettenrad-alt-neu")),
            new("ET023_2.jpg", "10:08", Echtfotos.Foto("handel/kettenrad-alt-neu",
                new Rechteck(0.50, 0.14, 0.47, 0.62))));

        // Each tuple is a field key and its text. The keys are written without umlauts and must
        // match in both spare-part examples. The size text says where each value came from, such
        // as counted, read off the scale or not measured.
        var teil = a.Punkt("Kettenrad Antriebswelle Förderband FB-600",
            ("maschine", "Förderband FB-600 (fiktiv), Antriebsstation"),
            ("herstellerangabe", "Am Kettenrad keine Herstellerangabe sichtbar; Typenschild des Antriebs unter der Schutzhaube, nicht abgelesen"),
            ("einbauposition", "Antriebswelle, Kettenrad außen auf der Abtriebsseite"),
            ("teilenummer", "Keine eingeschlagene oder aufgedruckte Nummer sichtbar"),
            ("masse_mit_einheit_und_quelle", "17 Zähne (gezählt). Außendurchmesser rund 74 mm, Aufnahme mit drei Mitnehmernasen, lichte Weite rund 33 mm (am Maßstab im Foto abgelesen, nicht gemessen); Breite nicht gemessen"));

        // Zu links a photo to the Punkt under a role key, with a caption and an optional longer
        // note. The note's "(Kreis)" refers to the red circle added just below, so the two must be
        // changed together.
        a.Zu(teil, fotos[0], "teilubersicht", "Verschlissenes Kettenrad (rechts) neben einem Neuteil, Maßstab in cm",
            "Die Zähne des ausgebauten Rads sind hakenförmig abgenutzt (Kreis); links ein Neuteil mit gleicher Zähnezahl zum Vergleich.");
        // Shape coordinates are fractions of the image. The circle spans 0.58 to 0.84 across and
        // 0.15 to 0.33 down. The label sits at y 0.07, just above the circle's top edge at 0.15.
        Markiere(fotos[0],
            Kreis(0.58, 0.15, 0.84, 0.33, Markierungsfarbe.Rot),
            Beschriftung(0.60, 0.07, "Zähne abgenutzt", Markierungsfarbe.Rot));
        // The cropped second photo is stored under the role "anschlussansicht". Its note backs up
        // the "teilenummer" and "herstellerangabe" fields of the Punkt.
        a.Zu(teil, fotos[1], "anschlussansicht", "Aufnahme mit drei Mitnehmernasen, Ablagerungen am Innenrand",
            "Keine Nummer und kein Herstellerzeichen auf der Stirnseite erkennbar.");

        // Fertig comes last, after every photo, link and marking has been added.
        return a.Fertig();
    }

    /// <summary>Teileanfrage oder Teilebestellung zu einem Lager. Das Typenschild ist ein
    /// Foto mit darüber gelegtem Text.</summary>
    private static (ProjektAblage Ablage, Projekt Projekt) ErsatzteilKugellager(string ordner)
    {
        // This uses the same "ersatzteil" category and field keys as the gear example, but a
        // different party (Haushaltstechnik) and person.
        var a = new Aufbau(ordner, "ersatzteil", "ET-2026-027", "Teileanfrage Lager Lüftermotor LM-90 (fiktiv)", "AU-0627 (Muster)", Datum(12, 2), Haustechnik, Musterkunde, "Werkstatt, Beispielweg 2 (fiktiv)", "J. Probe");

        // MitSchild lays the given text over the nameplate photo inside the given Rechteck, and
        // only the first element of its returned tuple is used. The type LM-90 and maker written
        // here must stay in line with the Punkt's "maschine" and "herstellerangabe" fields.
        var schild = Echtfotos.MitSchild("handel/motor-typenschild-grau", new Rechteck(0.155, 0.378, 0.82, 0.262), "MUSTERWERK (fiktiv) | Typ LM-90   230 V ~  0,37 kW | Nr. 0000-TEST-0905   1400 1/min", false, null).Item1;
        // There are three photos, so the indices run from 0 to 2. The third is the nameplate image
        // built above, not a file name lookup.
        var fotos = a.Fotos(
            new("ET027_1.jpg", "13:00", Echtfotos.Foto("handel/kugellager-ausgebaut")),
            new("ET027_2.jpg", "13:03", Echtfotos.Foto("handel/kugellager-ausgebaut", new Rechteck(0.30, 0.2, 0.42, 0.62))),
            new("ET027_3.jpg", "13:06", schild));

        // The "masse_mit_einheit_und_quelle" field gives three measured sizes to two decimals with
        // their method. The gear example instead gives rounded values read from a photo.
        var teil = a.Punkt("Kugellager A-Seite, Lüftermotor LM-90",
            ("maschine", "Lüftermotor LM-90 (fiktiv) im Lüftungsgerät LG-2"),
            ("herstellerangabe", "Musterwerk (fiktiv) laut Typenschild des Motors; am Lager kein Herstellerzeichen sichtbar"),
            ("einbauposition", "A-Seite (Antriebsseite), vorderes Lagerschild"),
            ("teilenummer", "Kein Aufdruck lesbar: Außenring zerkratzt; offene Bauform ohne Dichtscheiben"),
            ("masse_mit_einheit_und_quelle", "Außendurchmesser 47,00 mm, Bohrung 19,98 mm, Breite 14,02 mm (eigene Messung, digitaler Messschieber)"));

        // The note's "(Kreis)" matches the single red circle drawn on fotos[0] just below.
        a.Zu(teil, fotos[0], "teilubersicht", "Ausgebautes Lager, offene Bauform, Altfett im Käfig",
            "Altfett und Abrieb zwischen Kugeln und Käfig (Kreis); Außenring mit Kratzern, kein Aufdruck lesbar.");
        // The circle spans 0.27 to 0.43 across. That range falls inside the crop of fotos[1],
        // which starts at x 0.30 with width 0.42.
        Markiere(fotos[0], Kreis(0.27, 0.22, 0.43, 0.50, Markierungsfarbe.Rot));
        a.Zu(teil, fotos[1], "anschlussansicht", "Bohrung und Innenring");
        // The nameplate photo gets the role "typenschild", which the gear example lacks because
        // its nameplate was not read.
        a.Zu(teil, fotos[2], "typenschild", "Typenschild des Motors");

        return a.Fertig();
    }

    /// <summary>Annahmeprüfungsdokumentation: Gerät im geöffneten Koffer und Zubehör
    /// mit nummerierten Marken.</summary>
    private static (ProjektAblage Ablage, Projekt Projekt) GebrauchtwareBohrhammer(string ordner)
    {
        // Here the category key is "gebrauchtware", so the Punkt below uses a different set of
        // field keys from the spare-part examples.
        var a = new Aufbau(ordner, "gebrauchtware", "GW-2026-041", "Gebrauchter Bohrhammer BH-26 (fiktiv)", "AU-0741 (Muster)", Datum(11, 14), "Gebrauchtgeräte Muster (fiktiv)", "Gebrauchtgeräte Muster, Ankauf (fiktiv)", "Lager, Regal G 3 (fiktiv)", "T. Muster");

        // Both photos crop the same case picture. The second crop starts at y 0.47 with height
        // 0.45, so it covers the lower part where the accessories lie.
        var fotos = a.Fotos(
            new("GW041_1.jpg", "09:10", Echtfotos.Foto("handel/bohrhammer-koffer", new Rechteck(0.235, 0, 0.73, 0.96))),
            new("GW041_2.jpg", "09:14", Echtfotos.Foto("handel/bohrhammer-koffer", new Rechteck(0.25, 0.47, 0.71, 0.45))));

        // The Punkt title repeats the value of "artikel_id". The "geprufte_funktion" text
        // separates what was checked from what was not.
        var punkt = a.Punkt("Bohrhammer BH-26, Ankauf GW-0041",
            ("artikel", "Bohrhammer mit Koffer (Muster-Nr. BH-26)"),
            ("artikel_id", "GW-0041"),
            ("dokumentierter_zustand", "Sichtbarer Zustand: Gehäuse ohne Risse und ohne deutliche Kratzer; Kabel ohne sichtbare Beschädigung; Koffer mit Griff und Verschlüssen, ohne Bruch."),
            ("zubehor", "Koffer, Zusatzhandgriff, Tiefenanschlag, zweites Bohrfutter, Bedienungsanleitung"),
            ("geprufte_funktion", "Geprüft: Leerlauf in allen Betriebsarten 2 Minuten, Schalter und Drehzahl. Nicht geprüft: Bohren unter Last, elektrische Sicherheitsprüfung."));

        // The overall view links with the role "gesamtansicht" and has no extra note.
        a.Zu(punkt, fotos[0], "gesamtansicht", "Gesamtansicht im geöffneten Koffer");
        a.Zu(punkt, fotos[1], "zubehor", "Zubehör im Koffer: Zusatzhandgriff, Tiefenanschlag, zweites Bohrfutter",
            "Die Bedienungsanleitung liegt bei und ist nicht im Bild.");
        // Marke takes a position, a number and a colour. The three numbered marks match the count
        // of the three accessories named in the caption above; the manual, which is not in the
        // picture, gets no mark.
        Markiere(fotos[1],
            Marke(0.29, 0.46, 1, Markierungsfarbe.Rot),
            Marke(0.95, 0.30, 2, Markierungsfarbe.Rot),
            Marke(0.77, 0.80, 3, Markierungsfarbe.Rot));

        return a.Fertig();
    }

    /// <summary>Annahmeprüfungsdokumentation einer anderen Art: Gerät mit angesteckten
    /// Messleitungen, Detailausschnitt der Anzeige, Zubehör.</summary>
    private static (ProjektAblage Ablage, Projekt Projekt) GebrauchtwareMessgeraet(string ordner)
    {
        // This is the same "gebrauchtware" setup as the hammer drill example, with a new number,
        // date and shelf.
        var a = new Aufbau(ordner, "gebrauchtware", "GW-2026-046", "Gebrauchtes Messgerät MG-7 (fiktiv)", "AU-0746 (Muster)", Datum(12, 5), "Gebrauchtgeräte Muster (fiktiv)", "Gebrauchtgeräte Muster, Ankauf (fiktiv)", "Lager, Regal G 1 (fiktiv)", "T. Muster");

        // The second photo's crop starts at x 0.06 with width 0.55, so it covers the left part of
        // the source picture.
        var fotos = a.Fotos(
            new("GW046_1.jpg", "11:00", Echtfotos.Foto("handel/multimeter-messleitungen")),
            new("GW046_2.jpg", "11:05", Echtfotos.Foto("handel/multimeter-messleitungen", new Rechteck(0.06, 0.32, 0.55, 0.62))));

        // The "0.00" in "geprufte_funktion" must agree with the caption of the display crop made
        // below.
        var punkt = a.Punkt("Messgerät MG-7, Ankauf GW-0046",
            ("artikel", "Digitalmultimeter mit Messleitungen (Muster-Nr. MG-7)"),
            ("artikel_id", "GW-0046"),
            ("dokumentierter_zustand", "Sichtbarer Zustand: Gehäuse und Sichtfenster ohne sichtbare Kratzer oder Risse; Messleitungen mit Gummiband gebündelt, Isolierung ohne sichtbare Schäden."),
            ("zubehor", "2 Messleitungen; ohne Tasche und ohne Anleitung"),
            ("geprufte_funktion", "Geprüft: Einschalten und Hintergrundbeleuchtung; mit offenen Messleitungen zeigt die Anzeige 0.00. Nicht geprüft: Messung an einer Spannungsquelle, Widerstands- und Strommessung, Genauigkeit (keine Kalibrierung)."));

        a.Zu(punkt, fotos[0], "gesamtansicht", "Gesamtansicht mit angesteckten Messleitungen");
        // Detail makes a new image from a Rechteck of fotos[0] and keeps the given text as its
        // Kurztext. It has to be created before it can be passed to Zu.
        var anzeige = a.Detail(fotos[0], new Rechteck(0.62, 0.178, 0.22, 0.09), "Anzeige bei der Funktionsprüfung: 0.00, beleuchtet");
        // The crop's own Kurztext is reused as the caption, so the text is kept in one place only.
        a.Zu(punkt, anzeige, "gesamtansicht", anzeige.Kurztext);
        // The accessories photo is linked last, after the overall view and its crop.
        a.Zu(punkt, fotos[1], "zubehor", "Zwei Messleitungen mit Prüfspitzen");

        return a.Fertig();
    }

    // ------------------------------------------------------------------
    // Kanalservice-Abwasser
    // ------------------------------------------------------------------

    private static IEnumerable<Vorlagenbeispiel> Kanalservice() =>
    [
        Beispiel("kanalreinigung-musterstrasse", "kanalreinigung", "Kanalreinigung Musterstraße",
            "Der Musterbericht: drei Rohrstationen vor und nach der Reinigung, Hochdruckspülung am Schacht, Detailausschnitt und geschwärztes Kennzeichen.",
            3, 12, ordner => Musterprojekt.KanalAnlegen(Path.Combine(ordner, "projekt"), Path.Combine(ordner, "kamera"))),

        Beispiel("kanalreinigung-fett", "kanalreinigung", "Reinigung Grundleitung einer Gaststätte",
            "Fettablagerung an derselben Station vor und nach der Hochdruckspülung, mit Ausschnitt.",
            1, 2, KanalreinigungFett),

        Beispiel("kanalreinigung-wurzeln", "kanalreinigung", "Wurzelentfernung in Haltung H 7",
            "Wurzeleinwuchs vor und nach dem Schneiden; die versetzte Muffe bleibt als Restbefund stehen.",
            1, 2, KanalreinigungWurzeln),

        Beispiel("schacht-steigeisen", "schacht", "Schachtbesichtigung S 7, Steigeisen",
            "Geöffneter Schacht und Steigeisengang von unten; das verdrehte Steigeisen ist im Übersichtsbild markiert und im Ausschnitt vergrößert.",
            1, 2, SchachtSteigeisen),

        Beispiel("schacht-auflagering", "schacht", "Schachtbesichtigung S 12, abgesackte Abdeckung",
            "Mulde an der Schachtabdeckung, mit Richtlatte und Zollstock gemessen; der Auflagering ist als nicht eingesehen, eine Anwohnerangabe als solche gekennzeichnet.",
            1, 2, SchachtAuflagering),

        Beispiel("haltung-riss", "haltung", "Fotobeiblatt TV-Inspektion H 21",
            "Zwei Videostandbilder derselben Station mit Film und Timecode: Längsriss mit Detailausschnitt und die Sohle nach dem Kameraschwenk.",
            2, 2, HaltungRiss),

        Beispiel("haltung-anschluss-wurzeln", "haltung", "Fotobeiblatt TV-Inspektion H 5",
            "Querschnittsänderung und Wurzeleinwuchs mit Videobezug; Schätzungen und Unbekanntes sind als solche benannt.",
            2, 2, HaltungAnschlussWurzeln),

        Beispiel("anschluss-hausanschluss", "anschluss", "Anschlussdokumentation H 12, Anschluss A 3",
            "Zulauf im Endschacht mit Uhrlage, Fließrichtung und Nahaufnahme der Einbindung; die Zuordnung zum Gebäude ist nicht geprüft.",
            1, 2, AnschlussHausanschluss),

        Beispiel("anschluss-regenwasser", "anschluss", "Anschlussdokumentation Hofentwässerung",
            "Zulauf im Revisionsschacht mit Nahaufnahme der Rinne; das Anschlussziel ist als Vermutung angegeben.",
            1, 2, AnschlussRegenwasser),

        Beispiel("sanierung-kurzliner", "sanierung", "Kurzliner in Haltung H 24",
            "Riss und fertiger Liner an derselben Station (Kamerabilder), dazu das Tränken der Glasfasermatte; die Dichtheitsprüfung steht noch aus.",
            1, 3, SanierungKurzliner),

        Beispiel("sanierung-anschluss", "sanierung", "Anschlusssanierung in Haltung H 8",
            "Einragender Anschluss und eingebundenes Hutprofil an derselben Station (Kamerabilder), dazu der Kamerafahrwagen der Abnahmebefahrung.",
            1, 3, SanierungAnschluss),

        Beispiel("verstopfung-keller", "verstopfung", "Überfluteter Keller, Rückstauklappe blockiert",
            "Wasser im Keller und ein Zopf aus Feuchttüchern in der Rückstauklappe; die Prüfung von Hand ist von einer Funktionsprüfung unter Rückstau unterschieden.",
            1, 2, VerstopfungKeller),

        Beispiel("verstopfung-kueche", "verstopfung", "Verstopfter Bodenablauf in einer Gaststättenküche",
            "Notdiensteinsatz: stehendes Wasser im Bodenablauf, mit Fett zugesetzter Rohrbogen und geöffneter Fettfang; das Ergebnis ist als Sichtprüfung beschrieben.",
            1, 3, VerstopfungKueche),

        Beispiel("ortung-hausanschluss", "ortung", "Ortung Hausanschluss Musterstraße",
            "Lageskizze mit Ortungspunkt, Schacht im Gehweg und Hydrantenschild als Bezug; die Genauigkeit ist als unbekannt ausgewiesen.",
            1, 3, AusLayoutmuster(Musterlayouts.Plan)),

        Beispiel("ortung-hof", "ortung", "Ortung Grundleitung vor der Hofeinfahrt",
            "Rote Markierung im Gehwegpflaster neben Markierungen anderer Sparten, Maße zu Bordkante und Abdeckung im Übersichtsfoto; ohne Koordinaten.",
            1, 2, OrtungHof),
    ];

    /// <summary>
    /// This builder serves the "kanalreinigung-fett" entry, whose counts are 1 and 2, and it
    /// creates one Punkt and two Fotos.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) KanalreinigungFett(string ordner)
    {
        // Datum(11, 18) must agree with the "18.11.2026" stamps passed to Kanalrohr below.
        var a = new Aufbau(ordner, "kanalreinigung", "KR-2026-033", "Reinigung Grundleitung Gaststätte (fiktiv)", "AU-1533 (Muster)", Datum(11, 18), Kanalbetrieb, "Gaststätte Muster (fiktiv)", "Beispielplatz 4, Hof (fiktiv)", "M. Muster");

        // Kanalrohr draws a pipe image from a finding, a section label, a station in metres, a
        // time stamp and further values. Both images pass the same label and station, 6.20, so
        // they show the same spot before and after. The "Fett" and "Sauber" findings are the only
        // difference apart from time and counters.
        var fotos = a.Fotos(
            new("H3_0742.jpg", "07:42", Musterbilder.Kanalrohr(Kanalbefund.Fett, "H 3  S 1 > S 2", 6.20, "18.11.2026 07:42", 4101, "H3-01", 2.0)),
            new("H3_0915.jpg", "09:15", Musterbilder.Kanalrohr(Kanalbefund.Sauber, "H 3  S 1 > S 2", 6.20, "18.11.2026 09:15", 4102, "H3-02", 2.0)));

        // The station appears as "6,20 m" in the title and as "6.2" in "station_in_m". That field
        // uses a point as the decimal mark and no trailing zero, so a change of station must be
        // made in the title, in this field and in both Kanalrohr calls.
        var station = a.Punkt("Grundleitung H 3, Station 6,20 m",
            ("haltung", "H 3 (Grundleitung Küche)"),
            ("startschacht", "S 1 (Revisionsschacht im Hof)"),
            ("endschacht", "S 2 (Übergabeschacht)"),
            ("stationierungsnullpunkt", "Schachtmitte S 1"),
            ("fahrtrichtung", "In Fließrichtung (S 1 → S 2)"),
            ("station_in_m", "6.2"),
            ("ausgefuhrte_arbeit", "Hochdruckspülung mit Rotationsdüse, zwei Durchgänge; gelöstes Fett am Schacht S 2 abgesaugt."),
            ("restbefund", "An dieser Station ist keine Fettablagerung mehr sichtbar. Der Zustand der Rohrwand unter dem Fett ist nicht beurteilt."));

        // The roles "vorher" and "nachher" pair the two photos of the same station.
        a.Zu(station, fotos[0], "vorher", "Vor der Reinigung: Fett an beiden Rohrseiten",
            "An der Wasserlinie beidseitig Fettablagerungen.");
        // The crop starts at x 0.0 with width 0.36, which is the left third of the image and
        // matches "linken Rohrseite" in its text.
        var detail = a.Detail(fotos[0], new Rechteck(0.0, 0.4, 0.36, 0.34), "Ausschnitt: Fettablagerung an der linken Rohrseite");
        a.Zu(station, detail, "detail", detail.Kurztext);
        // The after photo is linked after the detail crop, giving the order before, detail, after.
        a.Zu(station, fotos[1], "nachher", "Nach der Reinigung, gleiche Station",
            "Die Rohrwand ist an dieser Station frei sichtbar.");

        return a.Fertig();
    }

    /// <summary>
    /// This builder serves the "kanalreinigung-wurzeln" entry with counts 1 and 2: one Punkt and
    /// two Fotos.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) KanalreinigungWurzeln(string ordner)
    {
        var a = new Aufbau(ordner, "kanalreinigung", "KR-2026-036", "Wurzelentfernung Haltung H 7 (fiktiv)", "AU-1536 (Muster)", Datum(11, 24), Kanalbetrieb, Hausverwaltung, "Musterring 5, Hof (fiktiv)", "M. Muster");

        // The findings "Wurzeln" and "WurzelnEntfernt" are shown at the same station, 23.10. The
        // time stamps 09:05 and 11:20 match the photo times and Datum(11, 24).
        var fotos = a.Fotos(
            new("H7_0905.jpg", "09:05", Musterbilder.Kanalrohr(Kanalbefund.Wurzeln, "H 7  S 7 > S 8", 23.10, "24.11.2026 09:05", 4111, "H7-01", 2.0)),
            new("H7_1120.jpg", "11:20", Musterbilder.Kanalrohr(Kanalbefund.WurzelnEntfernt, "H 7  S 7 > S 8", 23.10, "24.11.2026 11:20", 4112, "H7-03", 2.0)));

        // The "restbefund" field labels what is a visual finding and what is a guess, matching the
        // practice in the other examples.
        var station = a.Punkt("Haltung H 7, Station 23,10 m",
            ("haltung", "H 7"),
            ("startschacht", "S 7"),
            ("endschacht", "S 8"),
            ("stationierungsnullpunkt", "Schachtmitte S 7"),
            ("fahrtrichtung", "In Fließrichtung (S 7 → S 8)"),
            ("station_in_m", "23.1"),
            ("ausgefuhrte_arbeit", "Wurzeleinwuchs an der Muffe mit Kettenschleuder entfernt, anschließend gespült."),
            ("restbefund", "Die Muffe bei 23,10 m wirkt versetzt (Sichtbefund); einzelne Wurzelreste sind an der Muffe sichtbar. Ein erneuter Einwuchs ist zu erwarten (Vermutung) – Sanierung der Muffe prüfen."));

        a.Zu(station, fotos[0], "vorher", "Vor dem Schneiden: Wurzeleinwuchs an der Muffe");
        // A red circle spanning 0.30 to 0.70 across marks the root growth in the before photo.
        Markiere(fotos[0], Kreis(0.30, 0.12, 0.70, 0.46, Markierungsfarbe.Rot));
        a.Zu(station, fotos[1], "nachher", "Nach dem Schneiden, gleiche Station", "Muffe wirkt versetzt, einzelne Wurzelreste.");
        // The arrow runs from (0.30, 0.20) to (0.31, 0.36), almost straight down. Its label sits
        // at (0.20, 0.12), above the arrow's start, and repeats "Muffe versetzt" from the note.
        Markiere(fotos[1], Pfeil(0.30, 0.20, 0.31, 0.36, Markierungsfarbe.Rot), Beschriftung(0.20, 0.12, "Muffe versetzt", Markierungsfarbe.Rot));

        // The result is built only after both photos carry their markings.
        return a.Fertig();
    }
}
