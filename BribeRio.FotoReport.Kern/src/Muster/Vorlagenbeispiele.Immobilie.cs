/*
 * Builds eight sample projects in four groups, each tagged with a category string: "verdeckt",
 * "objektuebergabe", "zaehler" and "nachkontrolle". Every method takes a folder path and creates
 * its own Aufbau with project number, title, order number, date, two parties, location and a
 * person. It then registers the photos, creates one or more points with key/text fields, and links
 * photos or cropped details to a point through Zu with a role key and a caption. Marks are added
 * with Markiere. Fertig is called last and its (ProjektAblage, Projekt) pair is returned. Photo
 * indices, marker numbers and captions refer to each other by hand, so changing one means checking
 * the others.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Vorlagenbeispiele
{
    // ----------------------------------------------------------- Verdeckte Arbeiten

    private static (ProjektAblage, Projekt) VerdecktVorwand(string ordner)
    {
        // The ordner argument is only passed through to Aufbau. Datum(11, 18) is the project date,
        // and the single photo given its own date below is compared against it.
        var aufbau = new Aufbau(ordner, "verdeckt", "VL-2026-007",
            "Vorwand im Bad vor dem Beplanken (fiktiv)",
            "AU-1007 (Muster)", Datum(11, 18), Haustechnik, Eigentuemergemeinschaft,
            "Musterweg 8, Wohnung 4, Bad (fiktiv)", "J. Probe", 1);
        // Fotos returns the photos indexable in argument order, so fotos[0] is VL007_1 and
        // fotos[1] is VL007_2. Only VL007_1 gets a fourth argument, Datum(11, 11), which lies
        // before the project date and matches the 11.11.2026 named in its caption at the second Zu
        // call.
        var fotos = aufbau.Fotos(
            new Foto("VL007_1.jpg", "10:30", Echtfotos.Foto("bau/bad-rohbau"), Datum(11, 11)),
            new Foto("VL007_2.jpg", "11:40", Echtfotos.Foto("bau/bad-staenderwerk")));

        // Punkt takes a title and a list of (key, text) pairs and returns the point that every
        // later Zu call in this method attaches to.
        var punkt = aufbau.Punkt("Steigleitungen in der Badecke hinter dem neuen Ständerwerk", [
            ("bauteil", "Bad Wohnung 4: Steigleitungen in der linken Raumecke mit " +
                "Handtuchheizkörper und Anschlüssen; sie liegen künftig hinter der neuen Ständerwand"),
            ("referenzpunkt", "Türöffnung im neuen Ständerwerk (linker Pfosten) und die Raumecke " +
                "mit den grün gestrichenen Steigleitungen"),
            ("ausgefuhrte_leistung", "Ständerwerk aus Metallprofilen mit Türöffnung gestellt; " +
                "Handtuchheizkörper an den Steigleitungen montiert; unten Anschlüsse mit Absperrventilen " +
                "(rote Hebel) und zwei runden Zählern, vermutlich Wasserzähler."),
            ("messbezug", "Nicht gemessen – kein Maßstab im Bild. Lage über Türöffnung und " +
                "Raumecke beschrieben."),
            ("aufnahmerichtung", "Hauptbild von außen durch das Ständerwerk ins Bad; " +
                "Detail vom 11.11.2026 aus dem Bad auf die Ecke"),
        ]);
        // fotos[1] is attached before fotos[0], so the order of Zu calls, not the order in Fotos,
        // decides which photo goes on first. The numbers 1 and 2 in this caption name the two
        // Marke numbers set just below; change caption and marks together.
        aufbau.Zu(punkt, fotos[1], "einbaulage", "Ständerwerk vor dem Bad; 1 = Handtuchheizkörper an den " +
            "Steigleitungen, 2 = Anschlüsse unten");
        Markiere(fotos[1],
            Marke(0.32, 0.46, 1, Markierungsfarbe.Rot),
            Marke(0.25, 0.70, 2, Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[0], "detail_vor_verschluss", "11.11.2026, vor dem Ständerwerk: Steigleitungen mit " +
            "Handtuchheizkörper, unten Ventile und zwei Zähler");
        // Detail cuts a region out of fotos[0] and returns an object whose Kurztext is the text
        // given here. The next Zu call reuses that text as the caption, so it is written only
        // once.
        var detail = aufbau.Detail(fotos[0], new Rechteck(0.15, 0.64, 0.30, 0.20),
            "Absperrventile und zwei runde Zähler (vermutlich Wasserzähler) unten an den Steigleitungen");
        aufbau.Zu(punkt, detail, "detail_vor_verschluss", detail.Kurztext);
        // Fertig comes after every Zu, Markiere and Detail call of this method, so nothing is
        // added to the project after it returns.
        return aufbau.Fertig();
    }

    private static (ProjektAblage, Projekt) VerdecktElektro(string ordner)
    {
        // This builder uses the same "verdeckt" category but a different project number, date
        // Datum(11, 26) and parties.
        var aufbau = new Aufbau(ordner, "verdeckt", "VL-2026-009",
            "Elektroleitungen in der Trennwand vor dem Verputzen (fiktiv)",
            "AU-1009 (Muster)", Datum(11, 26), Elektro, Baufirma,
            "Musterweg 8, Wohnung 4, Schlafzimmer (fiktiv)", "M. Muster", 1);
        // Both photos come from the same source key. The second also gets a Rechteck, and its
        // caption at the later Zu call calls it an enlargement of openings 1–3.
        var fotos = aufbau.Fotos(
            new Foto("VL009_1.jpg", "13:10", Echtfotos.Foto("bau/schlafzimmer-leitungen")),
            new Foto("VL009_2.jpg", "13:12",
                Echtfotos.Foto("bau/schlafzimmer-leitungen", new Rechteck(0.08, 0.02, 0.36, 0.62))));

        var punkt = aufbau.Punkt("Trennwand Schlafzimmer/Flur, links neben der Tür", [
            ("bauteil", "Trennwand Schlafzimmer/Flur: Dosenöffnungen und Leitungen links neben der " +
                "Tür, Leitungsschlitze am Boden"),
            ("referenzpunkt", "Linke Kante der Türzarge (Tür zum Flur) und Oberkante Rohfußboden"),
            ("ausgefuhrte_leistung", "Drei Dosenöffnungen senkrecht übereinander, oben und unten mit " +
                "eingeführten Leitungen, die mittlere noch ohne Leitung; Leitungsweg dazwischen " +
                "angezeichnet. Am Boden waagerechte Schlitze mit Leitung links der Tür und an der " +
                "rechten Wand; Hinweise des Elektrikers stehen an der Wand."),
            ("messbezug", "Höhen nicht gemessen – kein Maßstab im Bild. Die Dosen liegen " +
                "senkrecht übereinander links neben der Türzarge."),
            ("aufnahmerichtung", "Blick aus dem Schlafzimmer auf die Tür zum Flur, Kamera etwa in Augenhöhe"),
        ]);
        aufbau.Zu(punkt, fotos[0], "einbaulage", "Wand mit Tür zum Flur; 1–3 = Dosenöffnungen, Rahmen 4 = Schlitz an der rechten Wand");
        // The three marks share the first coordinate 0.16 and differ only in the second (0.06,
        // 0.40, 0.61). This fits the three openings described in the fields as lying vertically
        // above one another, and their numbers 1–3 match the caption above.
        Markiere(fotos[0],
            Marke(0.16, 0.06, 1, Markierungsfarbe.Rot),
            Marke(0.16, 0.40, 2, Markierungsfarbe.Rot),
            Marke(0.16, 0.61, 3, Markierungsfarbe.Rot));
        // The detail is cut from fotos[0] but attached last, after fotos[1], so the attachment
        // order is fotos[0], fotos[1], detail.
        var detail = aufbau.Detail(fotos[0], new Rechteck(0.62, 0.62, 0.38, 0.26), "Schlitz mit Leitung am Boden der rechten Wand");
        aufbau.Zu(punkt, fotos[1], "detail_vor_verschluss", "Dosenöffnungen 1–3 vergrößert, mit Leitungsweg und Hinweisen an der Wand");
        aufbau.Zu(punkt, detail, "detail_vor_verschluss", detail.Kurztext);
        return aufbau.Fertig();
    }

    // ----------------------------------------------------------- Objektübergabe

    private static (ProjektAblage, Projekt) ObjektuebergabeWohnung(string ordner)
    {
        // Handover projects use the category "objektuebergabe". This one has three points sharing
        // four photos.
        var aufbau = new Aufbau(ordner, "objektuebergabe", "OU-2026-031",
            "Wohnungsübergabe Auszug, Wohnung 2 (fiktiv)",
            "AU-1131 (Muster)", Datum(11, 30), Hausverwaltung, Eigentuemer,
            "Musterallee 3, Wohnung 2, 1. OG links (fiktiv)", "C. Beispiel", 1);
        // The photo indices do not follow point order: fotos[3] (keys) goes to the first point and
        // fotos[2] to the third.
        var fotos = aufbau.Fotos(
            new Foto("OU031_01.jpg", "10:00", Echtfotos.Foto("bau/wohnkueche")),
            new Foto("OU031_02.jpg", "10:08", Echtfotos.Foto("bau/arbeitszimmer")),
            new Foto("OU031_03.jpg", "10:15", Echtfotos.Foto("bau/flur-bad")),
            new Foto("OU031_04.jpg", "10:30", Echtfotos.Foto("bau/schluessel")));

        // Each handover point repeats the "objekt" and "ubergabeart" fields. Only this first point
        // carries "ubergebenes_zubehor", matching the key photo attached to it below.
        var punkt1 = aufbau.Punkt("Wohnküche", [
            ("objekt", "Musterallee 3, Wohnung 2 (fiktiv)"),
            ("raum", "Wohnküche"),
            ("ubergabeart", "Rückgabe durch den Mieter (Auszug)"),
            ("ubergebenes_zubehor", "4 Zimmertürschlüssel am Ring (Foto); Wohnungs- und " +
                "Briefkastenschlüssel laut Schlüsselquittung (nicht fotografiert)"),
            ("offener_punkt", "Deckenauslass ohne Leuchte (Leuchte vom Mieter abgebaut); ob die " +
                "Leitungsenden gesichert sind, ist im Foto nicht zu erkennen. Einbaugeräte nicht in " +
                "Betrieb genommen – ungeprüft."),
        ]);
        aufbau.Zu(punkt1, fotos[0], "raumubersicht", "Wohnküche, Blick vom Eingang zu den Fenstern");
        // The arrow takes four coordinates and the label two plus text. Both are red, and the
        // label text "Deckenauslass" names the open item recorded in this point's "offener_punkt"
        // field.
        Markiere(fotos[0],
            Pfeil(0.75, 0.22, 0.65, 0.125, Markierungsfarbe.Rot),
            Beschriftung(0.70, 0.23, "Deckenauslass", Markierungsfarbe.Rot));
        // A second photo goes to the same point under the role "zubehor", so one point can hold
        // several photos with different roles.
        aufbau.Zu(punkt1, fotos[3], "zubehor", "Übergebene Zimmertürschlüssel am Ring");

        var punkt2 = aufbau.Punkt("Zimmer zum Hof", [
            ("objekt", "Musterallee 3, Wohnung 2 (fiktiv)"),
            ("raum", "Zimmer zum Hof, neben der Wohnküche"),
            ("ubergabeart", "Rückgabe durch den Mieter (Auszug)"),
            ("offener_punkt", "Schreibtisch, Stuhl, Bücherstapel, ein Umzugskarton und eine " +
                "Kunststoffkiste des Mieters stehen noch in der Wohnung; Abholung bis 02.12.2026 " +
                "zugesagt (Angabe des Mieters, nicht geprüft)."),
        ]);
        aufbau.Zu(punkt2, fotos[1], "raumubersicht", "Zimmer zum Hof; Rahmen = zurückgelassene Möbel und Bücher");
        // Rahmen takes four coordinates. The caption's "Rahmen = zurückgelassene Möbel und Bücher"
        // refers to this frame.
        Markiere(fotos[1], Rahmen(0.51, 0.40, 0.87, 0.85, Markierungsfarbe.Rot));

        var punkt3 = aufbau.Punkt("Bad", [
            ("objekt", "Musterallee 3, Wohnung 2 (fiktiv)"),
            ("raum", "Bad, nur von der Tür aus gesehen"),
            ("ubergabeart", "Rückgabe durch den Mieter (Auszug)"),
            ("offener_punkt", "Bad nur durch die offene Tür angesehen, Waschtisch ohne sichtbaren " +
                "Schaden. Armaturen und Abflüsse nicht geprüft (Wasser abgestellt); " +
                "Türsprechanlage neben der Badtür nicht geprüft."),
        ]);
        aufbau.Zu(punkt3, fotos[2], "raumubersicht", "Wohnküche an der Stütze, Tür zum Bad offen");
        // The detail comes from fotos[2], the view through the open bathroom door, and is attached
        // to the third point under the plain role "detail".
        var detail = aufbau.Detail(fotos[2], new Rechteck(0.25, 0.24, 0.13, 0.42), "Blick durch die Badtür: Waschtisch, Spiegel, Fenster");
        aufbau.Zu(punkt3, detail, "detail", detail.Kurztext);
        return aufbau.Fertig();
    }

    private static (ProjektAblage, Projekt) ObjektuebergabeBuero(string ordner)
    {
        // The second handover project runs the other way, from the property manager to a tenant,
        // with two points and two photos.
        var aufbau = new Aufbau(ordner, "objektuebergabe", "OU-2026-036",
            "Übergabe Büroetage 1. OG an Mieter (fiktiv)",
            "AU-1136 (Muster)", Datum(12, 7), Hausverwaltung, Musterkunde,
            "Beispielplatz 4, 1. OG (fiktiv)", "C. Beispiel", 1);
        var fotos = aufbau.Fotos(
            new Foto("OU036_1.jpg", "09:00", Echtfotos.Foto("bau/buero-grossraum")),
            new Foto("OU036_2.jpg", "09:12", Echtfotos.Foto("bau/buero-medienecke")));

        var punkt1 = aufbau.Punkt("Großraum 1.04", [
            ("objekt", "Beispielplatz 4, Büroetage 1. OG (fiktiv)"),
            ("raum", "Großraum 1.04 mit Besprechungsboxen"),
            ("ubergabeart", "Übergabe an den Mieter (Einzug)"),
            ("ubergebenes_zubehor", "5 Büroschlüssel, 2 Briefkastenschlüssel (Schlüsselquittung " +
                "separat, nicht fotografiert)"),
            ("offener_punkt", "Die Zuleitungen der Besprechungsboxen hängen weiterhin frei von der " +
                "Decke (P-01 aus MB-2026-023); der Mieter hat das zur Kenntnis genommen."),
        ]);
        aufbau.Zu(punkt1, fotos[0], "raumubersicht", "Großraum 1.04, Blick vom Besprechungstisch auf die Boxen");
        // The detail cut from fotos[0] repeats the open item of this point, the hanging supply
        // lines.
        var detail = aufbau.Detail(fotos[0], new Rechteck(0.40, 0.12, 0.46, 0.24), "Zuleitungen über den Boxen, weiterhin frei hängend");
        aufbau.Zu(punkt1, detail, "detail", detail.Kurztext);

        var punkt2 = aufbau.Punkt("Besprechungsecke 1.06", [
            ("objekt", "Beispielplatz 4, Büroetage 1. OG (fiktiv)"),
            ("raum", "Besprechungsecke 1.06 am Fenster"),
            ("ubergabeart", "Übergabe an den Mieter (Einzug)"),
            ("offener_punkt", "Bildschirm und Stehleuchte wurden nicht eingeschaltet – ungeprüft. " +
                "Sonst keine sichtbaren Schäden."),
        ]);
        aufbau.Zu(punkt2, fotos[1], "raumubersicht", "Besprechungsecke 1.06; Kreis = Bildschirm, nicht geprüft");
        // This is the only yellow mark in the file; every other mark is red. Its caption marks the
        // screen as not checked.
        Markiere(fotos[1], Kreis(0.12, 0.10, 0.35, 0.34, Markierungsfarbe.Gelb));
        return aufbau.Fertig();
    }

    // ----------------------------------------------------------- Zählerablesung

    private static (ProjektAblage, Projekt) ZaehlerStrom(string ordner)
    {
        var aufbau = new Aufbau(ordner, "zaehler", "ZA-2026-012",
            "Zählerablesung Strom, Keller Haus 1 (fiktiv)",
            "AU-1212 (Muster)", Datum(12, 1), Hausverwaltung, Eigentuemergemeinschaft,
            "Musterweg 8, Keller, Zählerraum (fiktiv)", "C. Beispiel", 1);
        // MitSchild returns a tuple, and only Item1 is used as the photo image. Both calls pass
        // the same label text, and its number 0000-TEST-1001 also appears in the "zahlernummer"
        // field and the detail caption, so all four must stay in step.
        var uebersicht = Echtfotos.MitSchild("bau/zaehlerschrank", new Rechteck(0.588, 0.480, 0.115, 0.215),
            "Drehstromzähler|Nr. 0000-TEST-1001|3 × 230/400 V|Muster (fiktiv)").Item1;
        var zaehler = Echtfotos.MitSchild("bau/zaehler-nah", new Rechteck(0.165, 0.452, 0.415, 0.458),
            "Drehstromzähler|Nr. 0000-TEST-1001|3 × 230/400 V|Muster (fiktiv)").Item1;
        var fotos = aufbau.Fotos(
            new Foto("ZA012_1.jpg", "08:00", uebersicht),
            new Foto("ZA012_2.jpg", "08:02", zaehler));

        // Stelle is used once, as the caption of the overview photo.
        const string Stelle = "Zählerschrank: rechts der Zähler „Haus“ (Rahmen), links der Zählerplatz Wärmepumpe noch leer";
        // Schwaerze is applied to the overview photo only. The close-up fotos[1] gets no such
        // call.
        aufbau.Schwaerze(fotos[0], new Rechteck(0.630, 0.200, 0.072, 0.050));
        // "ablesezeit" 08:02 is the time of ZA012_2, the display photo fotos[1].
        // "anzeigewert_als_text" 000000 and "einheit" kWh reappear in that photo's caption
        // "Display: 000000 kWh".
        var punkt = aufbau.Punkt("Zähler „Haus“", [
            ("standort", "Keller, Zählerraum, Zählerschrank, rechtes Feld „Zähler Haus“; das linke " +
                "Feld „Zähler Wärmepumpe“ ist noch ohne Zähler"),
            ("zahlernummer", "0000-TEST-1001"),
            ("anzeigewert_als_text", "000000"),
            ("einheit", "kWh"),
            ("ablesezeit", "01.12.2026, 08:02 Uhr"),
        ]);
        aufbau.Zu(punkt, fotos[0], "zahlerubersicht", Stelle);
        // Rahmen(0.570, 0.295, 0.790, 0.710) lies around the label rectangle passed to MitSchild
        // for this photo (from 0.588 to 0.703 in the first value, 0.480 to 0.695 in the second),
        // matching the caption's "Zähler „Haus“ (Rahmen)".
        Markiere(fotos[0], Rahmen(0.570, 0.295, 0.790, 0.710, Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[1], "display", "Display: 000000 kWh");
        Markiere(fotos[1], Rahmen(0.215, 0.295, 0.695, 0.425, Markierungsfarbe.Rot));
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.15, 0.44, 0.45, 0.20), "Zählernummer auf dem Typenschild: 0000-TEST-1001");
        // The role "zahlernummer" is the same string as the point's field key.
        aufbau.Zu(punkt, detail, "zahlernummer", detail.Kurztext);
        return aufbau.Fertig();
    }

    private static (ProjektAblage, Projekt) ZaehlerWasser(string ordner)
    {
        var aufbau = new Aufbau(ordner, "zaehler", "ZA-2026-015",
            "Zählerablesung Wasser, Zählerschacht (fiktiv)",
            "AU-1215 (Muster)", Datum(12, 8), Hausverwaltung, Eigentuemergemeinschaft,
            "Musterweg 8, Vorgarten, Wasserzählerschacht (fiktiv)", "C. Beispiel", 1);
        // Both photos use the same source key with the same label text. The second call also
        // passes false and a second Rechteck, and its label rectangle differs from the first.
        var drunter = Echtfotos.MitSchild("bau/wasserzaehler-schacht", new Rechteck(0.385, 0.315, 0.205, 0.130),
            "Nr. 0000-TEST-2207").Item1;
        var drauf = Echtfotos.MitSchild("bau/wasserzaehler-schacht",
            new Rechteck(0.185, 0.066, 0.446, 0.245),
            "Nr. 0000-TEST-2207",
            false,
            new Rechteck(0.30, 0.28, 0.46, 0.53)).Item1;
        var fotos = aufbau.Fotos(
            new Foto("ZA015_1.jpg", "09:30", drunter),
            new Foto("ZA015_2.jpg", "09:33", drauf));

        // "ablesezeit" 09:33 matches ZA015_2, the display photo. The reading is kept as text so it
        // can hold the decimal comma, the red and black digits and the note about the hidden roll.
        var punkt = aufbau.Punkt("Hauptwasserzähler", [
            ("standort", "Vorgarten, Wasserzählerschacht neben der Zufahrt"),
            ("zahlernummer", "0000-TEST-2207"),
            ("anzeigewert_als_text", "00000,02 – schwarze Rollen 00000, rote Rollen 0 und 2; die dritte " +
                "rote Rolle ist vom Zeigerwerk verdeckt und nicht notiert"),
            ("einheit", "m³"),
            ("ablesezeit", "08.12.2026, 09:33 Uhr"),
        ]);
        aufbau.Zu(punkt, fotos[0], "zahlerubersicht", "Blick in den Zählerschacht von oben, Deckel des Zählers aufgeklappt; Rahmen = Zählwerk");
        Markiere(fotos[0], Rahmen(0.340, 0.500, 0.710, 0.770, Markierungsfarbe.Rot));
        // Unlike the electricity meter, the display photo gets no Markiere call here, and the
        // detail below is cut from it.
        aufbau.Zu(punkt, fotos[1], "display", "Rollenzählwerk: 00000 schwarz, 0 und 2 rot; dritte rote Rolle verdeckt");
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.15, 0.03, 0.52, 0.32), "Zählernummer auf dem Zähler: 0000-TEST-2207");
        aufbau.Zu(punkt, detail, "zahlernummer", detail.Kurztext);
        return aufbau.Fertig();
    }

    // ----------------------------------------------------------- Nachkontrolle

    private static (ProjektAblage, Projekt) NachkontrolleRiss(string ordner)
    {
        // Follow-up checks use the category "nachkontrolle". The project date Datum(12, 8) is the
        // check date.
        var aufbau = new Aufbau(ordner, "nachkontrolle", "NK-2026-009",
            "Nachkontrolle Riss Tiefgarage (fiktiv)",
            "AU-1309 (Muster)", Datum(12, 8), Baufirma, Hausverwaltung,
            "Musterring 5, Tiefgarage, Bodenplatte an Stellplatz 12 (fiktiv)", "A. Beispiel", 1);
        // The old photo gets Datum(12, 1), and the texts call that day 01.12.2026, so Datum takes
        // month first and day second. Its time 10:15 is later than the new photo's 10:05, but on
        // the earlier date.
        var fotos = aufbau.Fotos(
            new Foto("NK009_alt.jpg", "10:15", Echtfotos.Foto("bau/gipsmarke-1"), Datum(12, 1)),
            new Foto("NK009_neu.jpg", "10:05", Echtfotos.Foto("bau/gipsmarke-2")));

        // "kontrolldatum" is written as 2026-12-08, the same day as the project date Datum(12, 8).
        // "ursprungliche_punkt_id" names the earlier point only as text.
        var punkt = aufbau.Punkt("Riss in der Bodenplatte mit Gipsmarke GM 1", [
            ("ursprungliche_punkt_id", "P-02 aus MB-2026-009 (Begehung am 01.12.2026)"),
            ("kontrolldatum", "2026-12-08"),
            ("aktueller_befund", "Gipsmarke GM 1 unversehrt, auf der Marke ist kein Riss zu sehen. " +
                "Der Riss läuft unten links an die Marke heran und oberhalb weiter; sein Verlauf ist " +
                "gegenüber der Aufnahme vom 01.12.2026 unverändert. Andere Bereiche der Bodenplatte " +
                "wurden nicht bewertet."),
            ("status", "unverändert – weiter beobachten"),
            ("nachster_schritt", "Nächste Kontrolle der Gipsmarke am 22.12.2026."),
        ]);
        aufbau.Zu(punkt, fotos[0], "fruhere_ansicht", "01.12.2026: Gipsmarke GM 1 oben rechts, der Riss läuft von unten links heran");
        // Both photos get a "GM 1" label, at (0.70, 0.30) here and (0.72, 0.36) on the new photo,
        // so each position belongs to its own photo.
        Markiere(fotos[0], Beschriftung(0.70, 0.30, "GM 1", Markierungsfarbe.Rot));
        aufbau.Zu(punkt, fotos[1], "aktuelle_ansicht", "08.12.2026: Gipsmarke unversehrt, Riss ober- und unterhalb unverändert");
        Markiere(fotos[1], Beschriftung(0.72, 0.36, "GM 1", Markierungsfarbe.Rot));
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.38, 0.12, 0.32, 0.50), "Gipsmarke GM 1 vergrößert, ohne Riss");
        aufbau.Zu(punkt, detail, "detail", detail.Kurztext);
        return aufbau.Fertig();
    }

    private static (ProjektAblage, Projekt) NachkontrolleFeuchte(string ordner)
    {
        // This follow-up compares a wider earlier view with a closer current one. The project date
        // is Datum(12, 7).
        var aufbau = new Aufbau(ordner, "nachkontrolle", "NK-2026-012",
            "Nachkontrolle Wasserflecken Ausstellungsraum (fiktiv)",
            "AU-1312 (Muster)", Datum(12, 7), Hausverwaltung, Eigentuemer,
            "Musterallee 3, Ausstellungsraum EG (fiktiv)", "C. Beispiel", 1);
        // Datum(11, 9) on the old photo corresponds to the 09.11.2026 named in
        // "ursprungliche_punkt_id" and in the first caption.
        var fotos = aufbau.Fotos(
            new Foto("NK012_alt.jpg", "11:00", Echtfotos.Foto("bau/wasserflecken-weit"), Datum(11, 9)),
            new Foto("NK012_neu.jpg", "11:20", Echtfotos.Foto("bau/wasserflecken-nah")));

        var punkt = aufbau.Punkt("Wand unter der Balkendecke, Wasserränder", [
            ("ursprungliche_punkt_id", "P-02 aus FL-2026-017 (Aufnahme am 09.11.2026)"),
            ("kontrolldatum", "2026-12-07"),
            ("aktueller_befund", "Die Wasserränder sind unverändert zu sehen: links fleckige Ränder " +
                "neben den Holzleisten, rechts ein senkrechtes Band von der Deckenkante abwärts. " +
                "Neue Laufspuren sind gegenüber der Aufnahme vom 09.11.2026 nicht zu erkennen. " +
                "Feuchte nicht gemessen; andere Wandbereiche wurden nicht bewertet."),
            ("status", "unverändert – Leck in der Decke laut Hausverwaltung behoben (nicht geprüft)"),
            ("nachster_schritt", "Feuchte an beiden Stellen messen lassen; erst bei trockener Wand streichen."),
        ]);
        aufbau.Zu(punkt, fotos[0], "fruhere_ansicht", "09.11.2026: Wasserränder an der Wand unter der Decke, weiter Blick");
        // This method sets no marks. The only region called out is the detail cut from the current
        // photo.
        aufbau.Zu(punkt, fotos[1], "aktuelle_ansicht", "07.12.2026: dieselbe Wand näher, Wasserränder unverändert");
        var detail = aufbau.Detail(fotos[1], new Rechteck(0.60, 0.12, 0.24, 0.60), "Rechtes Band: Wasserrand von der Deckenkante abwärts");
        aufbau.Zu(punkt, detail, "detail", detail.Kurztext);
        // Fertig again closes the build and returns the pair.
        return aufbau.Fertig();
    }
}
