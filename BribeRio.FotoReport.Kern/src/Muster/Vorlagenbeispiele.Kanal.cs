/*
 * Builds eight fictitious sewer-network sample projects. There are two for each report kind, which
 * is passed as the second Aufbau argument: "schacht", "haltung", "anschluss" and "sanierung". Each
 * method works on its own Aufbau instance in the same order. It registers photos with a.Fotos,
 * whose returned array keeps the argument order, and creates one or more findings with a.Punkt
 * from key/value pairs. It then attaches photos or detail crops to a finding with a.Zu, giving a
 * role string and a caption, and Markiere adds shapes to a photo. a.Fertig returns the storage and
 * project pair, and a photo or finding has to exist before it can be attached.
 */
namespace BribeRio.FotoReport.Kern.Muster;

using BribeRio.FotoReport.Kern;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

// Kanal-Vorlagenbeispiele: je zwei Schachtbesichtigungen, Fotobeiblätter zu TV-Inspektionen,
// Anschlussbesichtigungen und Vorher-/Nachher-Dokumentationen von Sanierungen, jeweils mit Fotos,
// Anmerkungen und Detailausschnitten. Grundlage sind die Echtfotos (Motive kanal/...) und
// schematische Kanalrohr-Aufnahmen. Alles fiktiv.
public static partial class Vorlagenbeispiele
{
    /// <summary>
    /// Manhole sample with one finding and three linked images: both photos and a detail crop cut
    /// from the second photo.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) SchachtSteigeisen(string ordner)
    {
        // Only ordner comes from the caller; every other argument is fixed sample data, and the
        // last argument is the same in all eight methods.
        var a = new Aufbau(ordner, "schacht", "SB-2026-017", "Schachtbesichtigung S 7, Steigeisen (fiktiv)",
            "AU-1617 (Muster)", Datum(11, 24), Kanalbetrieb, Hausverwaltung,
            "Musterring 5, Zufahrt (fiktiv)", "M. Muster");

        // fotos[0] is the opened manhole and fotos[1] the step irons; the indexes used below
        // depend on this argument order.
        var fotos = a.Fotos(
            new Foto("S7_0840.jpg", "08:40", Echtfotos.Foto("kanal/schacht-geoeffnet")),
            new Foto("S7_0851.jpg", "08:51", Echtfotos.Foto("kanal/schacht-steigeisen")));

        // A "schacht" finding uses the keys schacht_id, bauteil, lagebeschreibung, beobachtung and
        // empfehlung, while the other kinds in this class use different key sets. Long values are
        // joined with + only to keep lines short.
        var punkt = a.Punkt("Schacht S 7, Steigeisengang",
            ("schacht_id", "S 7"),
            ("bauteil", "Steigeisengang im Schachthals (Steigbügel aus Guss)"),
            ("lagebeschreibung", "Die drei obersten Steigeisen unter der Abdeckung, im Schacht nach oben gesehen; betroffen ist das obere linke"),
            ("beobachtung", "Alle drei sichtbaren Steigeisen sind angerostet. Das obere linke steht " +
                            "gegenüber dem rechten um etwa 30 Grad verdreht (Sichtbefund, Winkel " +
                            "geschätzt). Ob es fest sitzt, wurde nicht geprüft. Der Schmutzfänger " +
                            "unter der Abdeckung war voll Laub und Schlamm."),
            ("empfehlung", "Verdrehtes Steigeisen prüfen und bei Bedarf erneuern; bis dahin nur mit " +
                           "Absturzsicherung einsteigen. Schmutzfänger leeren."));

        // The overview role goes to the second photo, so role order does not follow photo order.
        a.Zu(punkt, fotos[1], "ubersicht",
            "Im Schacht nach oben gesehen: Steigeisengang, das obere linke Steigeisen steht schräg");
        // Every marking and crop coordinate in this class lies between 0 and 1.
        Markiere(fotos[1],
            Kreis(0.20, 0.15, 0.44, 0.44, Markierungsfarbe.Rot));

        // The crop comes from the photo that was just marked. The next line reuses detail.Kurztext
        // as its caption, so the text is written only once.
        var detail = a.Detail(fotos[1], new Rechteck(0.18, 0.12, 0.42, 0.34),
            "Ausschnitt: verdrehtes Steigeisen neben einem gerade sitzenden");
        a.Zu(punkt, detail, "bauteildetail", detail.Kurztext);

        // This call passes a fourth string, an extra note, which the overview and detail links in
        // this method leave out.
        a.Zu(punkt, fotos[0], "umfeld",
            "Schacht S 7 geöffnet, Abdeckung mit Schmutzfänger daneben",
            "Der Schmutzfänger ist mit Laub und Schlamm gefüllt.");
        Markiere(fotos[0],
            Kreis(0.37, 0.20, 0.67, 0.50, Markierungsfarbe.Rot));

        return a.Fertig();
    }

