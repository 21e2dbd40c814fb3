/*
 * Builds fictional sample report projects for leak inspections and field-service work, and lists
 * the field-service ones as catalog entries. Every builder follows one path. It creates a new
 * Aufbau for the folder and project header, registers the pictures with Fotos and then uses them
 * by index, and creates points with key/value fields through Punkt. It then attaches photos or
 * Detail crops to a point under a role key with Zu, optionally calls Markiere or Schwaerze on a
 * photo, and calls Fertig last, returning its result. The catalog passes most builders as method
 * groups, so they are not invoked there. In each shown builder, the category string given to
 * Aufbau equals the category of its catalog entry, and the entry's two numbers equal its count of
 * points and of photos passed to Fotos.
 */
using System.Collections.Generic;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Gestaltete Vorlagenbeispiele für Leckagen mit Feuchtemessung, Fahrzeugübergaben und
/// -rückgaben, Objektservice und Sturmschäden. Alle Namen, Adressen und Kennungen sind
/// fiktiv; Vermutungen sind als Vermutungen angegeben, abgelesene Werte tragen die Einheit.
/// </summary>
public static partial class Vorlagenbeispiele
{
    // Die Foto-Schlüssel sind mit dem Motiv des zugehörigen Vorlagenbeispiels gezeichnet.
    // Leckage: Außenwandfeuchte: Messung über dem Sockel an der Fuge,
    // dazu eine Detailaufnahme der grünlich-grauen Verfärbung im Mauerwerk.
    private static (ProjektAblage Ablage, Projekt Projekt) LeckageAussenwand(string ordner)
    {
        // Header for the wall sample. Its category "leckage" is the same key LeckageHeizungskeller
        // passes, and the folder comes in from the caller unchanged.
        var a = new Aufbau(ordner, "leckage", "FL-2026-021",
            "Feuchte an der Außenwand im Keller (fiktiv)", "AU-1421 (Muster)",
            Datum(11, 9), Hausverwaltung, Eigentuemer,
            "Musterallee 3, Keller, Außenwand Nord (fiktiv)", "C. Beispiel", 1);
        // Both photos come from the same real-photo source. The second adds a Rechteck of
        // fractions between 0 and 1, so the close-up of the meter display is cut from the same
        // picture as the overview. bilder[0] and bilder[1] below refer to these in argument order.
        var bilder = a.Fotos(
            new Foto("FL021_1.jpg", "11:00", Echtfotos.Foto("bau/feuchtemessung-mauerwerk")),
            new Foto("FL021_2.jpg", "11:01",
                Echtfotos.Foto("bau/feuchtemessung-mauerwerk", new Rechteck(0.44, 0.38, 0.34, 0.28))));
        // One point holds all findings of the measurement, and each tuple is a field key with its
        // text. Observation, instrument, reading, conditions and guess sit under separate keys.
        // The reading 158,7 Digits reappears in the caption of the meter photo further down, so a
        // changed value has to be edited in both places.
        var p = a.Punkt("Kelleraußenwand Nord, Mauerwerk über dem Sockel",
            ("raum_und_flache",
                "Keller, Außenwand Nord: gekalktes Mauerwerk direkt über dem Betonsockel, "
                + "Messstelle an der Lagerfuge"),
            ("beobachtung",
                "Mauerwerk mit rauer, fleckiger Kalkoberfläche, links grünlich-graue Verfärbungen in den Steinen. "
                + "Kein Wasserfilm, keine Tropfen zu sehen."),
            ("messgerat", "Feuchteindikator mit Kugelsonde (zerstörungsfreie Messung)"),
            ("wert_und_einheit",
                "158,7 Digits an der Fuge über dem Sockel (untere Anzeigezeile); Digits sind "
                + "Vergleichswerte des Geräts, keine Materialfeuchte in Prozent. Vergleichsmessung an "
                + "trockener Wand: nicht durchgeführt."),
            ("messbedingungen",
                "Sonde von Hand an die Fuge gedrückt; Raumtemperatur und Luftfeuchte nicht gemessen"),
            ("vermutung",
                "Vermutung: Feuchte dringt von außen ins Mauerwerk ein; Tauwasser ist mit einem "
                + "einzelnen Wert nicht auszuschließen."));
        // Entwurf: Messstelle (Übersicht) und Anzeige des Feuchteindikators (Messanzeige).
        a.Zu(p, bilder[0], "ubersicht",
            "Messstelle über dem Sockel, Kugelsonde an der Fuge (Kreis)");
        // The circle is drawn on the overview photo after it is attached, matching the word Kreis
        // in the caption just above. The detail below is cut from this same photo.
        Markiere(bilder[0], [Kreis(0.47, 0.26, 0.61, 0.38, Markierungsfarbe.Rot)]);
        // Detail derives a new image from bilder[0] for the given region and stores the caption.
        // The next line reads that caption back through Kurztext, so the text is written only
        // once.
        var detail = a.Detail(bilder[0], new Rechteck(0.02, 0.22, 0.3, 0.16),
            "Grünlich-graue Verfärbung im Mauerwerk links");
        a.Zu(p, detail, "detail", detail.Kurztext);
        // The fourth argument adds a longer note beside the short caption. It repeats that Digits
        // are device-relative values, so the display photo is not read as a moisture percentage on
        // its own.
        a.Zu(p, bilder[1], "messanzeige", "Anzeige des Feuchteindikators: unten 158,7 Digits",
            "Digits sind Vergleichswerte des Geräts, keine Materialfeuchte in Prozent.");
        // Fertig closes the build and yields the (Ablage, Projekt) pair this method returns. Every
        // builder here calls it last, after all attachments and markings.
        return a.Fertig();
    }

