/*
 * Builds six example projects for the template library, two each from the diagnosis, assembly and
 * tool templates, each in its own private method that returns a storage and project pair. Every
 * method follows the same order: construct an Aufbau, which creates the project from a catalogue
 * template, fills the header fields and creates a ProjektAblage in a "projekt" subfolder. It then
 * creates the photos, defines report points from key/value pairs, and links photos and detail
 * crops to a point with a category key and caption. Some methods add markings, and every method
 * ends with Fertig. The Aufbau instance is the state shared across these steps, and the Foto
 * record carries file name, time and bitmap into it.
 */
using System.Globalization;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Vorlagenbeispiele als Projekte in der Vorlagenbibliothek: Diagnose, Montage und
/// Werkzeugausgabe, jeweils mit echten Fotos aus service/. Alle Personen, Adressen,
/// Anlagenangaben und Werte sind fiktiv; die Schilder in den Bildern sind erfunden.
/// </summary>
public static partial class Vorlagenbeispiele
{
    // --- Diagnose 1: Fehlerstrom-Schutzschalter löst aus (Isolationsfehler im Außenstromkreis) ---

    private static (ProjektAblage Ablage, Projekt Projekt) DiagnoseIsolationsfehler(string ordner)
    {
        // The template key "diagnose" selects the catalogue template. Every header key set in the
        // constructor must exist in that template, or Kopf throws ArgumentException.
        // berichtNachTagen stays at its default of 1, so the report date is one day after the
        // capture day.
        var aufbau = new Aufbau(ordner, "diagnose", "SD-2026-031", "Fehlerstrom-Schutzschalter löst aus (fiktiv)",
            "AU-0331 (Muster)", Datum(11, 13), Elektro, Musterkunde,
            "Laden, Musterring 5, 00000 Musterstadt (fiktiv)", "M. Muster");

        // The six texts from here down become the six fields of the single report point in this
        // project, paired with their keys in the Punkt call below.
        const string reihe = "Verteiler im Lager des Ladens, FI-Schutzschalter Q82 (40 A, 30 mA) mit den " +
            "Leitungsschutzschaltern F21 bis F26; F24 versorgt laut Stromkreisliste die Außensteckdosen am Hof";
        var symptom = "Kundenangabe: Q82 löst seit dem Regen am Wochenende mehrmals am Tag aus. Eigene " +
            "Beobachtung: Bei Ankunft waren Q82 und F21 bis F26 eingeschaltet. Mit eingeschaltetem F24 löste " +
            "Q82 nach etwa 10 Minuten aus; mit ausgeschaltetem F24 hielt er über die ganze Prüfzeit von 2 " +
            "Stunden.";
        var messung = "Isolationswiderstand Stromkreis F24: 0,42 MΩ (L und N gegen PE, Messspannung 500 V DC); " +
            "F21 bis F23, F25 und F26 jeweils über 200 MΩ";
        var mittel = "Isolationsmessgerät IM-5 (fiktiv), Prüfmittel-Nr. PM-0012; Stromkreise freigeschaltet, " +
            "alle Verbraucher abgesteckt, Außentemperatur 6 °C";
        var vermutung = "Vermutung: Feuchte in einer Außensteckdose am Hof. Nicht geprüft, die Steckdosen " +
            "wurden noch nicht geöffnet.";
        var naechster = "Außensteckdosen öffnen und einzeln abklemmen, Isolationsmessung je Leitungsabschnitt " +
            "wiederholen.";

        // fotos is read back by position below, so the argument order fixes which picture is
        // fotos[0] and which is fotos[1]. Both pictures come from Echtfotos.Foto without a label
        // rectangle.
        var fotos = aufbau.Fotos(
            new Foto("SD031_1.jpg", "07:50", Echtfotos.Foto("service/verteiler-laden-offen")),
            new Foto("SD031_2.jpg", "07:52", Echtfotos.Foto("service/verteiler-laden-reihe")));

        var punktIsolation = aufbau.Punkt("Verteiler Laden, FI Q82 und Stromkreis F24",
            ("anlage", reihe), ("beobachtetes_symptom", symptom), ("messwert_mit_einheit", messung),
            ("messmittel", mittel), ("vermutung", vermutung), ("nachster_test", naechster));

        // Both photos are linked to the same point under the category "storstelle". The marking
        // for each photo is added after its Zu call.
        aufbau.Zu(punktIsolation, fotos[0], "storstelle", "Verteiler im Lager, Tür offen: Reihe mit FI Q82 markiert");
        // Rahmen um die Reihe mit dem Fehlerstrom-Schutzschalter Q82 links und den
        // Leitungsschutzschaltern F21 bis F26 rechts.
        Markiere(fotos[0], Rahmen(0.10, 0.715, 0.42, 0.83));

        aufbau.Zu(punktIsolation, fotos[1], "storstelle",
            "Reihe Q82 bei Ankunft: FI und F21 bis F26 eingeschaltet",
            "Die roten Fenster der Leitungsschutzschalter zeigen „ein“. Markiert: F24 für die Außensteckdosen.");
        // Kreis um F24, den Stromkreis der Außensteckdosen.
        Markiere(fotos[1], Kreis(0.68, 0.14, 0.79, 0.65));

        // Detailaufnahme: die Aufdrucke des FI-Schutzschalters Q82.
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.07, 0.16, 0.36, 0.31),
            "Aufdruck des FI-Schutzschalters Q82: 40 A, 30 mA");
        // The detail's Kurztext is reused as the caption, so the text passed to Detail is not
        // written out a second time.
        aufbau.Zu(punktIsolation, detail, "typenschild", detail.Kurztext);

        // Fertig is called last, after every point, link, detail and marking has been added, and
        // its result is this method's return value.
        return aufbau.Fertig();
    }

    // --- Diagnose 2: Heizkreis Obergeschoss bleibt kalt (blockierte Umwälzpumpe) ---

    private static (ProjektAblage Ablage, Projekt Projekt) DiagnoseHeizkreis(string ordner)
    {
        // Uses the same diagnose template and the same six point keys as the first diagnosis, but
        // with the Haustechnik constant and a different client constant.
        var aufbau = new Aufbau(ordner, "diagnose", "SD-2026-036", "Heizkreis Obergeschoss bleibt kalt (fiktiv)",
            "AU-0336 (Muster)", Datum(12, 1), Haustechnik, Eigentuemergemeinschaft,
            "Musterweg 8, Hauswirtschaftsraum (fiktiv)", "K. Probe");

        const string heizung = "Gas-Heizgerät HG-24 (fiktiv) mit Umwälzpumpe für den Heizkreis Obergeschoss";
        var symptom = "Kundenangabe: Die Heizkörper im OG sind seit zwei Tagen kalt. Eigene Beobachtung: Die " +
            "Pumpe des Heizkreises OG brummt, die Vorlaufleitung OG bleibt kalt. Nach Abnehmen des Motorkopfs " +
            "ist das Pumpengehäuse mit dunklem Schlamm gefüllt, der Läufer lässt sich nicht drehen.";
        var messung = "Anlagendruck 1,1 bar";
        var mittel = "Manometer der Anlage, nur abgelesen (nicht kalibriert); Anlage kalt, Pumpe stromlos";
        var vermutung = "Vermutung: Schlamm aus dem Heizungswasser hat die Pumpe blockiert. Woher der Schlamm " +
            "kommt, wurde nicht untersucht.";
        var naechster = "Heizkreis spülen, Pumpe reinigen oder tauschen, danach den Durchfluss im Heizkreis OG " +
            "prüfen und eine Wasserprobe untersuchen lassen.";

        // MitSchild takes a label rectangle and its text. It returns the Bild used for fotos[0]
        // and a Schild rectangle that the detail crop below reads back.
        var heizungFoto = Echtfotos.MitSchild("service/heizgeraet-offen", new Rechteck(0.315, 0.50, 0.20, 0.18),
            "Musterwerk (fiktiv) | Typ HG-24 | SN 0000-TEST-0488 | 24 kW, Baujahr 2019");
        var fotos = aufbau.Fotos(
            new Foto("SD036_1.jpg", "14:05", heizungFoto.Bild),
            new Foto("SD036_2.jpg", "14:20", Echtfotos.Foto("service/heizungspumpe-schlamm")));

        var punktHeizung = aufbau.Punkt("Heizgerät HG-24 mit Heizkreis OG",
            ("anlage", heizung), ("beobachtetes_symptom", symptom), ("messwert_mit_einheit", messung),
            ("messmittel", mittel), ("vermutung", vermutung), ("nachster_test", naechster));

        aufbau.Zu(punktHeizung, fotos[0], "storstelle", "Heizgerät mit abgenommener Verkleidung, Schläuche an den Anschlüssen unten");

        // Detailaufnahme: Typenschild des Heizgeräts, mit Rand um den Schildbereich.
        var schild = heizungFoto.Schild;
        // The detail frame widens the label area by 0.03 on the left and right and by 0.02 at the
        // top and bottom. Example: with the label at (0.315, 0.50, 0.20, 0.18), X becomes 0.285, Y
        // becomes 0.48, B becomes 0.20 + 0.06 = 0.26 and H becomes 0.18 + 0.04 = 0.22. No clamping
        // happens here, so a label within 0.03 of the left edge would yield a negative X.
        var detailHeizung = aufbau.Detail(fotos[0],
            new Rechteck(schild.X - 0.03, schild.Y - 0.02, schild.B + 0.06, schild.H + 0.04),
            "Typenschild des Heizgeräts");
        aufbau.Zu(punktHeizung, detailHeizung, "typenschild", detailHeizung.Kurztext);

        // Only the second photo gets a marking. The first photo contributes its whole view plus
        // the label crop.
        aufbau.Zu(punktHeizung, fotos[1], "storstelle",
            "Pumpe Heizkreis OG ohne Motorkopf: Gehäuse mit dunklem Schlamm",
            "Der Schlamm füllt das Pumpengehäuse bis an den Rand; der Läufer ist zugesetzt.");
        // Kreis um das mit Schlamm gefüllte Pumpengehäuse.
        Markiere(fotos[1], Kreis(0.20, 0.24, 0.78, 0.66));

        return aufbau.Fertig();
    }

    // --- Montage 1: Einschraubheizkörper und Speicher 120 l ---

    private static (ProjektAblage Ablage, Projekt Projekt) MontageSpeicher(string ordner)
    {
        // Same flow with the "montage" template, whose points carry einbauort, bauteil and
        // arbeitsschritt fields, plus test fields where a test was made.
        var aufbau = new Aufbau(ordner, "montage", "MI-2026-014", "Montage Warmwasserspeicher 120 l (fiktiv)",
            "AU-0414 (Muster)", Datum(11, 20), Haustechnik, Eigentuemergemeinschaft,
            "Musterweg 8, Wohnung 4, 00000 Musterstadt (fiktiv)", "J. Probe");

        // One constant feeds the einbauort field of both points, so the two points cannot disagree
        // on the location.
        const string einbauort = "Einbauschrank im Flur der Wohnung 4";

        var heizkoerperSchild = Echtfotos.MitSchild("service/einschraubheizkoerper", new Rechteck(0.18, 0.47, 0.085, 0.17), "KS-30");
        // The crop rectangle (ausschnitt) is passed only for this photo. It covers the full width
        // and the upper 0.84 of the height.
        var speicherSchild = Echtfotos.MitSchild("service/warmwasserspeicher-schrank",
            new Rechteck(0.37, 0.235, 0.23, 0.125), "Musterwerk (fiktiv) | Speicher WS-120 | 120 l, 0,6 MPa | 230 V~ 3 kW",
            ausschnitt: new Rechteck(0, 0, 1, 0.84));
        // Both pictures here come from MitSchild, so each one is built with a label rectangle and
        // text.
        var fotos = aufbau.Fotos(
            new Foto("MI014_01.jpg", "09:30", heizkoerperSchild.Bild),
            new Foto("MI014_02.jpg", "14:00", speicherSchild.Bild));

        // This first point has three fields. The second point adds prufmethode and prufergebnis,
        // so the number of fields per point depends on what was done at that step.
        var heizkoerper = aufbau.Punkt("Einschraubheizkörper vorbereitet",
            ("einbauort", einbauort), ("bauteil", "Einschraubheizkörper KS-30 (fiktiv), 3 kW, mit Thermostatkopf"),
            ("arbeitsschritt", "Heizkörper vor dem Einbau auf Transportschäden geprüft (keine sichtbar), neue Dichtung eingelegt."));
        aufbau.Zu(heizkoerper, fotos[0], "einbauubersicht", "Einschraubheizkörper vor dem Einbau");

        var speicher = aufbau.Punkt("Speicher gesetzt, angeschlossen und geprüft",
            ("einbauort", einbauort), ("bauteil", "Warmwasserspeicher WS-120 (fiktiv), 120 l, mit zwei Einschraubheizkörpern"),
            ("arbeitsschritt", "Speicher in den Schrank gestellt, Kalt- und Warmwasser in Kupfer angeschlossen, Einschraubheizkörper eingesetzt, befüllt und entlüftet."),
            ("prufmethode", "Dichtheitsprüfung mit Wasser: 3,0 bar, 10 Minuten (Prüfpumpe mit Manometer); Sichtprüfung aller Verbindungen."),
            ("prufergebnis", "Kein Druckabfall am Manometer, an den Verbindungen keine Tropfen sichtbar. Sicherheitsventil nicht angelüftet, Temperaturbegrenzer nicht geprüft, Aufheizen nicht abgewartet."));
        // Both points use the category "einbauubersicht" for their overview photo.
        aufbau.Zu(speicher, fotos[1], "einbauubersicht", "Speicher im Einbauschrank, Leitungen angeschlossen, nach der Dichtheitsprüfung");

        // Detailaufnahme: Anschlussstelle des oberen Einschraubheizkörpers.
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.60, 0.44, 0.38, 0.22),
            "Oberer Einschraubheizkörper mit Anschlusskappe");
        // The detail crop is taken from fotos[1] and linked to the second point under
        // "anschlussdetail", again reusing Kurztext as the caption.
        aufbau.Zu(speicher, detail, "anschlussdetail", detail.Kurztext);

        return aufbau.Fertig();
    }

    // --- Montage 2: Unterverteilung im Werkstattflur ---

    private static (ProjektAblage Ablage, Projekt Projekt) MontageUnterverteilung(string ordner)
    {
        var aufbau = new Aufbau(ordner, "montage", "MI-2026-021", "Montage Unterverteilung Werkstatt (fiktiv)",
            "AU-0421 (Muster)", Datum(12, 3), Elektro, Musterkunde,
            "Werkstatt, Musterring 5, 00000 Musterstadt (fiktiv)", "M. Muster");

        // Used once, for the einbauort field of the only point in this project.
        const string einbauort = "Werkstatt, Wand neben der Holztür zum Lager";

        var messSchild = Echtfotos.MitSchild("service/isolationsmessgeraet-anzeige", new Rechteck(0.13, 0.125, 0.62, 0.085), "Prüfmittel PM-0012");
        // fotos[0] is a plain picture, while fotos[1] comes from MitSchild with its label
        // rectangle and text.
        var fotos = aufbau.Fotos(
            new Foto("MI021_1.jpg", "15:30", Echtfotos.Foto("service/verteiler-werkstatt-verdrahtet")),
            new Foto("MI021_2.jpg", "16:05", messSchild.Bild));

        // A single point holds all five assembly fields, and all three pictures below are attached
        // to it.
        var punktVerteiler = aufbau.Punkt("UV Werkstatt",
            ("einbauort", einbauort),
            ("bauteil", "Kleinverteiler mit Hauptschalter QS1, den FI/LS-Schaltern RCBO1 und RCBO2, dem FI-Schutzschalter RC und den Leitungsschutzschaltern QF1 bis QF3"),
            ("arbeitsschritt", "Verteiler gesetzt, Stromkreise aufgelegt und beschriftet. Abdeckung noch nicht montiert, alle Schalter in Stellung Aus."),
            ("prufmethode", "Isolationsmessung der neuen Zuleitung NYY-J 5 × 10 mm² (0,6/1 kV) vor dem Anschluss mit 1000 V DC; Abgänge je Stromkreis mit 500 V DC."),
            ("prufergebnis", "Zuleitung: Anzeige über 11,0 GΩ (Messbereichsende des Geräts); Abgänge jeweils über " +
                "200 MΩ. Auslösung der FI-Schutzeinrichtungen und Schleifenimpedanz nicht geprüft – folgt nach dem Anschluss der Zuleitung mit dem Prüfprotokoll."));

        aufbau.Zu(punktVerteiler, fotos[0], "einbauubersicht", "Verteiler nach dem Verdrahten, Abdeckung noch offen");

        // Detailaufnahme: Beschriftung der Schutzschalter (QS1, RCBO1, RCBO2, RC und QF1 bis QF3).
        var detail = aufbau.Detail(fotos[0], new Rechteck(0.23, 0.42, 0.46, 0.17),
            "Beschriftung der Schutzschalter: QS1, RCBO1, RCBO2, RC, QF1 bis QF3");
        // The detail is cut from fotos[0], so the overview and the label close-up refer to the
        // same picture.
        aufbau.Zu(punktVerteiler, detail, "anschlussdetail", detail.Kurztext);

        // The third link goes to the same point, with the measurement photo under the category
        // "ergebnis".
        aufbau.Zu(punktVerteiler, fotos[1], "ergebnis",
            "Isolationsmessung der Zuleitung: Anzeige über 11,0 GΩ bei 1050 V Prüfspannung");

        // No Markiere call happens in this method, so none of its pictures carries a frame or
        // circle.
        return aufbau.Fertig();
    }

    // --- Werkzeug 1: Messtasche MT-3 an M. Muster ausgegeben ---

    private static (ProjektAblage Ablage, Projekt Projekt) WerkzeugAusgabe(string ordner)
    {
        // The "werkzeug" template is used. Unlike the other methods, the client is passed as a
        // string literal rather than a shared constant.
        var aufbau = new Aufbau(ordner, "werkzeug", "WZ-2026-071", "Ausgabe Messtasche MT-3 (fiktiv)",
            "AU-0471 (Muster)", Datum(11, 16), Elektro, "Elektro Beispiel GmbH, Lager (fiktiv)",
            "Lager, Musterring 5, 00000 Musterstadt (fiktiv)", "S. Beispiel");

        // Feeds the werkzeug_id field of the point below.
        const string werkzeugId = "PM-0031 (Messtasche MT-3)";

        var etikettSchild = Echtfotos.MitSchild("service/multimeter-nah", new Rechteck(0.23, 0.095, 0.56, 0.070), "Prüfmittel PM-0031 | Prüfung gültig bis 03/2027");
        var fotos = aufbau.Fotos(
            new Foto("WZ071_1.jpg", "07:05", Echtfotos.Foto("service/messtasche-offen")),
            new Foto("WZ071_2.jpg", "07:06", etikettSchild.Bild));

        // Four fields describe the issue. The return field zubehor_bei_ruckgabe is not set here
        // and appears only in the return example.
        var ausgabe = aufbau.Punkt("Messtasche MT-3, Prüfmittel PM-0031",
            ("werkzeug_id", werkzeugId),
            ("vorgang", "Ausgabe an M. Muster für die Baustelle AU-0471, geplante Rückgabe 20.11.2026"),
            ("zubehor_bei_ausgabe", "Multimeter MG-7, 2 Messleitungen (rot, schwarz), Spiralkabel (gelb), " +
                "Prüfspitzen und Klemmen im Beutel, Tasche"),
            ("offene_klarung", "Keine; Prüfmittel-Etikett gültig bis 03/2027 (Sichtkontrolle). Das Messgerät zeigt " +
                "bei offenen Messleitungen 0,0082 V an."));

        // The optional fourth argument of Zu carries a longer description in addition to the
        // caption.
        aufbau.Zu(ausgabe, fotos[0], "gesamtansicht", "Messtasche bei der Ausgabe, vollständig",
            "Links das Multimeter mit angeschlossenen Messleitungen, rechts Spiralkabel, Prüfspitzen und Klemmen.");
        // The label photo is linked under "typenschild", and the frame marking is added to it
        // after the link.
        aufbau.Zu(ausgabe, fotos[1], "typenschild", "Prüfmittel-Etikett auf dem Messgerät, Gerät eingeschaltet");

        // Rahmen um das Prüfmittel-Etikett.
        Markiere(fotos[1], Rahmen(0.21, 0.08, 0.81, 0.18));

        return aufbau.Fertig();
    }

    // --- Werkzeug 2: Bohrhammer BH-26 vom Selbstbedienungsgerätelager zurück ---

    private static (ProjektAblage Ablage, Projekt Projekt) WerkzeugRuecknahme(string ordner)
    {
        // Uses the Baufirma constant with the same "werkzeug" template as the issue example.
        var aufbau = new Aufbau(ordner, "werkzeug", "WZ-2026-074", "Rücknahme Bohrhammer BH-26 (fiktiv)",
            "AU-0474 (Muster)", Datum(11, 21), Baufirma, "Bau Muster GmbH, Gerätelager (fiktiv)",
            "Gerätelager, Beispielweg 2, 00000 Musterstadt (fiktiv)", "T. Muster");

        const string werkzeugId = "INV-0107 (Bohrhammer BH-26)";

        var etikettSchild = Echtfotos.MitSchild("service/bohrhammer-meissel", new Rechteck(0.425, 0.115, 0.175, 0.100), "INV-0107 | Bau Muster (fiktiv)");
        // Both photos come from the same source image: the first through MitSchild, the second
        // through Echtfotos.Foto with an extra rectangle of (0.22, 0.30, 0.50, 0.62).
        var fotos = aufbau.Fotos(
            new Foto("WZ074_1.jpg", "16:05", etikettSchild.Bild),
            new Foto("WZ074_2.jpg", "16:08", Echtfotos.Foto("service/bohrhammer-meissel", new Rechteck(0.22, 0.30, 0.50, 0.62))));

        // Five fields are set here, adding zubehor_bei_ruckgabe so the accessories at issue and at
        // return sit side by side in one point.
        var ruecknahme = aufbau.Punkt("Bohrhammer BH-26, Inventar INV-0107",
            ("werkzeug_id", werkzeugId),
            ("vorgang", "Rücknahme von der Baustelle AU-0474, ausgegeben am 14.11.2026"),
            ("zubehor_bei_ausgabe", "Koffer, Zusatzhandgriff, Flachmeißel, Spitzmeißel (laut Ausgabeprotokoll WZ-2026-069)"),
            ("zubehor_bei_ruckgabe", "Zusatzhandgriff (montiert), Flachmeißel (eingesetzt), Spitzmeißel – der Koffer fehlt"),
            ("offene_klarung", "Verbleib des Koffers mit der Baustelle klären. Lackabrieb und der Rest eines " +
                "gelben Aufklebers am Gehäuse sind im Ausgabeprotokoll WZ-2026-069 bereits dokumentiert; neue " +
                "Gebrauchsspuren sind nicht erkennbar."));

        aufbau.Zu(ruecknahme, fotos[0], "gesamtansicht", "Bohrhammer bei der Rücknahme, ohne Koffer", "Flachmeißel eingesetzt, Spitzmeißel daneben.");
        // Detailaufnahme: Lackabrieb und Aufkleber am Gehäuse, aus der Ausgabe bekannt.
        var gehaeuse = aufbau.Detail(fotos[0], new Rechteck(0.36, 0.05, 0.42, 0.33),
            "Lackabrieb und Aufkleberrest am Gehäuse (aus der Ausgabe bekannt)");
        // The detail crop from fotos[0] is linked under "gebrauchsspuren", reusing its Kurztext as
        // the caption.
        aufbau.Zu(ruecknahme, gehaeuse, "gebrauchsspuren", gehaeuse.Kurztext);

        // The second photo is linked under "rucknahmeansicht" and then receives the circle
        // marking.
        aufbau.Zu(ruecknahme, fotos[1], "rucknahmeansicht", "Zubehör bei der Rücknahme: Zusatzhandgriff montiert, Spitzmeißel");
        // Kreis um den Meißel.
        Markiere(fotos[1], Kreis(0.05, 0.68, 0.97, 0.90));

        return aufbau.Fertig();
    }

    /// <summary>Ein Foto mit Dateinamen, Uhrzeit, Bild und optionalem Aufnahmetag.</summary>
    private sealed record Foto(string Datei, string Uhrzeit,
        System.Windows.Media.Imaging.BitmapSource Bild, DateTime? Tag = null);

    /// <summary>Baut den festen Aufbau eines Beispielprojekts und legt es in der Bibliothek an.</summary>
    private sealed partial class Aufbau
    {
        /// <summary>
        /// Keeps the base folder passed to the constructor. The storage itself is created in its
        /// "projekt" subfolder.
        /// </summary>
        private readonly string _ordner;

        /// <summary>
        /// berichtNachTagen sets the report date offset: 1 gives the day after the capture day, 0
        /// gives the same day, and any negative value leaves berichtsdatum unset.
        /// </summary>
        public Aufbau(string ordner, string vorlage, string nummer, string titel, string auftrag,
            DateTime tag, string firma, string auftraggeber, string standort, string bearbeiter,
            int berichtNachTagen = 1)
        {
            _ordner = ordner;
            // Date drops the time of day, so the aufnahmetag and berichtsdatum strings depend only
            // on the calendar day passed in.
            Tag = tag.Date;
            // P must be assigned before the Kopf calls below, because Kopf reads P.Berichtsfelder.
            // While P is still null, that access would throw NullReferenceException.
            P = Projekt.Neu(VorlagenKatalog.Standard.Hole(vorlage));
            Kopf("berichtsnummer", nummer);
            Kopf("titel", titel);
            Kopf("auftragsbezug", auftrag);
            // The invariant culture fixes the digits and separators of the yyyy-MM-dd string,
            // independent of the culture the program runs under.
            Kopf("aufnahmetag", Tag.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (berichtNachTagen >= 0)
            {
                // AddDays handles month and year ends, so a capture on the last day of a month
                // yields a report date on the first day of the next month.
                Kopf("berichtsdatum", Tag.AddDays(berichtNachTagen).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            Kopf("firma", firma);
            Kopf("auftraggeber", auftraggeber);
            Kopf("standort", standort);
            Kopf("bearbeiter", bearbeiter);
            // Storage is created last, once every header value is already set on P, in the
            // "projekt" subfolder of the given folder.
            A = ProjektAblage.Anlegen(Path.Combine(ordner, "projekt"), P);
        }

        public Projekt P { get; }
        public ProjektAblage A { get; }
        public DateTime Tag { get; }

        private void Kopf(string schluessel, string wert)
        {
            // FirstOrDefault takes the first field whose Schluessel equals the key by ordinal,
            // case-sensitive comparison. If no field matches, the ?? operator throws, naming the
            // key, before Pruefe or SetzeBerichtswert runs. If a template held duplicate keys, the
            // first one would be used.
            Pruefe(P.Berichtsfelder.FirstOrDefault(f => f.Schluessel == schluessel)
                   ?? throw new ArgumentException($"Berichtsfeld „{schluessel}“ gibt es nicht."), wert);
            // The value is stored only after Pruefe has been called with the matching field and
            // that value.
            P.SetzeBerichtswert(schluessel, wert);
        }
    }
}