    /// <summary>
    /// Second manhole sample, following the same steps as SchachtSteigeisen but for a sunken cover
    /// and its support ring.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) SchachtAuflagering(string ordner)
    {
        // Passes Gemeinde where SchachtSteigeisen passes Hausverwaltung; the other fixed arguments
        // keep the same positions.
        var a = new Aufbau(ordner, "schacht", "SB-2026-021", "Schachtbesichtigung S 12, Abdeckung (fiktiv)",
            "AU-1621 (Muster)", Datum(12, 2), Kanalbetrieb, Gemeinde,
            "Musterstraße, vor der Haltestelle (fiktiv)", "M. Muster");

        var fotos = a.Fotos(
            new Foto("S12_1000.jpg", "10:00", Echtfotos.Foto("kanal/abdeckung-abgesackt-haltestelle")),
            new Foto("S12_1004.jpg", "10:04", Echtfotos.Foto("kanal/abdeckung-abgesackt-richtlatte")));

        var punkt = a.Punkt("Schacht S 12, Abdeckung und Auflagering",
            ("schacht_id", "S 12"),
            ("bauteil", "Schachtabdeckung mit Auflagering, Anschluss an die Fahrbahn"),
            ("lagebeschreibung", "Fahrbahn vor der Bushaltestelle; Mulde am Rahmen der Abdeckung, " +
                                 "dort zwei mit Splitt verfüllte Löcher"),
            ("beobachtung", "Die Abdeckung liegt tiefer als die Fahrbahn, der Asphalt rings um den " +
                            "Rahmen ist abgesackt und gerissen. Unter der Richtlatte am Zollstock " +
                            "ca. 10 cm abgelesen. Auflagering und Konus nicht eingesehen (Schacht " +
                            "nicht geöffnet). Laut Anwohner fährt der Bus wegen der Mulde etwas " +
                            "weiter rechts an (nicht selbst beobachtet)."),
            ("empfehlung", "Abdeckung aufnehmen, Auflagering prüfen und erneuern, Abdeckung " +
                           "höhengleich neu setzen und den Asphalt anschließen; bis dahin die " +
                           "Verkehrssicherung prüfen lassen."));

        a.Zu(punkt, fotos[1], "ubersicht",
            "Abdeckung S 12 mit Richtlatte über der Mulde, Zollstock in der Mulde");
        // The label text "ca. 10 cm" repeats the reading in the beobachtung field, so both have to
        // change together if the value is edited.
        Markiere(fotos[1],
            Pfeil(0.78, 0.26, 0.625, 0.43, Markierungsfarbe.Rot),
            Beschriftung(0.66, 0.16, "ca. 10 cm", Markierungsfarbe.Rot));

        // Crop from the same marked photo, linked with "bauteildetail" as in the first manhole
        // sample.
        var detail = a.Detail(fotos[1], new Rechteck(0.46, 0.36, 0.34, 0.40),
            "Ausschnitt: Zollstock unter der Richtlatte, Risse und verfülltes Loch am Rahmen");
        a.Zu(punkt, detail, "bauteildetail", detail.Kurztext);

        // The surroundings photo again gets a caption plus a note, and then its own circle.
        a.Zu(punkt, fotos[0], "umfeld",
            "Einsatzstelle vor der Bushaltestelle, Abdeckung S 12 vorn links",
            "Am Rahmen zwei mit Splitt verfüllte Löcher.");
        Markiere(fotos[0],
            Kreis(0.40, 0.56, 0.64, 0.86, Markierungsfarbe.Rot));

        return a.Fertig();
    }