    // Leckage: Wasser im Heizungskeller: ganze Bodenfläche, Wasseroberfläche und
    // abgeplatzte Wand werden unverändert gezeigt.
    private static (ProjektAblage Ablage, Projekt Projekt) LeckageHeizungskeller(string ordner)
    {
        // Header for the flooded-cellar sample, sharing the "leckage" category with
        // LeckageAussenwand.
        var a = new Aufbau(ordner, "leckage", "FL-2026-026",
            "Wasser am Boden Heizungskeller (fiktiv)", "AU-1426 (Muster)",
            Datum(11, 22), Haustechnik, Eigentuemergemeinschaft,
            "Musterweg 8, Heizungskeller (fiktiv)", "K. Probe", 1);
        // The second photo is a crop of the same picture as the first, so the water-surface
        // close-up and the room overview show the same scene.
        var bilder = a.Fotos(
            new Foto("FL026_1.jpg", "08:30", Echtfotos.Foto("bau/heizungskeller-wasser")),
            new Foto("FL026_2.jpg", "08:33",
                Echtfotos.Foto("bau/heizungskeller-wasser", new Rechteck(0.3, 0.36, 0.52, 0.5))));
        // Unlike the wall sample, this point has no instrument or reading fields. The observation
        // text states that the water depth was not measured instead of just omitting it.
        var p = a.Punkt("Heizungskeller, Boden",
            ("raum_und_flache",
                "Heizungskeller, ganze Bodenfläche vom Zugang bis zur hinteren Wand"),
            ("beobachtung",
                "Wasser steht auf dem ganzen Boden, darauf schwimmen Putz- und Farbteile. Rote Schläuche "
                + "und einige Ziegelsteine liegen im Wasser. An der rechten Wand ist der Putz großflächig "
                + "abgeplatzt, das Ziegelmauerwerk liegt frei. Wassertiefe nicht gemessen, der Raum wurde "
                + "nur vom Zugang aus angesehen."),
            ("vermutung",
                "Vermutung: Grundwasser oder Rückstau aus dem Kanal; eine undichte Leitung ist nicht "
                + "auszuschließen. Aus den Aufnahmen nicht unterscheidbar."));
        // Entwurf: Raumaufnahme (Übersicht), Detail der abgeplatzten Wand, Wasseroberfläche (Detail).
        a.Zu(p, bilder[0], "ubersicht",
            "Heizungskeller vom Zugang: Wasser auf dem ganzen Boden, Schläuche im Wasser");
        // The region cut from the overview matches the caption about the right wall. As in the
        // wall sample, the caption given here is reused through Kurztext on the next line.
        var detail = a.Detail(bilder[0], new Rechteck(0.6, 0, 0.4, 0.45),
            "Rechte Wand: Putz abgeplatzt, Ziegel frei");
        a.Zu(p, detail, "detail", detail.Kurztext);
        // Two entries on this point use the role "detail": the crop above and this second photo.
        // Nothing in this code makes a role key unique per point.
        a.Zu(p, bilder[1], "detail",
            "Wasseroberfläche mit Putz- und Farbteilen, Schläuche im Wasser");
        return a.Fertig();
    }

