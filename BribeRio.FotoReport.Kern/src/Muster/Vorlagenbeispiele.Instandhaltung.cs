/*
 * Builds seven fictitious sample reports for this partial class, split over three template keys:
 * before/after, repair and maintenance. Each method follows the same sequence. It creates an
 * Aufbau for the target folder, registers the photos with Fotos, adds points made of key/text
 * pairs, and attaches photos or Detail crops to those points with Zu. Where needed, it draws
 * shapes with Markiere, then returns the storage/project pair from Fertig. Photos are addressed by
 * their position in the list that Fotos returns, so all later calls depend on the order in which
 * the Foto arguments are written.
 */
using System.Collections.Generic;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Vorlagenbeispiele
{
    /// <summary>Vorher-Nachher-Bericht ueber die Reinigung einer Fassadenverkleidung: ein Punkt mit zwei Fotos, auf dem ersten eine rote Markierung (Belag), auf dem zweiten gelbe Markierungen.</summary>
    /// <returns>Ablage unter <paramref name="ordner"/> und der fertige Bericht.</returns>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) VorherNachherGraffiti(
        string ordner)
    {
        // The second argument is the template key; all three before/after methods pair it with the
        // same four field keys (objektpunkt, durchgefuhrte_massnahme, erkennbarer_unterschied,
        // abweichender_blickwinkel).
        Aufbau a = new(ordner, "vorher_nachher", "VN-2026-011",
            "Reinigung Fassadenverkleidung Hofseite (fiktiv)", "AU-0211 (Muster)", Datum(11, 12),
            Gebaeudeservice, Hausverwaltung, "Musterring 5, 00000 Musterstadt (fiktiv)", "S. Beispiel", 1);
        // Argument order fixes the indices: b[0] is the 08:05 before shot and b[1] the 13:40 after
        // shot, and every Zu and Markiere call below relies on that.
        List<Modell.Bild> b = a.Fotos(
            new Foto("P1120801.jpg", "08:05", Echtfotos.Foto("service/fassade-gruenbelag-vorher")),
            new Foto("P1120844.jpg", "13:40", Echtfotos.Foto("service/fassade-gruenbelag-nachher")));

        // Punkt takes a title followed by (key, text) tuples; the keys are plain strings, so a
        // misspelt key is not caught by the compiler.
        Modell.Punkt p = a.Punkt("Hofseite, Verkleidung zwischen Anschlusskasten und Torpfosten",
            ("objektpunkt", "Hofseite, Fassadenverkleidung aus Kunststoffpaneelen zwischen Anschlusskasten und Torpfosten, ca. 3 × 2,5 m"),
            ("durchgefuhrte_massnahme", "Algenentferner aufgetragen, 20 Minuten einwirken lassen, mit Wasser bei niedrigem Druck von oben nach unten abgewaschen; ein Durchgang."),
            ("erkennbarer_unterschied", "Der grüne Belag in den Überlappungen der Paneele ist nicht mehr sichtbar, die Fläche wirkt gleichmäßig hell. Ob und wann der Belag wiederkommt, lässt sich erst nach einigen Monaten beurteilen."),
            ("abweichender_blickwinkel", "Keiner: beide Aufnahmen vom gleichen Standpunkt; Bezugspunkte sind der Anschlusskasten links und der Torpfosten rechts."));
        // Zu links point, image, role key, caption and an optional note; the after photo gets the
        // role "nachher" in the matching call below.
        a.Zu(p, b[0], "vorher", "Vor der Reinigung, 08:05 Uhr", "Grüner Belag vor allem in den Überlappungen der Paneele.");
        // Markiere receives the same Bild instance that was just attached, so the shape belongs to
        // that photo; all coordinates lie between 0 and 1.
        Markiere(b[0], Rahmen(0.04, 0.08, 0.82, 0.74, Modell.Markierungsfarbe.Rot));
        a.Zu(p, b[1], "nachher", "Nach der Reinigung, 13:40 Uhr", "Gleicher Standpunkt; Anschlusskasten und Torpfosten gelb markiert.");
        // One Markiere call can take several shapes of mixed kinds. For the Rahmen, 0.83 to 0.99
        // stays inside the 0..1 range only when read as two corners; as left plus width it would
        // run to 1.82.
        Markiere(b[1],
            Kreis(0.11, 0.62, 0.27, 0.80, Modell.Markierungsfarbe.Gelb),
            Rahmen(0.83, 0.30, 0.99, 0.62, Modell.Markierungsfarbe.Gelb));
        return a.Fertig();
    }

    /// <summary>Vorher-Nachher-Bericht ueber eine Fugensanierung im Bad: zwei Fotos (vorher mit rot eingekreisten dunklen Fugenstellen, nachher) und zwei Punkte; der zweite Punkt nutzt Ausschnitte aus beiden Fotos.</summary>
    /// <returns>Ablage unter <paramref name="ordner"/> und der fertige Bericht.</returns>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) VorherNachherFugen(
        string ordner)
    {
        // Same template key as the facade example; only the numbers, texts and parties differ.
        Aufbau a = new(ordner, "vorher_nachher", "VN-2026-019",
            "Fugensanierung Wandfliesen Bad (fiktiv)", "AU-0219 (Muster)", Datum(11, 25),
            Fliesenleger, Eigentuemergemeinschaft,
            "Musterweg 8, Wohnung 4, 00000 Musterstadt (fiktiv)", "J. Probe", 1);
        // Both points below draw on these two images, the first directly and the second through
        // Detail crops.
        List<Modell.Bild> b = a.Fotos(
            new Foto("IMG_3301.jpg", "08:30", Echtfotos.Foto("service/badfugen-vorher")),
            new Foto("IMG_3340.jpg", "14:10", Echtfotos.Foto("service/badfugen-nachher")));

        Modell.Punkt oben = a.Punkt("Wandfliesen über der Badewanne",
            ("objektpunkt", "Bad, Wandfliesen über der Badewanne bis zur Innenecke, ca. 2 m²"),
            ("durchgefuhrte_massnahme", "Alte Fugen etwa 3 mm tief ausgekratzt, Staub abgesaugt, zementär neu verfugt (weiß) und nach dem Anziehen abgewaschen."),
            ("erkennbarer_unterschied", "Fugen gleichmäßig hell und geschlossen; die dunklen Flecken in den waagerechten Fugen sind nicht mehr sichtbar."),
            ("abweichender_blickwinkel", "Nachher-Aufnahme etwas näher und schräger; Bezug ist die Innenecke über dem Wannenrand."));
        a.Zu(oben, b[0], "vorher", "Vorher: dunkle Flecken in den Fugen",
            "Vor allem die waagerechten Fugen zeigen dunkle Flecken (Schimmel vermutet, nicht untersucht).");
        // One red circle per dark patch; read as corners, they span x 0.24–0.53 and 0.56–0.80, so
        // they do not overlap horizontally.
        Markiere(b[0],
            Kreis(0.24, 0.42, 0.53, 0.56, Modell.Markierungsfarbe.Rot),
            Kreis(0.56, 0.53, 0.80, 0.66, Modell.Markierungsfarbe.Rot));
        // Called without a note, so Zu accepts four arguments as well as five.
        a.Zu(oben, b[1], "nachher", "Nachher: neu verfugt");

        // This point has no photos of its own; its abweichender_blickwinkel text states that it
        // uses crops from the first point's shots.
        Modell.Punkt unten = a.Punkt("Anschlussfuge am Wannenrand",
            ("objektpunkt", "Bad, Anschlussfuge zwischen Wannenrand und Wandfliesen"),
            ("durchgefuhrte_massnahme", "Alte Silikonfuge entfernt, Untergrund gereinigt, neue Silikonfuge gezogen."),
            ("erkennbarer_unterschied", "Fuge am Wannenrand durchgehend hell. Ob sie schon belastbar ist, ist aus den Aufnahmen nicht beurteilbar; Wanne erst nach 24 Stunden benutzen."),
            ("abweichender_blickwinkel", "Ausschnitte aus den beiden Aufnahmen von Punkt 1; nachher etwas näher und schräger."));
        // Detail takes a source image, a Rechteck and a text and returns a new Bild. Here the
        // Rechteck's second pair is smaller than its first, unlike the Kreis values; read as left,
        // top, width, height, it covers x 0.18–0.80 and y 0.64–0.90.
        Modell.Bild vorher = a.Detail(b[0], new Modell.Rechteck(0.18, 0.64, 0.62, 0.26),
            "Vorher: Wannenrand mit dunklen Stellen in der Fuge");
        // The caption is read back from the crop's Kurztext instead of being written out a second
        // time.
        a.Zu(unten, vorher, "vorher", vorher.Kurztext);
        // Same approach on the after photo: x 0.30–0.92 and y 0.60–0.88 in that reading. The
        // offset differs because the after shot was taken closer and at a steeper angle.
        Modell.Bild nachher = a.Detail(b[1], new Modell.Rechteck(0.30, 0.60, 0.62, 0.28), "Nachher: Fuge am Wannenrand erneuert");
        a.Zu(unten, nachher, "nachher", nachher.Kurztext);
        return a.Fertig();
    }

    /// <summary>Vorher-Nachher-Bericht ueber einen Heckenschnitt: ein Punkt mit zwei Fotos, vorher mit markierten aufragenden Trieben, nachher mit gelb markierter Balkontuer als Bezugspunkt.</summary>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) VorherNachherHecke(
        string ordner)
    {
        // The contractor is passed as a string literal here, while the other methods pass shared
        // members, so that parameter accepts a plain string.
        Aufbau a = new(ordner, "vorher_nachher", "VN-2026-023",
            "Heckenschnitt Grundstücksgrenze (fiktiv)", "AU-0223 (Muster)", Datum(6, 25),
            "Gartenpflege Muster (fiktiv)", Hausverwaltung, "Am Musterhof 7, 00000 Musterstadt (fiktiv)", "L. Muster", 1);
        List<Modell.Bild> b = a.Fotos(
            new Foto("hecke_vorher.jpg", "09:00", Echtfotos.Foto("service/hecke-vorher")),
            new Foto("hecke_nachher.jpg", "12:30", Echtfotos.Foto("service/hecke-nachher")));
        // The erkennbarer_unterschied text names what was not part of the work (willow, meadow
        // strip), so the photos are not read as showing those results.
        Modell.Punkt p = a.Punkt("Laubhecke an der Nordgrenze, Abschnitt an der Weide",
            ("objektpunkt", "Laubhecke an der Nordgrenze vor dem Nachbarhaus, Abschnitt an der Trauerweide, Länge ca. 18 m"),
            ("durchgefuhrte_massnahme", "Seiten und Krone geschnitten, Schnittgut aufgenommen und abgefahren."),
            ("erkennbarer_unterschied", "Krone waagerecht, aufragende Triebe entfernt, Vorderseite gerade. Die Weide wurde nicht geschnitten; ihre Zweige verdecken im Vorher-Bild einen Teil der Hecke. Der Wiesenstreifen vor der Hecke ist nicht gemäht (nicht beauftragt)."),
            ("abweichender_blickwinkel", "Nachher-Aufnahme etwas weiter links und näher an der Hecke; Bezugspunkt ist die Balkontür im Haus dahinter."));
        a.Zu(p, b[0], "vorher", "Vor dem Schnitt", "Aufragende Triebe auf der Krone, Weidenzweige hängen vor der Hecke.");
        // Three kinds of marks on one photo; Beschriftung takes a single anchor point plus text
        // instead of two points. The label at x 0.25 sits between the circle ending at 0.19 and
        // the arrow around 0.33–0.36.
        Markiere(b[0],
            Kreis(0.08, 0.07, 0.19, 0.31, Modell.Markierungsfarbe.Gelb),
            Pfeil(0.36, 0.17, 0.33, 0.28, Modell.Markierungsfarbe.Rot),
            Beschriftung(0.25, 0.10, "aufragende Triebe", Modell.Markierungsfarbe.Rot));
        a.Zu(p, b[1], "nachher", "Nach dem Schnitt", "Standpunkt etwas weiter links als vorher; Balkontür gelb markiert.");
        // A top value of 0.00 places the circle against the upper edge of the image.
        Markiere(b[1], Kreis(0.12, 0.00, 0.26, 0.15, Modell.Markierungsfarbe.Gelb));
        return a.Fertig();
    }

    /// <summary>Reparaturbericht ueber einen Bohrhammer: Eingangsfoto mit Typenschild und ein Ausschnitt davon, dazu der Probelauf auf dem Pruefstand mit markiertem Bohrer.</summary>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) ReparaturBohrhammer(
        string ordner)
    {
        // Qualified as Vorlagenbeispiele.Aufbau, which inside this class names the same nested
        // type as the bare Aufbau used above.
        Vorlagenbeispiele.Aufbau a = new(ordner, "reparatur", "WR-2026-044",
            "Reparatur Bohrhammer BH-26 (fiktiv)", "AU-0244 (Muster)", Datum(11, 17),
            Werkstatt, Baufirma, "Werkstatt, Beispielweg 2, 00000 Musterstadt (fiktiv)", "N. Beispiel", 1);
        // MitSchild takes a photo key, a Rechteck and a text and returns a tuple. Only Item1 is
        // used, as the image handed to Foto; the remaining tuple items are not used here.
        System.Windows.Media.Imaging.BitmapSource eingang = Echtfotos.MitSchild("service/bohrhammer-eingang",
            new Modell.Rechteck(0.455, 0.445, 0.17, 0.17), "Musterwerk (fiktiv) | Typ BH-26 | SN 0000-TEST-0261 | 230 V~ 50 Hz 800 W").Item1;
        // Same call for the test-bench photo, with a smaller region and a shorter text.
        System.Windows.Media.Imaging.BitmapSource pruefstand = Echtfotos.MitSchild("service/bohrhammer-pruefstand",
            new Modell.Rechteck(0.400, 0.425, 0.105, 0.100), "Musterwerk | BH-26").Item1;
        // Foto accepts the MitSchild images in the slot where other methods pass Echtfotos.Foto
        // results.
        List<Modell.Bild> b = a.Fotos(
            new Foto("WR044_01.jpg", "08:40", eingang),
            new Foto("WR044_03.jpg", "15:10", pruefstand));
        // Six field keys for the repair template. The serial number appears both in the title and
        // as its own field, so a change must update both.
        Modell.Punkt p = a.Punkt("Bohrhammer BH-26, SN 0000-TEST-0261",
            ("gerat", "Bohrhammer BH-26 (fiktiv)"), ("seriennummer", "0000-TEST-0261"),
            ("beanstandung", "Kundenangabe: Das Schlagwerk setzt zeitweise aus, nach längerem Einsatz riecht das Gerät verbrannt."),
            ("arbeitsschritt", "Eigener Befund: Gehäuse äußerlich ohne Schaden; Kohlebürsten bis auf 4 mm abgenutzt, Kollektor verschmutzt, Schlagwerk trocken. Kohlebürsten ersetzt, Kollektor gereinigt, Schlagwerk gereinigt und neu gefettet."),
            ("ersatzteil", "Kohlebürstensatz KB-26 (Muster)"),
            ("funktionsprufung", "Probelauf unter Last auf dem Prüfstand: 10 Minuten Bohren in einen Betonblock, Schlagwerk ohne Aussetzer. Die Schwingungsaufnehmer am Griff gehören zum Prüfstand; Schwingungswerte wurden nicht ausgewertet (nicht beauftragt)."));
        // The incoming state uses the role "ausgangszustand"; the result photo below uses
        // "ergebnis".
        a.Zu(p, b[0], "ausgangszustand", "Eingangszustand: Gerät ohne Einsatzwerkzeug",
            "Gehäuse und Zusatzhandgriff äußerlich ohne Schaden.");
        // Read like the rectangle given to MitSchild, this crop encloses it: x 0.430–0.650 around
        // 0.455–0.625, and y 0.410–0.650 around 0.445–0.615.
        Modell.Bild typenschild = a.Detail(b[0], new Modell.Rechteck(0.430, 0.410, 0.220, 0.240),
            "Typenschild am Gehäuse");
        // The crop is attached to the same point as its source photo, so p ends up with three
        // images.
        a.Zu(p, typenschild, "typenschild", typenschild.Kurztext);
        a.Zu(p, b[1], "ergebnis", "Nach der Reparatur: Probelauf unter Last auf dem Prüfstand", "Gerät mit eingesetztem Bohrer auf dem Betonblock des Prüfstands; die dünnen Kabel gehören zu den Schwingungsaufnehmern.");
        // The label shares x 0.780 with the arrow's second point and sits at a smaller y (0.280
        // against 0.480).
        Markiere(b[1],
            Pfeil(0.880, 0.370, 0.780, 0.480, Modell.Markierungsfarbe.Rot),
            Beschriftung(0.780, 0.280, "Bohrer", Modell.Markierungsfarbe.Rot));
        return a.Fertig();
    }

    /// <summary>Reparaturbericht ueber eine Kleinpumpe: die geoeffnete Pumpe mit markierter Lagerkugel, danach mit markiertem neuem Laeufer vor dem Schliessen.</summary>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) ReparaturPumpe(string ordner)
    {
        // Same workshop party and address as the drill example, with a different customer member.
        Vorlagenbeispiele.Aufbau a = new(ordner, "reparatur", "WR-2026-047",
            "Reparatur Kleinpumpe KP-12 (fiktiv)", "AU-0247 (Muster)", Datum(11, 24),
            Werkstatt, Musterkunde, "Werkstatt, Beispielweg 2, 00000 Musterstadt (fiktiv)", "N. Beispiel", 1);
        // b[0] shows the opened pump and b[1] the new rotor; the Markiere calls below follow that
        // order.
        List<Modell.Bild> b = a.Fotos(
            new Foto("WR047_01.jpg", "09:05", Echtfotos.Foto("service/pumpe-ohne-laeufer")),
            new Foto("WR047_03.jpg", "16:20", Echtfotos.Foto("service/pumpe-mit-laeufer")));
        // The funktionsprufung text states what was not tested, so the report does not imply a
        // flow check.
        Modell.Punkt p = a.Punkt("Kleinpumpe KP-12, SN 0000-TEST-0137",
            ("gerat", "Kreiselpumpe KP-12 (fiktiv), 12 V, aus dem Solarkreis einer Warmwasseranlage"),
            ("seriennummer", "0000-TEST-0137"),
            ("beanstandung", "Kundenangabe: Die Pumpe läuft seit einigen Wochen laut und fördert spürbar weniger."),
            ("arbeitsschritt", "Eigener Befund: Läufer schwergängig. Nach dem Ausbau des Läufers sind Pumpenraum und Lagerkugel ohne sichtbare Ablagerungen oder Riefen; die Lagerschale im Läufer ist eingelaufen. Läufer mit Lagerschale ersetzt, Deckeldichtung erneuert."),
            ("ersatzteil", "Läufer mit Lagerschale LS-12 und Deckeldichtung (Muster)"),
            ("funktionsprufung", "Probelauf 30 Minuten im Prüfbehälter mit Wasser: Lauf ruhig, am Deckel keine Tropfen sichtbar. Förderleistung nicht geprüft (kein Durchflussmesser für diese Baugröße) – Prüfung beim Einbau vor Ort empfohlen."));
        a.Zu(p, b[0], "ausgangszustand", "Nach dem Öffnen: Läufer ausgebaut, Lagerdorn mit Keramikkugel",
            "Pumpenraum und Lagerkugel ohne sichtbare Ablagerungen oder Riefen.");
        // The label starts at x 0.59, just past the circle's right value of 0.57.
        Markiere(b[0],
            Kreis(0.42, 0.35, 0.57, 0.51, Modell.Markierungsfarbe.Rot),
            Beschriftung(0.59, 0.30, "Lagerkugel", Modell.Markierungsfarbe.Rot));
        // No note is given for the result photo; the caption carries all the text.
        a.Zu(p, b[1], "ergebnis", "Nach der Reparatur: neuer Läufer eingesetzt, vor dem Schließen");
        // The label at (0.030, 0.050) lies above and to the left of the arrow's first point
        // (0.160, 0.130).
        Markiere(b[1],
            Pfeil(0.160, 0.130, 0.310, 0.250, Modell.Markierungsfarbe.Rot),
            Beschriftung(0.030, 0.050, "neuer Läufer", Modell.Markierungsfarbe.Rot));
        return a.Fertig();
    }

    /// <summary>Wartungsbericht ueber ein Lueftungsgeraet: drei Wartungspunkte (Filter und Gehaeuse; Klappenantrieb mit den ausgetauschten Kohlebuersten; Absperrklappe mit einem Ausschnitt aus dem Geraetefoto).</summary>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) WartungLueftung(string ordner)
    {
        // The maintenance template key; its points use anlage, wartungspunkt, arbeitsergebnis and,
        // where a follow-up exists, nachster_termin.
        Vorlagenbeispiele.Aufbau a = new(ordner, "wartung", "WA-2026-052",
            "Jahreswartung Lüftungsgerät LG-2 (fiktiv)", "AU-0252 (Muster)", Datum(11, 10),
            Haustechnik, Musterkunde, "Musterallee 3, Technikraum UG (fiktiv)", "K. Probe", 1);
        // A very flat region, 0.330 wide by 0.040 high, for a one-line text.
        System.Windows.Media.Imaging.BitmapSource geraet = Echtfotos.MitSchild("service/lueftungsgeraet",
            new Modell.Rechteck(0.240, 0.478, 0.330, 0.040), "Lüftungsgerät LG-2").Item1;
        System.Windows.Media.Imaging.BitmapSource antrieb = Echtfotos.MitSchild("service/klappenantrieb",
            new Modell.Rechteck(0.580, 0.345, 0.165, 0.180), "Musterwerk (fiktiv) | KA-10").Item1;
        // Three photos; b[2] comes straight from Echtfotos.Foto without a MitSchild step.
        List<Modell.Bild> b = a.Fotos(
            new Foto("LG2_0810.jpg", "08:10", geraet),
            new Foto("LG2_0840.jpg", "08:40", antrieb),
            new Foto("LG2_0852.jpg", "08:52", Echtfotos.Foto("service/klappenantrieb-kohlebuersten")));
        // nachster_termin is plain text in year-month-day form, not a typed value.
        Modell.Punkt p1 = a.Punkt("Filter und Gehäuse",
            ("anlage", "Lüftungsgerät LG-2 (fiktiv), Technikraum UG"),
            ("wartungspunkt", "Zu- und Abluftfilter wechseln, Gehäuse und Kanalanschlüsse prüfen"),
            ("arbeitsergebnis", "Erledigt: Beide Filter waren grau belegt und wurden ersetzt; an den Kanalanschlüssen keine Undichtigkeit sichtbar. Luftmengen nicht gemessen."),
            ("nachster_termin", "2027-05-10"));
        // "wartungspunkt" appears both as a field key and as the role key passed to Zu; the two
        // uses are separate strings.
        a.Zu(p1, b[0], "wartungspunkt", "Lüftungsgerät mit den vier Luftkanälen, Gehäuse geschlossen");
        // This point has no nachster_termin pair, so Punkt accepts a varying number of tuples.
        Modell.Punkt p2 = a.Punkt("Klappenantrieb der Fortluftklappe",
            ("anlage", "Lüftungsgerät LG-2 (fiktiv), Technikraum UG"),
            ("wartungspunkt", "Klappenantrieb der Fortluftklappe (FOL) prüfen"),
            ("arbeitsergebnis", "Erledigt: Der Antrieb fuhr nicht mehr bis in die Endlage. Ausgebaut und geöffnet: Die Kohlebürsten des Motors sind fast vollständig abgenutzt. Bürsten ersetzt, Federrücklauf geprüft, Antrieb wieder eingebaut; er fährt die Klappe wieder ganz auf und zu."));
        a.Zu(p2, b[1], "wartungspunkt", "Klappenantrieb nach dem Ausbau");
        // Second photo on the same point, with its own role for the removed part.
        a.Zu(p2, b[2], "ausgetauschtes_teil", "Ausgebaute Kohlebürsten des Antriebsmotors",
            "Beide Bürsten sind bis auf einen schmalen Rest abgenutzt.");
        // One circle per brush; read as corners, they meet at x 0.52.
        Markiere(b[2],
            Kreis(0.27, 0.30, 0.52, 0.76, Modell.Markierungsfarbe.Rot),
            Kreis(0.52, 0.30, 0.79, 0.80, Modell.Markierungsfarbe.Rot));
        Modell.Punkt p3 = a.Punkt("Absperrklappe Fortluft",
            ("anlage", "Lüftungsgerät LG-2 (fiktiv), Technikraum UG"),
            ("wartungspunkt", "Absperrklappe im Fortluftkanal (FOL) prüfen"),
            ("arbeitsergebnis", "Offen: Die Klappe selbst lässt sich nur schwer bewegen; vermutlich ist sie der Grund für den Verschleiß am Antrieb (Vermutung). Nicht instand gesetzt, ein Angebot für Reinigung oder Tausch folgt."),
            ("nachster_termin", "2026-12-15"));
        // Reuses the device photo b[0], already attached to p1, through a crop. With a top of 0.00
        // and a height of 0.47, it covers the upper part between x 0.55 and 0.82.
        Modell.Bild klappeAussen = a.Detail(b[0], new Modell.Rechteck(0.55, 0.00, 0.27, 0.47),
            "Fortluftkanal (FOL) über dem Gerät");
        // The note explains why the crop shows the duct and not the flap itself.
        a.Zu(p3, klappeAussen, "wartungspunkt", klappeAussen.Kurztext,
            "Die Klappe sitzt im Kanal und ist von außen nicht sichtbar; Beweglichkeit am Stellhebel geprüft.");
        return a.Fertig();
    }
    /// <summary>Wartungsbericht ueber eine Gas-Kombitherme: drei Wartungspunkte; der dritte zeigt einen Ausschnitt aus dem Foto des Ausdehnungsgefaesses.</summary>
    private static (Ablage.ProjektAblage ablage, Modell.Projekt projekt) WartungHeizung(string ordner)
    {
        Vorlagenbeispiele.Aufbau a = new(ordner, "wartung", "WA-2026-058",
            "Jahreswartung Gas-Kombitherme KT-20 (fiktiv)", "AU-0258 (Muster)", Datum(11, 27),
            Haustechnik, Eigentuemer, "Am Musterhof 7, Wohnung 2 (fiktiv)", "K. Probe", 1);
        System.Windows.Media.Imaging.BitmapSource kessel = Echtfotos.MitSchild("service/gastherme-kueche",
            new Modell.Rechteck(0.535, 0.325, 0.160, 0.040), "KT-20").Item1;
        System.Windows.Media.Imaging.BitmapSource gefass = Echtfotos.MitSchild("service/ausdehnungsgefaess",
            new Modell.Rechteck(0.395, 0.285, 0.320, 0.145), "Musterwerk (fiktiv) | Ausdehnungsgefäß 18 l | Vordruck 1,0 bar | max. 3 bar").Item1;
        // Only two photos; the third point draws on b[1] through a crop.
        List<Modell.Bild> b = a.Fotos(
            new Foto("KT20_01.jpg", "10:00", kessel),
            new Foto("KT20_02.jpg", "11:20", gefass));
        // The anlage text is repeated word for word in all three points, so a change must be made
        // in each.
        Modell.Punkt p1 = a.Punkt("Brenner und Wärmetauscher",
            ("anlage", "Gas-Kombitherme KT-20 (fiktiv) in der Küche, Ausdehnungsgefäß im Keller"),
            ("wartungspunkt", "Brenner, Wärmetauscher, Zündung, Abgasmessung"),
            ("arbeitsergebnis", "Erledigt: Wärmetauscher gereinigt, Zündelektrode eingestellt, Abgasmessung durchgeführt; Werte im Messprotokoll (separat)."),
            ("nachster_termin", "2027-11-26"));
        a.Zu(p1, b[0], "wartungspunkt", "Kombitherme vor der Wartung, Verkleidung geschlossen");
        // No nachster_termin here; the follow-up dates sit on the other two points.
        Modell.Punkt p2 = a.Punkt("Ausdehnungsgefäß und Anlagendruck",
            ("anlage", "Gas-Kombitherme KT-20 (fiktiv) in der Küche, Ausdehnungsgefäß im Keller"),
            ("wartungspunkt", "Vordruck des Ausdehnungsgefäßes und Anlagendruck"),
            ("arbeitsergebnis", "Erledigt: Vordruck bei entleerter Wasserseite 0,8 bar gemessen und auf 1,0 bar ergänzt (Sollwert laut Schild); Anlagendruck danach kalt 1,4 bar abgelesen."));
        a.Zu(p2, b[1], "wartungspunkt", "Ausdehnungsgefäß an der Kellerwand mit Typenschild");
        Modell.Punkt p3 = a.Punkt("Kappenventil und Entleerung",
            ("anlage", "Gas-Kombitherme KT-20 (fiktiv) in der Küche, Ausdehnungsgefäß im Keller"),
            ("wartungspunkt", "Kappenventil und Entleerung am Ausdehnungsgefäß"),
            ("arbeitsergebnis", "Kappenventil offen, rote Kappe mit Plombe gesichert. Offen: Der Entleerungshahn lässt sich nicht öffnen; nicht mit Gewalt bewegt. Hahn beim nächsten Termin tauschen."),
            ("nachster_termin", "2026-12-11"));
        // A lower band of the vessel photo: x 0.200–0.820 and y 0.620–0.820 in the left, top,
        // width, height reading.
        Modell.Bild entleerung = a.Detail(b[1], new Modell.Rechteck(0.200, 0.620, 0.620, 0.200),
            "Unter dem Gefäß: links die Entleerung, rechts das Kappenventil mit Plombe");
        // The caption is again taken from the crop's Kurztext.
        a.Zu(p3, entleerung, "wartungspunkt", entleerung.Kurztext);
        return a.Fertig();
    }
}