    /// <summary>
    /// CCTV photo sheet with two findings at the same station, 18.4. One covers the crack and one
    /// the invert, and they are told apart only by timecode and sichtbefund.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) HaltungRiss(string ordner)
    {
        var a = new Aufbau(ordner, "haltung", "TV-2026-041", "Fotobeiblatt TV-Inspektion H 21 (fiktiv)",
            "AU-1741 (Muster)", Datum(12, 2), Kanalbetrieb, Gemeinde,
            "Musterstraße, Haltung H 21 (fiktiv)", "M. Muster");

        // Both photos use one motif; the second passes a Rechteck where the first passes null. The
        // trailing strings hold the line label, the station in comma form and a timestamp whose
        // time matches the Foto time (10:14, 10:15).
        var fotos = a.Fotos(
            new Foto("H21-01_0612.jpg", "10:14", Echtfotos.Foto("kanal/rohr-laengsriss",
                null, "H 21  S 20 > S 21", "18,40 m", "02.12.2026 10:14")),
            new Foto("H21-01_0658.jpg", "10:15", Echtfotos.Foto("kanal/rohr-laengsriss",
                new Rechteck(0.4, 0.42, 0.6, 0.58), "H 21  S 20 > S 21", "18,40 m", "02.12.2026 10:15")));

        // station_in_m is written with a decimal point ("18.4"), while titles and photo strings
        // use "18,40 m". File names end in the timecode digits, for example H21-01_0612 for
        // 00:06:12, so these values have to be kept in step.
        var punkt = a.Punkt("H 21, Station 18,40 m: Längsriss",
            ("haltung", "H 21"), ("bezugsnullpunkt", "Schachtmitte S 20"), ("fahrtrichtung", "In Fließrichtung (S 20 → S 21)"),
            ("station_in_m", "18.4"), ("videobezeichnung", "H21-01"), ("timecode", "00:06:12"),
            ("sichtbefund", "Längsriss bei etwa 2 Uhr mit kleinen Ausbrüchen an den Rissufern, im Bild " +
                            "über mehrere Meter zu verfolgen (Schätzung). Bei etwa 10 Uhr eine gleich " +
                            "verlaufende Linie, aus dem Bild nicht sicher als Riss zu erkennen. Die " +
                            "Rissbreite ist aus dem Bild nicht bestimmbar."));
        // The crack finding gets the unmarked first still plus a crop from it.
        a.Zu(punkt, fotos[0], "videostandbild", "Standbild bei 00:06:12, Station 18,40 m");
        // The crop is cut from fotos[0], which has no markings, and is linked with the role
        // "detailausschnitt".
        var detail = a.Detail(fotos[0], new Rechteck(0.68, 0.06, 0.30, 0.26),
            "Ausschnitt: Längsriss bei 2 Uhr mit Ausbrüchen am Rissufer");
        a.Zu(punkt, detail, "detailausschnitt", detail.Kurztext);

        // Repeats the line, reference point, direction and station keys of the crack finding; only
        // the timecode changes, from 00:06:12 to 00:06:58.
        var sohle = a.Punkt("H 21, Station 18,40 m: Sohle",
            ("haltung", "H 21"), ("bezugsnullpunkt", "Schachtmitte S 20"), ("fahrtrichtung", "In Fließrichtung (S 20 → S 21)"),
            ("station_in_m", "18.4"), ("videobezeichnung", "H21-01"), ("timecode", "00:06:58"),
            ("sichtbefund", "Nach dem Schwenk auf die Sohle: offene Längsfuge oder Riss bei etwa 5 Uhr, " +
                            "darin Laub und kleine Steine. Daneben bei etwa 4 Uhr eine helle, erhabene " +
                            "Linie, vermutlich ausgesinterter Kalk an einem Riss (nicht geprüft)."));
        // Only this invert still gets a circle; the crack still stays unmarked.
        a.Zu(sohle, fotos[1], "videostandbild",
            "Standbild bei 00:06:58, Station 18,40 m, Kamera auf die Sohle geschwenkt");
        Markiere(fotos[1],
            Kreis(0.27, 0.38, 0.60, 0.88, Markierungsfarbe.Rot));

        return a.Fertig();
    }