    // Betrieb und Außendienst: Beispiele für Fahrzeuge, Objektservice, Witterung,
    // Inventar und Muster; jedes Szenario dokumentiert ein anderes Ziel.
    private static IEnumerable<Vorlagenbeispiel> BetriebUndAussendienst() =>
    [
        // Zustand eines Servicewagens bei der Übergabe, Kennzeichen geschwärzt.
        Beispiel("fahrzeug-servicewagen-uebergabe", "fahrzeug",
            "Übergabe Servicewagen SW-04",
            "Heckansicht mit geschwärztem Kennzeichen, rechte Seite mit bekanntem Vorschaden im Ausschnitt; "
            + "Kilometerstand abgelesen.",
            1, 2, FahrzeugServicewagen),
        // Rückgabe Mietfahrzeug: früherer Vorschaden und neu beobachteter Schaden getrennt.
        Beispiel("fahrzeug-transporter-rueckgabe", "fahrzeug",
            "Rückgabe Mietfahrzeug Transporter",
            "Rückgabe mit neu beobachtetem Loch im Stoßfänger und bekanntem Rost am Schweller; "
            + "frühere und neue Schäden getrennt.",
            1, 3, FahrzeugTransporter),
        // Grundreinigung: vorher und nachher im selben Raum als Bildpaar, mit einem
        // nicht ausgeräumten Punkt als Restpunkt.
        Beispiel("objektservice-werkstattboden", "objektservice",
            "Grundreinigung Hallenboden",
            "Hallenboden im selben Raum vor und nach der Reinigung; eine nicht ausgeräumte Bodenrinne ist "
            + "als Restpunkt benannt.",
            1, 2, ObjektserviceWerkstatt),
        // Unterhaltsreinigung: bearbeitete Flächen, verschlossener Raum als Restpunkt.
        Beispiel("objektservice-buero", "objektservice",
            "Unterhaltsreinigung Büro 1. OG",
            "Büro nach der Teppichreinigung und Teeküche nach der Unterhaltsreinigung; ein verschlossener "
            + "Raum ist benannt.",
            2, 2, ObjektserviceBuero),
        // Sturmschaden: fehlende Ziegel in Umfeld und Detail, Angabe Dritter getrennt.
        Beispiel("witterung-sturm-dach", "witterung",
            "Sturmschaden am Turmdach",
            "Fehlende Dachziegel im Umfeld und im Detail, ein mögliches Bruchstück als Vermutung; "
            + "die Angabe des Küsters bleibt getrennt.",
            1, 2, WitterungSturmDach),
        // Starkregen: Wasser im Lagerkeller, Wasserhöhe und Eintrittsweg offen.
        Beispiel("witterung-starkregen-keller", "witterung",
            "Wasser im Lagerkeller nach Starkregen",
            "Kelleraußentreppe mit Wasser vor und hinter der Kellertür, Tauchpumpe im Einsatz; "
            + "Wasserhöhe und Eintrittsweg sind nicht festgestellt.",
            1, 2, WitterungStarkregen),
        // Inventur nach dem Galerie-Layoutmuster: Gesamtansicht, Inventaretikett und
        // Gerätekennzeichnung.
        Beispiel("inventar-pruefgeraete", "inventar",
            "Inventur Prüfgeräte Werkstatt",
            "Multimeter und Ersatzteilkarton mit Gesamtansicht, Inventaretikett und Gerätekennzeichnung.",
            2, 5, AusLayoutmuster(Musterlayouts.Galerie)),
        // Gerät ohne Inventaretikett und mit unlesbarem Typenschild; die fehlende
        // Seriennummer ist begründet.
        Beispiel("inventar-baustellengeraete", "inventar",
            "Inventur Baustellengeräte",
            "Rüttelplatte ohne Inventaretikett und mit unlesbarem Typenschild, Tauchpumpe mit Etikett; "
            + "die fehlende Seriennummer ist begründet.",
            2, 2, InventarBaustellengeraete),
        // Fliesenauswahl: zwei Referenzböden als Muster, Oberfläche im Ausschnitt.
        Beispiel("muster-fliesen", "muster",
            "Fliesenauswahl für ein Bad",
            "Zwei verlegte Referenzböden als Muster; unterschiedliche Räume und Beleuchtung sind vermerkt, "
            + "Oberfläche im Ausschnitt.",
            1, 2, MusterFliesen),
        // Putzstruktur: zwei Spritzputze an Bestandsfassaden, Aufnahmebedingungen vermerkt.
        Beispiel("muster-putz", "muster",
            "Putzstruktur für eine Fassade",
            "Zwei Spritzputze an Bestandsfassaden mit unterschiedlicher Körnung und Farbe; die "
            + "Aufnahmebedingungen sind vermerkt.",
            1, 2, MusterPutz),
    ];

