/*
 * Builds fictitious sample reports, each as a stored project paired with its in-memory model, and
 * lists the report templates offered as examples. Each builder follows the same sequence on one
 * Aufbau instance: create it for the target folder, register the photos, create one inspection
 * point with its text fields, attach photos to that point under a role with a caption and optional
 * note, draw markings onto photos, and finish with Fertig. Service() only pairs an identifier,
 * category, title, description, two counts and a factory for each example. No project is built
 * until a factory is invoked.
 */
using System.Collections.Generic;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Vorlagenbeispiele
{
    /// <summary>
    /// Blocked backflow valve in a flooded cellar: two photos and one point using the blockage
    /// field set (einsatzstelle through weiteres_vorgehen).
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) VerstopfungKeller(string ordner)
    {
        // Arguments in order: target folder, category key, report number, title, order reference,
        // date, two parties, site, the person named, and a trailing count. The same order is used
        // by every builder in this class.
        var aufbau = new Aufbau(ordner, "verstopfung", "VS-2026-022",
            "Überfluteter Keller, Rückstauklappe blockiert (fiktiv)", "AU-2022 (Muster)", Datum(11, 15),
            Kanalbetrieb, Hausverwaltung, "Musterallee 3, Keller (fiktiv)", "M. Muster", 2);

        // Fotos returns the photos in the order given, so fotos[0] and fotos[1] below refer to the
        // arrival shot and the wipe braid. Reordering these arguments would attach captions and
        // markings to the wrong image.
        var fotos = aufbau.Fotos(new Foto("VS022_1.jpg", "19:05", Echtfotos.Foto("kanal/keller-wasser")),
            new Foto("VS022_2.jpg", "21:40", Echtfotos.Foto("kanal/feuchttuch-zopf")));

        // Field keys are plain strings, so the compiler does not catch a misspelled key. The
        // findings text keeps what was measured apart from what was not, for example the water
        // depth.
        var punkt = aufbau.Punkt("Kellerraum, Rückstauklappe der Grundleitung",
            ("einsatzstelle", "Kellerraum am Treppenabgang, Rückstauklappe und Grundleitung im Keller"),
            ("anlass", "Anruf der Hausverwaltung um 18:30 Uhr: Nach Starkregen steht Wasser im Keller."),
            ("sichtbefund", "Bei Ankunft steht Wasser im Kellerraum bis kurz unter den Treppenabsatz, Gegenstände schwimmen; die Wassertiefe wurde nicht gemessen. Nach dem Abpumpen: In der Rückstauklappe hing ein Zopf aus verdrillten Feuchttüchern, die Klappe ließ sich nicht schließen."),
            ("massnahme", "Wasser abgepumpt, Zopf aus der Rückstauklappe entfernt, Klappe gereinigt und von Hand auf Schließen geprüft, Grundleitung gespült."),
            ("ergebnis", "Die Klappe schließt von Hand, das Wasser ist abgelaufen (Sichtprüfung). Eine Funktionsprüfung der Rückstausicherung unter Rückstau wurde nicht durchgeführt."),
            ("weiteres_vorgehen", "Rückstausicherung regelmäßig warten lassen; Bewohner auf Feuchttücher im Abwasser hinweisen."));

        // The empty final argument means this attachment has no extra note beyond its caption.
        aufbau.Zu(punkt, fotos[0], "einsatzubersicht", "Kellerraum bei Ankunft, 19:05 Uhr: Wasser bis kurz unter den Treppenabsatz", "");
        // All marking coordinates are fractions between 0 and 1. Here an arrow points at the water
        // line and a label sits near the left edge, both in red.
        Markiere(fotos[0], Pfeil(0.36, 0.9, 0.46, 0.78, Markierungsfarbe.Rot), Beschriftung(0.04, 0.86, "Wasserstand", Markierungsfarbe.Rot));
        // The note gives the width read off the folding rule and explicitly leaves the stretched
        // length unmeasured, matching the findings text.
        aufbau.Zu(punkt, fotos[1], "hindernis", "Zopf aus Feuchttüchern aus der Rückstauklappe, Zollstock als Maßstab", "Ausgelegt etwa 24 cm breit (am Zollstock abgelesen); gestreckt länger, nicht gemessen.");
        // Fertig is called last, after all photos, points, attachments and markings have been
        // added to this Aufbau.
        return aufbau.Fertig();
    }

    /// <summary>
    /// Grease-blocked floor drain in a restaurant kitchen: three photos covering the drain, the
    /// removed pipe bend and the opened grease trap, all attached to one point.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) VerstopfungKueche(string ordner)
    {
        var aufbau = new Aufbau(ordner, "verstopfung", "VS-2026-027",
            "Verstopfter Bodenablauf Gaststättenküche (fiktiv)", "AU-2027 (Muster)", Datum(12, 6),
            Kanalbetrieb, "Gaststätte Muster (fiktiv)", "Beispielplatz 4, Küche (fiktiv)", "M. Muster", 2);

        // Capture times run 21:10, 21:32, 21:50, and the indexes 0 to 2 used below follow this
        // argument order.
        var fotos = aufbau.Fotos(new Foto("VS027_1.jpg", "21:10", Echtfotos.Foto("kanal/bodenablauf-verstopft")),
            new Foto("VS027_2.jpg", "21:32", Echtfotos.Foto("kanal/rohrbogen-fett")),
            new Foto("VS027_3.jpg", "21:50", Echtfotos.Foto("kanal/fettfang-geoeffnet")));

        var punkt = aufbau.Punkt("Küche, Bodenablauf vor der Spülstraße",
            ("einsatzstelle", "Küche: Bodenablauf vor der Spülstraße, Ablaufleitung und Fettfang im Boden"),
            ("anlass", "Anruf um 20:40 Uhr: Der Bodenablauf läuft nicht ab, Wasser steht."),
            ("sichtbefund", "Im Bodenablauf steht Abwasser und läuft nicht ab. Der Bogen der Ablaufleitung ist mit Fett vollständig zugesetzt (ausgebaut, siehe Foto). Im Fettfang liegt eine Fett- und Schlammschicht, die Wände sind dick belegt."),
            ("massnahme", "Bogen ausgebaut und gereinigt, Ablaufleitung bis zum Fettfang mit warmem Wasser unter Hochdruck gespült, Fett aus dem Fettfang abgeschöpft und abgesaugt."),
            ("ergebnis", "Das Wasser läuft am Ablauf ab (Sichtprüfung). Eine Funktionsprüfung mit Durchflussmessung wurde nicht durchgeführt."),
            ("weiteres_vorgehen", "Fettfang regelmäßig leeren lassen (letzte Leerung unbekannt); Wartung prüfen lassen."));

        aufbau.Zu(punkt, fotos[0], "einsatzubersicht", "Bodenablauf bei Ankunft: Rost hochgeklappt, Abwasser steht im Ablauf", "");
        // A single red circle around the standing water in the drain is the only marking on the
        // arrival photo.
        Markiere(fotos[0], Kreis(0.36, 0.38, 0.85, 0.73, Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[1], "hindernis", "Ausgebauter Bogen der Ablaufleitung: Querschnitt mit Fett zugesetzt", "");
        // The circle on the removed bend covers the grease-filled cross-section named in the
        // caption.
        Markiere(fotos[1], Kreis(0.44, 0.38, 0.73, 0.76, Markierungsfarbe.Rot));
        // Only this attachment carries a note. It explains that the bucket on the left already
        // holds skimmed grease.
        aufbau.Zu(punkt, fotos[2], "hindernis", "Fettfang im Küchenboden geöffnet: Fett- und Schlammschicht", "Ein Teil des Fetts ist bereits in den Eimer links abgeschöpft.");
        // The arrow and the label "Fett und Schlamm" both point into the opened trap, with the
        // label placed above the arrow.
        Markiere(fotos[2], Pfeil(0.47, 0.4, 0.5, 0.66, Markierungsfarbe.Rot), Beschriftung(0.36, 0.3, "Fett und Schlamm", Markierungsfarbe.Rot));
        return aufbau.Fertig();
    }

    /// <summary>
    /// Locating a service pipe under a pavement: one point with the location field set (punkt_id
    /// through referenzmass) and two photos of the same spot.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) OrtungHof(string ordner)
    {
        // The trailing count is 1 here, while the blockage examples pass 2.
        var aufbau = new Aufbau(ordner, "ortung", "OR-2026-009",
            "Ortung Grundleitung vor der Hofeinfahrt (fiktiv)", "AU-2109 (Muster)", Datum(12, 5),
            Kanalbetrieb, Eigentuemer, "Am Musterhof 7, Gehweg vor der Einfahrt (fiktiv)", "M. Muster", 1);

        // The second photo reuses the first photo's source key and narrows it with a Rechteck. The
        // close-up is therefore a section of the same picture with a later time, not a separate
        // image.
        var fotos = aufbau.Fotos(new Foto("OR009_1.jpg", "11:10", Echtfotos.Foto("kanal/markierung-gehweg")),
            new Foto("OR009_2.jpg", "11:12", Echtfotos.Foto("kanal/markierung-gehweg", new Rechteck(0.12, 0.3, 0.42, 0.42))));

        // The location fields state plainly that no coordinates exist and that positional accuracy
        // is unknown. Position rests only on the two tape measurements, which are also drawn into
        // the overview photo.
        var punkt = aufbau.Punkt("Ortungspunkt O-2, Grundleitung unter dem Gehweg",
            ("punkt_id", "O-2"),
            ("objektbezug", "Grundleitung vom Hof zum Straßenkanal, Verlauf unter dem Gehweg (siehe AD-2026-015)"),
            ("lagebeschreibung", "Im Gehwegpflaster vor der Einfahrt: rote Linie mit Querstrichen, 1,10 m von der Bordsteinkante und 0,90 m neben der Abdeckung im Gehweg. Die übrigen Markierungen (gelb, blau, weiß, grün) stammen von anderen Sparten und sind nicht von uns."),
            ("koordinatenquelle", "keine – Lage nur über Maße zu Bordkante und Abdeckung"),
            ("genauigkeitsangabe", "Ortung mit Sonde, angezeigte Tiefe 1,1 m; Lagegenauigkeit nicht bestimmt (unbekannt)"),
            ("referenzmass", "Kein Maßstab im Bild; Abstände mit dem Maßband gemessen und im Übersichtsfoto eingetragen"));

        aufbau.Zu(punkt, fotos[0], "umfeld", "Gehweg vor der Einfahrt mit Markierungen; O-2 rot, Maße zu Bordkante und Abdeckung", "");
        // The circle marks O-2, and each arrow has a label for one measured distance: 1,10 m to
        // the kerb and 0,90 m to the cover. These values repeat the numbers given in
        // lagebeschreibung.
        Markiere(fotos[0], Kreis(0.23, 0.41, 0.45, 0.61, Markierungsfarbe.Rot),
            Pfeil(0.3, 0.44, 0.27, 0.21, Markierungsfarbe.Rot),
            Beschriftung(0.08, 0.27, "1,10 m", Markierungsfarbe.Rot),
            Pfeil(0.36, 0.6, 0.33, 0.74, Markierungsfarbe.Rot),
            Beschriftung(0.08, 0.62, "0,90 m", Markierungsfarbe.Rot));
        // This attachment uses the role "markierung" instead of "detail", since the photo shows
        // the paint mark itself.
        aufbau.Zu(punkt, fotos[1], "markierung", "Markierung O-2 im Pflaster: rote Linie mit Querstrichen", "");
        Markiere(fotos[1], Kreis(0.3, 0.3, 0.72, 0.68, Markierungsfarbe.Rot));
        return aufbau.Fertig();
    }

    /// <summary>
    /// Each Beispiel entry takes an id, a category key, a title, a description, two integers and a
    /// factory. Most factories are method groups of this class; two are produced by AusLayoutmuster
    /// from a Musterlayouts value instead.
    /// </summary>
    private static IEnumerable<Vorlagenbeispiel> Service()
    {
        // The collection expression is returned as IEnumerable, so the compiler chooses the
        // concrete collection type. Entries are grouped by category in the order einsatz,
        // vorher_nachher, reparatur, wartung, diagnose, montage, werkzeug.
        return
        [
            Beispiel("einsatz-heizung", "einsatz", "Störung Heizungsanlage",
                "Kurzbericht eines Störungseinsatzes im Heizungskeller: blockierte Umwälzpumpe markiert, Typenschild der Pumpe.",
                1, 2, AusLayoutmuster(Musterlayouts.Kurz)),
            Beispiel("einsatz-wasserleitung", "einsatz", "Wasser im Installationsschacht",
                "Einsatz wegen Wasser im Installationsschacht: Übersicht und Fallrohr mit Detailausschnitt, vermutete Ursache und nächster Schritt angegeben.",
                1, 2, EinsatzWasserleitung),
            Beispiel("einsatz-fensterbeschlag", "einsatz", "Fensterladen hält nicht",
                "Hausmeistereinsatz an einem lockeren Ladenhalter mit Übersicht, markierten Putzrissen und Nahaufnahme.",
                1, 2, EinsatzFensterbeschlag),
            Beispiel("vorher-nachher-graffiti", "vorher_nachher", "Reinigung der Fassadenverkleidung",
                "Vorher-Nachher-Paar vom gleichen Standpunkt mit markierten Bezugspunkten; wie lange das Ergebnis hält, bleibt ehrlich offen.",
                1, 2, VorherNachherGraffiti),
            Beispiel("vorher-nachher-fugen", "vorher_nachher", "Fugensanierung im Bad",
                "Fliesenwand und Wannenrand vor und nach dem Neuverfugen, mit Hinweis auf den abweichenden Blickwinkel.",
                2, 2, VorherNachherFugen),
            Beispiel("vorher-nachher-hecke", "vorher_nachher", "Heckenschnitt an der Grundstücksgrenze",
                "Hecke vor und nach dem Schnitt; die Balkontür im Haus dahinter dient als Bezugspunkt, der versetzte Standpunkt ist vermerkt.",
                1, 2, VorherNachherHecke),
            Beispiel("reparatur-pruefgeraet", "reparatur", "Reparatur Multimeter MM-870",
                "Werkstattbericht mit Eingangszustand, Gerätekennzeichnung und Ergebnis nach dem Tausch der 20-A-Sicherung.",
                1, 3, AusLayoutmuster(Musterlayouts.Chronik)),
            Beispiel("reparatur-bohrhammer", "reparatur", "Reparatur Bohrhammer BH-26",
                "Kohlebürsten ersetzt; Kundenangabe und eigener Befund getrennt, Typenschild als Ausschnitt, Probelauf unter Last auf dem Prüfstand.",
                1, 2, ReparaturBohrhammer),
            Beispiel("reparatur-pumpe", "reparatur", "Reparatur Kleinpumpe KP-12",
                "Schwergängige Pumpe mit neuem Läufer; Befund nach dem Öffnen, Dichtheit geprüft, Förderleistung mit Grund nicht geprüft.",
                1, 2, ReparaturPumpe),
            Beispiel("wartung-lueftung", "wartung", "Jahreswartung Lüftungsgerät",
                "Drei Wartungspunkte mit Filtertausch, instand gesetztem Klappenantrieb samt Altteil und einem offenen Punkt mit Termin.",
                3, 3, WartungLueftung),
            Beispiel("wartung-heizung", "wartung", "Jahreswartung Gas-Kombitherme",
                "Wartung mit gemessenem Vordruck am Ausdehnungsgefäß; erledigte und offene Punkte sind klar unterschieden.",
                3, 2, WartungHeizung),
            Beispiel("diagnose-isolationsfehler", "diagnose", "Fehlerstrom-Schutzschalter löst aus",
                "Verteiler mit markierter FI-Reihe, Isolationsmessung mit Messbedingungen und eine als Vermutung bezeichnete Ursache.",
                1, 2, DiagnoseIsolationsfehler),
            Beispiel("diagnose-heizkreis", "diagnose", "Heizkreis Obergeschoss bleibt kalt",
                "Geöffnetes Heizgerät mit Typenschild und verschlammte Pumpe; Kundenangabe, eigene Beobachtung und Vermutung getrennt.",
                1, 2, DiagnoseHeizkreis),
            Beispiel("montage-speicher", "montage", "Montage Warmwasserspeicher",
                "Montageschritte in zeitlicher Folge mit Anschlussdetail und Dichtheitsprüfung; nicht geprüfte Funktionen sind benannt.",
                2, 2, MontageSpeicher),
            Beispiel("montage-unterverteilung", "montage", "Montage Unterverteilung Werkstatt",
                "Neuer Verteiler mit beschrifteten Schutzschaltern, Isolationsmessung der Zuleitung und benannten offenen Prüfungen.",
                1, 2, MontageUnterverteilung),
            Beispiel("werkzeug-ausgabe-messkoffer", "werkzeug", "Ausgabe Messtasche MT-3",
                "Ausgabe einer Messtasche mit Zubehörliste und Prüfmittel-Etikett auf dem Messgerät.",
                1, 2, WerkzeugAusgabe),
            Beispiel("werkzeug-ruecknahme-bohrhammer", "werkzeug", "Rücknahme Bohrhammer BH-26",
                "Rücknahme mit bekannten Gebrauchsspuren und fehlendem Koffer als offener Klärung.",
                1, 2, WerkzeugRuecknahme),
        ];
    }

    /// <summary>
    /// Water in an installation shaft: one point using the short einsatz field set (einsatzort,
    /// anlass, ausgefuhrte_arbeit, offene_frage) and a derived detail crop.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) EinsatzWasserleitung(string ordner)
    {
        var aufbau = new Aufbau(ordner, "einsatz", "EB-2026-021",
            "Wasser im Installationsschacht (fiktiv)", "AU-0121 (Muster)", Datum(11, 19),
            Haustechnik, Hausverwaltung, "Musterallee 3, 00000 Musterstadt (fiktiv)", "K. Probe", 1);

        // The file names and times (09:14, 09:17) are what the report shows for the two photos.
        // The image content comes from the Echtfotos keys.
        var fotos = aufbau.Fotos(new Foto("IMG_0412.jpg", "09:14", Echtfotos.Foto("service/installationsschacht-wasser")),
            new Foto("IMG_0415.jpg", "09:17", Echtfotos.Foto("service/installationsschacht-abfluss")));

        var punkt = aufbau.Punkt("Installationsschacht hinter der Küche, Haus 3",
            ("einsatzort", "Erdgeschoss, Installationsschacht hinter der Küche, Revisionstür im Flur"),
            ("anlass", "Meldung der Hausverwaltung: Unter der Revisionstür tritt Wasser aus, im Flur riecht es nach Abwasser."),
            ("ausgefuhrte_arbeit", "Revisionstür geöffnet: Der Boden des Schachts steht unter Wasser, darauf schwimmen graue Ablagerungen. Spüle und Geschirrspüler bis zur Reparatur gesperrt (Hinweis an der Spüle), Wasser abgesaugt, Boden gereinigt."),
            ("offene_frage", "An der Muffe des Fallrohrs haften bräunliche Ablagerungen; dort wird die Undichtigkeit vermutet (nicht geprüft). Nächster Schritt: Fallrohr nach dem Trocknen mit Wasser belasten, die Muffe beobachten und danach abdichten oder tauschen."));

        aufbau.Zu(punkt, fotos[0], "ubersicht", "Schacht bei Ankunft: Boden unter Wasser", "Links das Fallrohr mit Abzweig, in der Mitte die gedämmten Wasserleitungen. Auf dem Wasser schwimmen graue Ablagerungen.");
        Markiere(fotos[0], Rahmen(0.22, 0.53, 0.7, 0.88, Markierungsfarbe.Rot), Beschriftung(0.47, 0.455, "stehendes Wasser", Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[1], "detail", "Fallrohr mit Abzweig: Ablagerungen an der Muffe", "");
        Markiere(fotos[1], Kreis(0.1, 0.02, 0.32, 0.18, Markierungsfarbe.Rot), Beschriftung(0.33, 0.2, "Muffe", Markierungsfarbe.Rot));
        // Detail derives a new cropped image from fotos[1] using the Rechteck, with its own
        // caption. The crop is taken after fotos[1] has been marked.
        var ausschnitt = aufbau.Detail(fotos[1], new Rechteck(0.04, 0, 0.36, 0.3), "Ausschnitt: bräunliche Ablagerungen an der Muffe des Fallrohrs", "");
        // The crop must be attached to the point separately. Its caption is reused through
        // Kurztext so the text appears only once in this method.
        aufbau.Zu(punkt, ausschnitt, "detail", ausschnitt.Kurztext, "");
        return aufbau.Fertig();
    }

    /// <summary>
    /// Loose shutter holder on an outside wall: one point and two photos, both cropped from their
    /// sources with a Rechteck.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) EinsatzFensterbeschlag(string ordner)
    {
        var aufbau = new Aufbau(ordner, "einsatz", "EB-2026-034",
            "Fensterladen hält nicht (fiktiv)", "AU-0134 (Muster)", Datum(12, 2),
            Gebaeudeservice, Hausverwaltung, "Am Musterhof 7, 00000 Musterstadt (fiktiv)", "T. Muster", 1);

        // Both sources are narrowed vertically with a Rechteck that spans the full width, from 0
        // to 1, in the first coordinate pair.
        var fotos = aufbau.Fotos(new Foto("DSC_2207.jpg", "10:20", Echtfotos.Foto("service/ladenhalter-putz", new Rechteck(0, 0.15, 1, 0.75))),
            new Foto("DSC_2209.jpg", "10:22", Echtfotos.Foto("service/ladenhalter-nah", new Rechteck(0, 0.12, 1, 0.75))));

        var punkt = aufbau.Punkt("Erdgeschoss Ostseite, linker Laden am Küchenfenster",
            ("einsatzort", "Wohnhaus, Erdgeschoss Ostseite, linker Fensterladen am Küchenfenster"),
            ("anlass", "Mieterangabe: Der Laden lässt sich nicht mehr feststellen und schlägt bei Wind gegen die Wand."),
            ("ausgefuhrte_arbeit", "Ladenhalter geprüft: Der Putz um seinen Fuß ist ausgebrochen, daneben laufen Risse; der Halter lässt sich von Hand bewegen. Laden bis zur Reparatur offen festgebunden, Mieter informiert."),
            ("offene_frage", "Ob der Dübel im Mauerwerk noch trägt, ist ohne Ausbau nicht beurteilbar (Vermutung: Putz um den Dübel gelockert). Nächster Schritt: Halter ausbauen, Putz ausbessern und den Halter mit neuem Dübel setzen."));

        aufbau.Zu(punkt, fotos[0], "ubersicht", "Unterkante des Ladens, Ladenhalter in der Hauswand", "Links vom Halter verlaufen Risse im Außenputz.");
        // The circle marks the holder and the arrow with its label points to the plaster cracks
        // named in the note. All three markings are red.
        Markiere(fotos[0], Kreis(0.4, 0.33, 0.54, 0.63, Markierungsfarbe.Rot),
            Pfeil(0.12, 0.84, 0.22, 0.69, Markierungsfarbe.Rot),
            Beschriftung(0.04, 0.85, "Risse im Putz", Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[1], "detail", "Ladenhalter von nahem: Fuß in der ausgebrochenen Vertiefung", "Am Fuß des Halters ist der Putz ringsum ausgebrochen.");
        // The close-up gets only a circle around the holder's foot. The break-out is described in
        // the note instead of a label.
        Markiere(fotos[1], Kreis(0.16, 0.16, 0.33, 0.54, Markierungsfarbe.Rot));
        return aufbau.Fertig();
    }
}