    /// <summary>
    /// CCTV sheet for a brick sewer with two findings at different stations, 7.8 and 15.2, each
    /// linked to its own still.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) HaltungAnschlussWurzeln(string ordner)
    {
        var a = new Aufbau(ordner, "haltung", "TV-2026-045", "Fotobeiblatt TV-Inspektion H 5 (fiktiv)",
            "AU-1745 (Muster)", Datum(11, 26), Kanalbetrieb, Hausverwaltung,
            "Musterring 5, Haltung H 5 (fiktiv)", "M. Muster");

        // The station strings 7,80 m and 15,20 m match station_in_m of the two findings below, and
        // the times 13:02 and 13:06 match the Foto times.
        var fotos = a.Fotos(
            new Foto("H5-02_0241.jpg", "13:02", Echtfotos.Foto("kanal/mauerwerkskanal-uebergang",
                null, "H 5  S 9 > S 10", "7,80 m", "26.11.2026 13:02")),
            new Foto("H5-02_0455.jpg", "13:06", Echtfotos.Foto("kanal/mauerwerkskanal-wurzeln",
                null, "H 5  S 9 > S 10", "15,20 m", "26.11.2026 13:06")));

        // The sichtbefund states that the still was taken while approaching, while the station
        // refers to the transition itself.
        var uebergang = a.Punkt("H 5, Station 7,80 m: Querschnittsänderung",
            ("haltung", "H 5 (gemauert)"), ("bezugsnullpunkt", "Schachtmitte S 9"), ("fahrtrichtung", "In Fließrichtung (S 9 → S 10)"),
            ("station_in_m", "7.8"), ("videobezeichnung", "H5-02"), ("timecode", "00:02:41"),
            ("sichtbefund", "Übergang auf ein kleineres, ebenfalls gemauertes Profil mit umlaufendem Absatz. " +
                            "Standbild aus der Annäherung; die Station gilt für den Übergang. Höhe des " +
                            "Absatzes aus dem Bild nicht bestimmbar."));
        a.Zu(uebergang, fotos[0], "videostandbild", "Standbild bei 00:02:41: Übergang auf das kleinere Profil");
        Markiere(fotos[0],
            Kreis(0.36, 0.05, 0.82, 0.52, Markierungsfarbe.Rot));

        // Same line, reference and direction keys as the transition finding, with a later station
        // and timecode.
        var wurzeln = a.Punkt("H 5, Station 15,20 m: Wurzeleinwuchs",
            ("haltung", "H 5 (gemauert)"), ("bezugsnullpunkt", "Schachtmitte S 9"), ("fahrtrichtung", "In Fließrichtung (S 9 → S 10)"),
            ("station_in_m", "15.2"), ("videobezeichnung", "H5-02"), ("timecode", "00:04:55"),
            ("sichtbefund", "Einzelne dünne Wurzelfäden hängen am Übergang zum nächsten Abschnitt vom Scheitel " +
                            "bis etwa zur Rohrmitte herab (Schätzung aus dem Bild). Im Scheitel ist eine " +
                            "Leitung (Kabel oder Schlauch) geführt; Zweck und Eigentümer unbekannt."));
        a.Zu(wurzeln, fotos[1], "videostandbild",
            "Standbild bei 00:04:55: Wurzelfäden vor der Kamera, Leitung im Scheitel");
        // The arrow and label point at the line in the crown that the sichtbefund mentions. This
        // finding gets both the marked still and a crop from it.
        Markiere(fotos[1],
            Pfeil(0.36, 0.22, 0.30, 0.11, Markierungsfarbe.Rot),
            Beschriftung(0.38, 0.20, "Leitung im Scheitel", Markierungsfarbe.Rot));
        // The crop uses the role "detailausschnitt" as in HaltungRiss, while the manhole samples
        // use "bauteildetail".
        var detail = a.Detail(fotos[1], new Rechteck(0.40, 0.41, 0.25, 0.35),
            "Ausschnitt: Wurzelfäden am Übergang, dahinter Gegenlicht");
        a.Zu(wurzeln, detail, "detailausschnitt", detail.Kurztext);

        return a.Fertig();
    }