    // Fahrzeug-Übergabe: Gesamtansicht mit geschwärztem Kennzeichen,
    // bekannter Vorschaden im Ausschnitt, Kilometerstand abgelesen.
    private static (ProjektAblage Ablage, Projekt Projekt) FahrzeugServicewagen(string ordner)
    {
        // Category "fahrzeug", one point and two photos match the catalog entry
        // fahrzeug-servicewagen-uebergabe and its numbers 1 and 2.
        var a = new Aufbau(ordner, "fahrzeug", "FZ-2026-018",
            "Übergabe Servicewagen SW-04 (fiktiv)", "AU-2218 (Muster)",
            Datum(7, 14), Kanalbetrieb, "Kanalservice Muster GmbH, Fuhrpark (fiktiv)",
            "Betriebshof, Musterstraße 1 (fiktiv)", "B. Muster", 1);
        // Heckansicht mit eingesetztem Schild; das Kennzeichen wird danach geschwärzt.
        var (heck, heckKennzeichen) = Echtfotos.MitSchild("betrieb/kastenwagen-heck",
            new Rechteck(0.196, 0.636, 0.126, 0.07), "XX-KM 1104");
        // The first photo is the image MitSchild returned, not a fresh Echtfotos.Foto call, so the
        // blackout below applies to the picture that carries the inserted sign text.
        var bilder = a.Fotos(
            new Foto("SW04_1.jpg", "07:30", heck),
            new Foto("SW04_2.jpg", "07:33",
                Echtfotos.Foto("betrieb/kastenwagen-heck", new Rechteck(0.46, 0.22, 0.52, 0.62))));
        // Schwaerze receives MitSchild's second result rather than a repeated Rechteck literal, so
        // the blacked-out area stays tied to where the sign was placed. It needs bilder[0], which
        // is why it comes after Fotos.
        a.Schwaerze(bilder[0], heckKennzeichen);
        // The fahrzeug_id text says the plate is blacked out in the picture, which holds only
        // because of the Schwaerze call above. The mileage is plain digits without unit or
        // separators.
        var p = a.Punkt("Servicewagen SW-04",
            ("fahrzeug_id", "SW-04 (Kennzeichen im Bild geschwärzt)"),
            ("vorgang", "Übergabe an K. Probe zum Dienstbeginn"),
            ("kilometerstand", "48213"),
            ("zubehor", "Warndreieck, Verbandkasten, Warnweste, 4 Leitkegel; Kanalkamera nicht im Fahrzeug"),
            ("vorschaden",
                "Kleine Roststelle an der Unterkante der Beifahrertür, etwa 2 cm – bekannt aus der Übergabe "
                + "vom 01.06.2026 (FZ-2026-011)"),
            ("offener_punkt",
                "Keine neuen Schäden festgestellt; Unterboden und Dach nicht besichtigt. "
                + "Kilometerstand abgelesen, nicht fotografiert."));
        // Entwurf: Heckbereich und Seite (Übersicht), bekannter Vorschaden an der Tür (Detail).
        a.Zu(p, bilder[0], "aussenansicht", "Heck und rechte Seite, Kennzeichen geschwärzt");
        // The note names a yellow circle, and the Markiere call right after draws exactly that, so
        // caption and marking must be changed together.
        a.Zu(p, bilder[1], "aussenansicht", "Rechte Seite mit Schiebetür und Beifahrertür",
            "Bekannter Vorschaden an der Unterkante der Beifahrertür (gelber Kreis).");
        // In this file yellow marks damage already known from an earlier record (here and on the
        // sill in FahrzeugTransporter), and red marks newly seen damage.
        Markiere(bilder[1], [Kreis(0.43, 0.83, 0.54, 0.93, Markierungsfarbe.Gelb)]);
        // The crop is taken from the marked side view and narrows to the door edge. Its caption is
        // reused by the next Zu through Kurztext.
        var detail = a.Detail(bilder[1], new Rechteck(0.37, 0.7, 0.18, 0.24),
            "Bekannter Vorschaden: kleine Roststelle an der Beifahrertür");
        a.Zu(p, detail, "detail", detail.Kurztext);
        return a.Fertig();
    }

    // Rückgabe Mietfahrzeug: neu gesehener Schaden im Stoßfänger und bekannter
    // Schweller-Rost aus dem Übergabeprotokoll, getrennt benannt.
    private static (ProjektAblage Ablage, Projekt Projekt) FahrzeugTransporter(string ordner)
    {
        // One point and three photos here, matching the numbers 1 and 3 in the catalog entry
        // fahrzeug-transporter-rueckgabe.
        var a = new Aufbau(ordner, "fahrzeug", "FZ-2026-021",
            "Rückgabe Mietfahrzeug Transporter TR-2 (fiktiv)", "AU-2221 (Muster)",
            Datum(12, 8), "Fuhrpark Muster GmbH (fiktiv)", Musterkunde,
            "Mietstation, Beispielplatz 4 (fiktiv)", "B. Muster", 1);
        // MitSchild gets a flag and a second Rechteck beyond the arguments used in the service-van
        // sample. As there, its second result is kept for the blackout further down.
        var (heck, heckKennzeichen) = Echtfotos.MitSchild("betrieb/transporter-heck-rost",
            new Rechteck(0.083, 0.59, 0.192, 0.086), "XX-FM 204",
            true, new Rechteck(0.0, 0.08, 0.66, 0.84));
        // All three photos come from one source picture: the first with the inserted sign, the
        // other two as crops. The captions below address the bumper hole as bilder[1] and the sill
        // rust as bilder[2].
        var bilder = a.Fotos(
            new Foto("TR2_1.jpg", "17:02", heck),
            new Foto("TR2_2.jpg", "17:04",
                Echtfotos.Foto("betrieb/transporter-heck-rost",
                    new Rechteck(0.02, 0.655, 0.48, 0.24))),
            new Foto("TR2_3.jpg", "17:06",
                Echtfotos.Foto("betrieb/transporter-heck-rost",
                    new Rechteck(0.5, 0.56, 0.38, 0.36))));
        // Blacked out only on bilder[0], the one photo built from MitSchild.
        a.Schwaerze(bilder[0], heckKennzeichen);
        // New and known damage are kept under separate keys. vorschaden quotes the handover
        // record, and offener_punkt holds what was newly seen, which is the split the catalog
        // description promises.
        var p = a.Punkt("Transporter TR-2",
            ("fahrzeug_id", "TR-2 (Kennzeichen im Bild geschwärzt)"),
            ("vorgang", "Rückgabe durch Musterkunde GmbH nach der Miete vom 05. bis 08.12.2026"),
            ("kilometerstand", "112486"),
            ("zubehor", "Warndreieck, Verbandkasten, Warnweste – vollständig (nicht fotografiert)"),
            ("vorschaden",
                "Laut Übergabeprotokoll vom 05.12.2026: Rost am hinteren Stoßfänger und am Schweller rechts, "
                + "Lack der Hecktüren matt."),
            ("offener_punkt",
                "Neu beobachtet: Loch von etwa 2 cm im hinteren Stoßfänger rechts der Mitte, Rand rostig; "
                + "im Übergabeprotokoll nicht vermerkt. Wann es entstanden ist, ist aus den Aufnahmen nicht "
                + "ablesbar; Klärung mit dem Mieter."));
        // Entwurf: Heckansicht (Übersicht), neuer Schaden im Stoßfänger (Detail, rot),
        // bekannter Schweller-Rost aus dem Protokoll (Detail, gelb).
        a.Zu(p, bilder[0], "aussenansicht", "Heckansicht, Kennzeichen geschwärzt");
        // The red circle on the overview points at the new bumper damage that bilder[1] shows up
        // close. Red here and yellow on bilder[2] follow the new-versus-known split of the fields.
        Markiere(bilder[0], [Kreis(0.37, 0.79, 0.47, 0.89, Markierungsfarbe.Rot)]);
        a.Zu(p, bilder[1], "detail", "Neu: Loch im hinteren Stoßfänger mit rostigem Rand (Kreis)");
        Markiere(bilder[1], [Kreis(0.46, 0.36, 0.61, 0.72, Markierungsfarbe.Rot)]);
        a.Zu(p, bilder[2], "detail", "Bekannt laut Protokoll: Rost am Schweller rechts (gelb)");
        // The only yellow marking in this builder; it matches the "(gelb)" in the caption right
        // before it.
        Markiere(bilder[2], [Kreis(0.10, 0.42, 0.82, 0.82, Markierungsfarbe.Gelb)]);
        return a.Fertig();
    }