    /// <summary>
    /// Connection sample where connection A 3 enters manhole S 5. Station 41.8 is the distance from
    /// the S 4 centre to the S 5 centre, as the bezugsnullpunkt text states.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) AnschlussHausanschluss(string ordner)
    {
        var a = new Aufbau(ordner, "anschluss", "AD-2026-012",
            "Anschlussdokumentation H 12, Anschluss A 3 (fiktiv)",
            "AU-1812 (Muster)", Datum(12, 3), Kanalbetrieb, Hausverwaltung,
            "Musterstraße, Haltung H 12 (fiktiv)", "M. Muster");

        // Both photos use one motif; the second passes a Rechteck, and both file names share the
        // S5 prefix of the manhole.
        var fotos = a.Fotos(
            new Foto("S5_0851.jpg", "08:51", Echtfotos.Foto("kanal/schacht-zulauf-links")),
            new Foto("S5_0853.jpg", "08:53", Echtfotos.Foto("kanal/schacht-zulauf-links",
                new Rechteck(0.02, 0.18, 0.40, 0.56))));

        // This finding passes seven keys, including fahrtrichtung and uhrlage_bei_bekanntem_bezug,
        // which AnschlussRegenwasser does not pass.
        var punkt = a.Punkt("Anschluss A 3 im Schacht S 5",
            ("haltung", "H 12"),
            ("anschluss_id", "A 3 (Einbindung im Schacht S 5)"),
            ("station_in_m", "41.8"),
            ("bezugsnullpunkt", "Schachtmitte S 4; bei 41,80 m liegt die Schachtmitte S 5"),
            ("fahrtrichtung", "In Fließrichtung (S 4 → S 5)"),
            ("uhrlage_bei_bekanntem_bezug", "etwa 3 Uhr in Fließrichtung gesehen: Zulauf von rechts in den Schacht S 5, oberhalb der Gerinnesohle"),
            ("anschlussziel", "Vermutlich das Gebäude Musterstraße 12 (fiktiv); die Zuordnung ist nicht durch Spiegelung oder Farbe geprüft"));

        // The caption gives the flow direction in the image, which the arrow and the
        // "Fließrichtung" label below draw in.
        a.Zu(punkt, fotos[0], "anschlussansicht",
            "Schacht S 5 von oben: Anschluss A 3 links im Bild, Fließrichtung im Bild von oben nach unten");
        Markiere(fotos[0],
            Kreis(0.07, 0.25, 0.29, 0.68, Markierungsfarbe.Rot),
            Pfeil(0.62, 0.22, 0.60, 0.72, Markierungsfarbe.Rot),
            Beschriftung(0.64, 0.40, "Fließrichtung", Markierungsfarbe.Rot));

        // The close-up is linked with the role "detail" and a note, and it is not marked.
        a.Zu(punkt, fotos[1], "detail",
            "Nahaufnahme: Einbindung von A 3, Mörtelwulst mit eingebackenem Kies",
            "Die Einbindung ist nicht glatt verputzt; Mörtel und Kies stehen um das Rohr herum vor.");

        return a.Fertig();
    }