    // Grundreinigung: vorher und nachher als Paar im selben Raum.
    private static (ProjektAblage Ablage, Projekt Projekt) ObjektserviceWerkstatt(string ordner)
    {
        // Category "objektservice", one point and two photos, matching the numbers 1 and 2 of
        // catalog entry objektservice-werkstattboden.
        var a = new Aufbau(ordner, "objektservice", "OS-2026-044",
            "Grundreinigung Hallenboden Technikraum (fiktiv)", "AU-2344 (Muster)",
            Datum(11, 28), Gebaeudeservice, Werkstatt,
            "Beispielweg 2, Werkstattgebäude, Untergeschoss (fiktiv)", "D. Probe", 1);
        // Beide Bilder sind Ausschnitte derselben Vorher-Nachher-Aufnahme.
        var bilder = a.Fotos(
            new Foto("OS044_1.jpg", "06:10",
                Echtfotos.Foto("betrieb/hallenboden-vorher-nachher", new Rechteck(0, 0.345, 0.8, 0.655))),
            new Foto("OS044_2.jpg", "09:40",
                Echtfotos.Foto("betrieb/hallenboden-vorher-nachher", new Rechteck(0, 0, 0.33, 0.325))));
        // restpunkt gives the reason the gutter was left uncleaned. nachster_termin is a
        // yyyy-MM-dd string, unlike the dd.MM.yyyy dates written inside other field texts.
        var p = a.Punkt("Technikraum Untergeschoss, Hallenboden",
            ("objektbereich",
                "Technikraum im Untergeschoss des Werkstattgebäudes, Hallenboden ca. 120 m²"),
            ("aufgabe", "Grundreinigung nach Bauarbeiten: Staub und Fußspuren aufnehmen, Boden nass reinigen"),
            ("arbeitsergebnis",
                "Staub und Fußspuren entfernt, der Boden glänzt gleichmäßig; trocken übergeben."),
            ("restpunkt", "Bodenrinne mit Gitterrost vorne rechts nicht ausgeräumt, weil der Rost verschraubt ist."),
            ("nachster_termin", "2027-02-26"));
        // Entwurf: vorher (Übersicht Raum) und nachher (bearbeitete Fläche).
        a.Zu(p, bilder[1], "bearbeitete_flache", "Hallenboden nach der Reinigung, 09:40 Uhr");
        // The before photo is attached after the after photo. The times in both captions, 06:10
        // here and 09:40 above, repeat the times given to Foto, so changing a time means editing
        // both places.
        a.Zu(p, bilder[0], "vorher", "Vor der Reinigung, 06:10 Uhr",
            "Staub und Fußspuren auf dem ganzen Boden; Eimer und Kabel liegen noch im Raum, rechts die "
            + "Bodenrinne mit Gitterrost.");
        // The detail is cut from bilder[1], the after picture, and filed as "nachher". The
        // before/after pair is therefore "vorher" on bilder[0] and "nachher" on this crop.
        var detail = a.Detail(bilder[1], new Rechteck(0.03, 0.42, 0.6, 0.4),
            "Boden nach der Reinigung, Leuchten spiegeln sich");
        a.Zu(p, detail, "nachher", detail.Kurztext);
        return a.Fertig();
    }

    // Unterhaltsreinigung: zwei Räume derselben Begehung, bearbeitete
    // Flächen, verschlossener Raum als Restpunkt.
    private static (ProjektAblage Ablage, Projekt Projekt) ObjektserviceBuero(string ordner)
    {
        // Two points in one build, matching the numbers 2 and 2 for points and photos in catalog
        // entry objektservice-buero.
        var a = new Aufbau(ordner, "objektservice", "OS-2026-047",
            "Unterhaltsreinigung Büro 1. OG (fiktiv)", "AU-2347 (Muster)",
            Datum(12, 4), Gebaeudeservice, Musterkunde,
            "Beispielplatz 4, 1. OG (fiktiv)", "D. Probe", 1);
        // Büro nach der Teppichreinigung, Teeküche nach der Unterhaltsreinigung;
        // der Kühlschrank war nicht beauftragt.
        var bilder = a.Fotos(
            new Foto("OS047_1.jpg", "17:30", Echtfotos.Foto("betrieb/buero-teppichreinigung")),
            new Foto("OS047_2.jpg", "18:40", Echtfotos.Foto("betrieb/teekueche")));
        // Each room gets its own point. The Zu calls below name buero or kueche explicitly, so a
        // photo lands under the point passed, not simply under the most recently created one.
        var buero = a.Punkt("Büro 1.04",
            ("objektbereich", "Büro 1.04"),
            ("aufgabe", "Unterhaltsreinigung; Teppichboden mit Sprühextraktion gereinigt"),
            ("arbeitsergebnis",
                "Teppich vollflächig gereinigt, Fußleisten und Fensterbank feucht gewischt. "
                + "Das Gerät stand bei der Aufnahme noch im Raum.")
            , ("restpunkt", "Raum 1.06 war verschlossen und wurde nicht gereinigt."),
            ("nachster_termin", "2026-12-11"));
        a.Zu(buero, bilder[0], "bearbeitete_flache",
            "Büro 1.04 nach der Teppichreinigung, Gerät noch im Raum");
        // Crop from the office photo only; the kitchen gets its own crop from bilder[1] further
        // down.
        var detail = a.Detail(bilder[0], new Rechteck(0.62, 0.62, 0.36, 0.26),
            "Teppich nach der Reinigung, Flor gleichmäßig");
        a.Zu(buero, detail, "nachher", detail.Kurztext);
        // Same field keys as the office point. The next-date string is repeated separately in each
        // point, so both copies must be edited when it changes.
        var kueche = a.Punkt("Teeküche 1.08",
            ("objektbereich", "Teeküche 1.08"),
            ("aufgabe", "Unterhaltsreinigung: Spüle, Arbeitsflächen, Tisch, Boden"),
            ("arbeitsergebnis", "Spüle, Arbeitsflächen, Tisch und Boden gereinigt."),
            ("restpunkt", "Kühlschrank nicht gereinigt (nicht beauftragt)."),
            ("nachster_termin", "2026-12-11"));
        a.Zu(kueche, bilder[1], "bearbeitete_flache", "Teeküche nach der Reinigung");
        var detailKueche = a.Detail(bilder[1], new Rechteck(0.0, 0.4, 0.4, 0.3),
            "Spüle und Arbeitsfläche nach der Reinigung");
        a.Zu(kueche, detailKueche, "nachher", detailKueche.Kurztext);
        return a.Fertig();
    }