    /// <summary>
    /// Rainwater connection in a yard inspection chamber. The station is "0" because the reference
    /// point is the centre of that chamber.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) AnschlussRegenwasser(string ordner)
    {
        // Passes Eigentuemer as the party argument, where the other connection sample passes
        // Hausverwaltung.
        var a = new Aufbau(ordner, "anschluss", "AD-2026-015", "Anschlussdokumentation Hofentwässerung (fiktiv)",
            "AU-1815 (Muster)", Datum(12, 5), Kanalbetrieb, Eigentuemer,
            "Am Musterhof 7, Hof (fiktiv)", "M. Muster");

        var fotos = a.Fotos(
            new Foto("RS1_1022.jpg", "10:22", Echtfotos.Foto("kanal/schacht-zulauf-rechts")),
            new Foto("RS1_1024.jpg", "10:24", Echtfotos.Foto("kanal/schacht-zulauf-rechts",
                new Rechteck(0.36, 0.30, 0.44, 0.62))));

        // This finding has five fields and leaves out the direction and clock-position keys used
        // in AnschlussHausanschluss.
        var punkt = a.Punkt("Revisionsschacht RS 1, Zulauf A-RW 2",
            ("haltung", "Grundleitung Hof (RS 1 → Straßenkanal)"),
            ("anschluss_id", "A-RW 2"),
            ("station_in_m", "0"),
            ("bezugsnullpunkt", "Mitte Revisionsschacht RS 1"),
            ("anschlussziel", "Vermutlich das Fallrohr der Garage (Vermutung; nicht durch einen Wassertest geprüft)"));

        // The note says the opening is only partly visible from above, which is why a circle, an
        // arrow and a label mark it.
        a.Zu(punkt, fotos[0], "anschlussansicht",
            "RS 1 von oben: Zulauf A-RW 2 unter den Steigeisen, Rinne zum Hauptgerinne",
            "In der Rinne steht Wasser. Die Rohröffnung liegt unter den Steigeisen und ist von oben nur teilweise zu sehen.");
        Markiere(fotos[0],
            Kreis(0.47, 0.66, 0.63, 0.89, Markierungsfarbe.Rot),
            Pfeil(0.64, 0.64, 0.64, 0.38, Markierungsfarbe.Rot),
            Beschriftung(0.66, 0.66, "A-RW 2", Markierungsfarbe.Rot));

        a.Zu(punkt, fotos[1], "detail", "Nahaufnahme: Rinne von A-RW 2 bis zum Hauptgerinne");

        return a.Fertig();
    }

    /// <summary>
    /// Rehabilitation sample with three photos in before, work-step and after order. The camera
    /// images come from Musterbilder.Kanalrohr, and the middle one is a real photo.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) SanierungKurzliner(string ordner)
    {
        var a = new Aufbau(ordner, "sanierung", "SA-2026-008", "Kurzliner H 24, Station 18,40 m (fiktiv)",
            "AU-1908 (Muster)", Datum(12, 4), Kanalbetrieb, Gemeinde,
            "Musterstraße, Haltung H 24 (fiktiv)", "M. Muster");

        // The two Kanalrohr calls share the line label, the station 18.4 (passed as a number here)
        // and the last argument. They differ in Kanalbefund, timestamp, integer argument and video
        // name, and H24-03 and H24-04 match the referenzvideo field.
        var fotos = a.Fotos(
            new Foto("H24-03_vor.jpg", "08:40", Musterbilder.Kanalrohr(Kanalbefund.Riss,
                "H 24  S 23 > S 24", 18.4, "04.12.2026 08:40", 4501, "H24-03", 2.0)),
            new Foto("H24_harz.jpg", "09:05", Echtfotos.Foto("kanal/kurzliner-glasfasermatte")),
            new Foto("H24-04_nach.jpg", "13:48", Musterbilder.Kanalrohr(Kanalbefund.Liner,
                "H 24  S 23 > S 24", 18.4, "04.12.2026 13:48", 4503, "H24-04", 2.0)));

        // The worked section runs from 17,90 to 18,90 m, which is one metre and matches the stated
        // liner length of 1,00 m. It contains the 18.4 station of both camera images.
        var punkt = a.Punkt("H 24, Station 17,90 bis 18,90 m",
            ("objekt_id", "H 24"),
            ("bearbeiteter_abschnitt", "Station 17,90 bis 18,90 m ab Schachtmitte S 23, in Fließrichtung"),
            ("arbeitsverfahren", "Kurzliner: Glasfasermatte mit Harz getränkt, auf den Packer gewickelt " +
                                 "und an der Schadstelle angepresst, Länge 1,00 m; Aushärtezeit nach " +
                                 "Angabe des Systems eingehalten."),
            ("ergebnisbeschreibung", "Der Liner liegt im Bild ohne sichtbare Falten oder Ablösungen an; " +
                                     "der Riss ist nicht mehr sichtbar."),
            ("referenzvideo", "H24-03 (vorher), H24-04 (nachher)"),
            ("offener_prufpunkt", "Dichtheitsprüfung des Abschnitts nicht durchgeführt – folgt mit der " +
                                  "Abnahme."));

        // Only the before image gets a circle, placed around the crack.
        a.Zu(punkt, fotos[0], "vorher", "Vorher: Längsriss bei 18,40 m (Kamerabild)");
        Markiere(fotos[0],
            Kreis(0.61, 0.19, 0.86, 0.42, Markierungsfarbe.Rot));

        // The work-step photo carries a note on the step that follows.
        a.Zu(punkt, fotos[1], "arbeitsschritt",
            "Harz wird auf die Glasfasermatte des Kurzliners gegossen",
            "Danach wird die Matte auf den Packer gewickelt.");

        // The after image stays unmarked.
        a.Zu(punkt, fotos[2], "nachher", "Nachher: Liner bei 18,40 m (Kamerabild)");

        return a.Fertig();
    }

    /// <summary>
    /// Follows the same three-photo order as SanierungKurzliner, here for a connection repair at
    /// station 7.8.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) SanierungAnschluss(string ordner)
    {
        var a = new Aufbau(ordner, "sanierung", "SA-2026-010", "Anschlusssanierung H 8, Station 7,80 m (fiktiv)",
            "AU-1910 (Muster)", Datum(11, 27), Kanalbetrieb, Hausverwaltung,
            "Musterring 5, Haltung H 8 (fiktiv)", "M. Muster");

        // Both camera images share the line label, station 7.8 and last argument 10. They differ
        // in finding, timestamp, integer argument and video name.
        var fotos = a.Fotos(
            new Foto("H8-04_vor.jpg", "08:55", Musterbilder.Kanalrohr(Kanalbefund.AnschlussEinragend,
                "H 8  S 13 > S 14", 7.8, "27.11.2026 08:55", 4511, "H8-04", 10)),
            new Foto("H8_kamera.jpg", "15:10", Echtfotos.Foto("kanal/kamerafahrwagen")),
            new Foto("H8-05_nach.jpg", "15:40", Musterbilder.Kanalrohr(Kanalbefund.AnschlussSaniert,
                "H 8  S 13 > S 14", 7.8, "27.11.2026 15:40", 4513, "H8-05", 10)));

        // objekt_id names both the line and the connection. referenzvideo lists H8-04 and H8-05,
        // which match the video arguments of the two camera images.
        var punkt = a.Punkt("H 8, Station 7,80 m, Anschluss bei 10 Uhr",
            ("objekt_id", "H 8, Anschluss A 2"),
            ("bearbeiteter_abschnitt", "Station 7,80 m ab Schachtmitte S 13, in Fließrichtung; Anschluss bei 10 Uhr"),
            ("arbeitsverfahren", "Einragendes Anschlussrohr mit dem Fräsroboter bündig abgefräst, Anschluss " +
                                 "mit Hutprofil eingebunden; danach Abnahmebefahrung mit dem Kamerafahrwagen."),
            ("ergebnisbeschreibung", "Der Anschluss ist im Bild bündig, das Hutprofil liegt ringsum an; " +
                                     "kein Einragen mehr sichtbar."),
            ("referenzvideo", "H8-04 (vorher), H8-05 (Abnahmebefahrung)"),
            ("offener_prufpunkt", "Dichtheit des Anschlusses nicht geprüft."));

        // This is the only sample in this class that adds no markings; all three photos are linked
        // with captions only.
        a.Zu(punkt, fotos[0], "vorher", "Vorher: Anschluss ragt ein (Kamerabild)");
        a.Zu(punkt, fotos[1], "arbeitsschritt", "Kamerafahrwagen vor der Abnahmebefahrung");
        a.Zu(punkt, fotos[2], "nachher", "Nachher: Anschluss mit Hutprofil (Kamerabild)");

        return a.Fertig();
    }
}