    // Sturmschaden am Turmdach: Umfeld mit markierter Fehlstelle und möglichem
    // Bruchstück, Detail der fehlenden Ziegel; die Angabe des Küsters bleibt getrennt.
    private static (ProjektAblage Ablage, Projekt Projekt) WitterungSturmDach(string ordner)
    {
        // Category "witterung". The file names below encode the same times as the second Foto
        // argument, a naming that differs from the numbered file names in the other builders.
        var a = new Aufbau(ordner, "witterung", "WS-2026-006",
            "Sturmschaden Turmdach (fiktiv)", "AU-2406 (Muster)",
            Datum(12, 7), "Dachdeckerei Muster (fiktiv)", "Kirchengemeinde Muster (fiktiv)",
            "Musterring 5, Kirchturm (fiktiv)", "E. Muster", 1);
        // As in ObjektserviceBuero, the two photos come from two separate sources rather than
        // being crops of one picture.
        var bilder = a.Fotos(
            new Foto("Turm_0915.jpg", "09:15", Echtfotos.Foto("betrieb/turm-dach-sturm")),
            new Foto("Turm_0920.jpg", "09:20", Echtfotos.Foto("betrieb/turm-dach-fehlstelle")));
        // Ein Punkt für die Dachfläche; die Angabe Dritter und der mögliche
        // Zusammenhang sind nicht selbst beobachtet.
        var p = a.Punkt("Turmdach, Dachfläche zur Straße",
            ("objekt", "Kirchturm, Zeltdach mit Dachziegeln, Dachfläche zur Straße"),
            ("zeitpunkt_der_feststellung",
                "07.12.2026, 09:10 Uhr, Sichtprüfung vom Boden mit Teleobjektiv"),
            ("sichtbarer_zustand",
                "Im unteren Drittel der Dachfläche fehlen zwei bis drei Dachziegel; Lattung und der dunkle "
                + "Dachraum sind sichtbar, eine Unterspannbahn ist nicht zu erkennen. Die Kanten der "
                + "Nachbarziegel sind teils abgebrochen. An der Traufe darunter liegt ein heller "
                + "Gegenstand, vermutlich ein Bruchstück (nicht aus der Nähe gesehen)."),
            ("information_dritter",
                "Laut Küster lagen am Morgen des 06.12.2026 nach der Sturmnacht Ziegelstücke vor "
                + "dem Turm. Ein Zusammenhang mit dem Sturm ist eine Annahme und nicht selbst beobachtet."),
            ("weiteres_vorgehen",
                "Öffnung mit dem Hubsteiger provisorisch abdecken; Dachziegel ersetzen und Lattung prüfen, "
                + "Angebot folgt."));
        // Entwurf: Turm von der Straße (Umfeldübersicht), fehlende Ziegel (Detail).
        a.Zu(p, bilder[0], "umfeld", "Kirchturm von der Straße, 07.12.2026",
            "Fehlstelle in der Dachdeckung (Kreis); an der Traufe ein heller Gegenstand, "
            + "vermutlich ein Bruchstück (Pfeil).");
        // Three markings on the overview: a circle for the gap in the tiles, an arrow toward the
        // light object at the eaves, and a label with a question mark that keeps the guessed
        // fragment visibly a guess. The caption above names Kreis and Pfeil, so removing a marking
        // means changing that text too.
        Markiere(bilder[0], [
            Kreis(0.36, 0.39, 0.51, 0.45, Markierungsfarbe.Rot),
            Pfeil(0.66, 0.56, 0.47, 0.482, Markierungsfarbe.Rot),
            Beschriftung(0.52, 0.57, "Bruchstück?", Markierungsfarbe.Rot),
        ]);
        a.Zu(p, bilder[1], "detail", "Fehlende Dachziegel, Lattung sichtbar");
        // Markiere is called at most once per photo in this file, with all markings for that photo
        // passed together in one collection.
        Markiere(bilder[1], [Kreis(0.34, 0.32, 0.6, 0.64, Markierungsfarbe.Rot)]);
        return a.Fertig();
    }
}
