/*
 * Builds a fixed, lazily created collection of fictional sample projects for the report templates.
 * Each entry holds an id, a template id, a title, a description, point and photo counts, and a
 * factory that creates the storage and project in a given folder. Sammeln joins five groups of
 * entries and sorts them by each template's position in the standard catalogue. The per-project
 * builders all follow the same sequence on an Aufbau: register photos, create points from field
 * pairs, link photos and detail crops with Zu, mark images, then call Fertig. Small helpers create
 * annotations with fresh Guids and append them to an image.
 */
using System.Windows;
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Beispielbestand: fiktive Projekte zu den Vorlagen, sortiert nach der Reihenfolge des
/// Vorlagenkatalogs.
/// </summary>
public static partial class Vorlagenbeispiele
{
    /// <summary>
    /// Sammeln runs only on the first read of Alle, and its result is then shared. The default Lazy
    /// mode runs it once even under concurrent access and caches an exception if it throws.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<Vorlagenbeispiel>> AlleBeispiele = new(Sammeln);

    /// <summary>Alle Beispiele in der Reihenfolge des Vorlagenkatalogs.</summary>
    public static IReadOnlyList<Vorlagenbeispiel> Alle => AlleBeispiele.Value;

    /// <summary>Die Beispiele einer Vorlage; leer, wenn die Vorlage keins hat.</summary>
    public static IReadOnlyList<Vorlagenbeispiel> Fuer(string vorlageId) =>
        Alle.Where(b => b.VorlageId == vorlageId).ToList();

    /// <summary>
    /// Group order decides the order among samples of the same template, because the sort below
    /// keeps the original position as its second key.
    /// </summary>
    private static IReadOnlyList<Vorlagenbeispiel> Sammeln()
    {
        var liste = new List<Vorlagenbeispiel>();
        liste.AddRange(Service());
        liste.AddRange(HandelUndLogistik());
        liste.AddRange(BauUndImmobilie());
        liste.AddRange(Kanalservice());
        liste.AddRange(BetriebUndAussendienst());
        // Maps each template Id in the standard catalogue to its position, e.g. a catalogue [a, b,
        // c] gives a→0, b→1, c→2. ToDictionary throws if the catalogue contains a duplicate Id,
        // which would make the first read of Alle fail.
        var rang = VorlagenKatalog.Standard.Vorlagen
            .Select((v, i) => (v.Id, i)).ToDictionary(x => x.Id, x => x.i);
        // Sorts by catalogue rank, then by the original list position. Samples whose template is
        // not in the catalogue get int.MaxValue and go last. Example with rank a→0, b→1: the list
        // [x(b), y(a), z(b), w(unknown)] becomes y, x, z, w.
        return liste
            .Select((b, i) => (Beispiel: b, Reihenfolge: i))
            .OrderBy(x => rang.TryGetValue(x.Beispiel.VorlageId, out var r) ? r : int.MaxValue)
            .ThenBy(x => x.Reihenfolge)
            .Select(x => x.Beispiel)
            .ToList();
    }

    /// <summary>
    /// Only stores the factory, so no folder, photo or project is created until a caller invokes it
    /// with a folder path.
    /// </summary>
    private static Vorlagenbeispiel Beispiel(string id, string vorlage, string titel,
        string beschreibung, int punkte, int fotos,
        Func<string, (ProjektAblage Ablage, Projekt Projekt)> anlegen) =>
        new(id, vorlage, titel, beschreibung, punkte, fotos, anlegen);

    /// <summary>
    /// Legt ein bestehendes Layoutmuster als Beispielprojekt an.
    /// </summary>
    private static Func<string, (ProjektAblage Ablage, Projekt Projekt)> AusLayoutmuster(
        Func<string, Layoutmuster> muster) => ordner =>
    {
        // The pattern function is called anew on every invocation, so each call builds a separate
        // project in the folder it is given.
        var m = muster(ordner);
        return (m.Ablage, m.Projekt);
    };

    /// <summary>
    /// Every annotation gets a new Guid, so two identical markings on one image stay
    /// distinguishable. The shown calls pass coordinates between 0 and 1.
    /// </summary>
    private static Anmerkung Kreis(double x1, double y1, double x2, double y2,
        Markierungsfarbe farbe = Markierungsfarbe.Rot) =>
        new(Guid.NewGuid(), AnmerkungsArt.Kreis, x1, y1, x2, y2, "", 0, farbe);

    /// <summary>
    /// Same shape as Kreis, differing only in the kind. The two coordinate pairs span the marked
    /// area.
    /// </summary>
    private static Anmerkung Rahmen(double x1, double y1, double x2, double y2,
        Markierungsfarbe farbe = Markierungsfarbe.Rot) =>
        new(Guid.NewGuid(), AnmerkungsArt.Rahmen, x1, y1, x2, y2, "", 0, farbe);

    /// <summary>
    /// The two coordinate pairs are passed in the order given. For an arrow, swapping them would
    /// reverse its direction.
    /// </summary>
    private static Anmerkung Pfeil(double x1, double y1, double x2, double y2,
        Markierungsfarbe farbe = Markierungsfarbe.Rot) =>
        new(Guid.NewGuid(), AnmerkungsArt.Pfeil, x1, y1, x2, y2, "", 0, farbe);

    /// <summary>
    /// Text labels use only one anchor point; the second coordinate pair and the number are set to
    /// 0.
    /// </summary>
    private static Anmerkung Beschriftung(double x, double y, string text,
        Markierungsfarbe farbe = Markierungsfarbe.Rot) =>
        new(Guid.NewGuid(), AnmerkungsArt.Text, x, y, 0, 0, text, 0, farbe);

    /// <summary>
    /// Numbered marks carry their number instead of text and, like text labels, have no second
    /// point.
    /// </summary>
    private static Anmerkung Marke(double x, double y, int nummer,
        Markierungsfarbe farbe = Markierungsfarbe.Rot) =>
        new(Guid.NewGuid(), AnmerkungsArt.Nummer, x, y, 0, 0, "", nummer, farbe);

    /// <summary>
    /// Replaces the array with a new one: the existing annotations come first, then the new ones in
    /// argument order. Calling it with no annotations leaves the content unchanged.
    /// </summary>
    private static void Markiere(Bild b, params Anmerkung[] anmerkungen) =>
        b.Anmerkungen = b.Anmerkungen.Concat(anmerkungen).ToArray();

    /// <summary>
    /// The year is fixed, so only month and day vary. An invalid combination makes the DateTime
    /// constructor throw ArgumentOutOfRangeException.
    /// </summary>
    private static DateTime Datum(int monat, int tag) => new(2026, monat, tag);

    /// <summary>
    /// Two entries adapt existing layout patterns through AusLayoutmuster; the others point to
    /// builder methods of this class. The numbers after the description are the stated point and
    /// photo counts.
    /// </summary>
    private static IEnumerable<Vorlagenbeispiel> HandelUndLogistik() =>
    [
        Beispiel("wareneingang-werkzeughalter", "wareneingang", "Wareneingang Multimeter und Drehstrommotor",
            "Zwei Lieferpositionen mit Soll- und Istmenge, Lieferetikett, Typenschild und markiertem " +
            "beschädigtem Karton.",
            2, 5, AusLayoutmuster(Musterlayouts.Liste)),
        Beispiel("wareneingang-fliesenkleber", "wareneingang", "Wareneingang Fliesenkleber",
            "Palette Sackware mit Palettenetikett im Ausschnitt; Pulverspuren an zwei Säcken sind als " +
            "Abweichung gezählt.",
            1, 2, WareneingangFliesenkleber),
        Beispiel("transportschaden-werkzeughalter", "transportschaden", "Transportschaden Drehstrommotor",
            "Eingedrückter und eingerissener Karton mit Typenschild des Motors; der Zustand ist beschrieben, " +
            "ohne eine Ursache zu behaupten.",
            1, 3, AusLayoutmuster(Musterlayouts.Punktlayout)),
        Beispiel("transportschaden-pumpe", "transportschaden", "Transportschaden Holzkiste mit Kreiselpumpe",
            "Holzkiste mit gebrochenem Bodenbrett aus zwei Blickwinkeln mit Maßstab; die Kiste bleibt bis " +
            "zur Besichtigung geschlossen.",
            1, 2, TransportschadenPumpe),
        Beispiel("transportschaden-messgeraet", "transportschaden", "Transportschaden Paket mit Messgerät",
            "Paket mit eingedrückter Kante, Gerät in der Originalverpackung ohne sichtbaren Schaden; das " +
            "Versandetikett ist geschwärzt.",
            1, 2, TransportschadenMessgeraet),
        Beispiel("retoure-akkuschrauber", "retoure", "Retoure Akkuschrauber AS-18",
            "Rücksendung mit getrennter Kundenangabe und eigener Beobachtung, fehlendem Ladegerät, " +
            "Typenschild und Ausschnitt des Akkus.",
            1, 2, RetoureAkkuschrauber),
        Beispiel("retoure-messgeraet", "retoure", "Retoure Messgerät MG-7",
            "Rücksendung mit zerkratztem Sichtfenster; die Angabe zur Ursache stammt vom Kunden, die " +
            "Messfunktion ist nicht geprüft.",
            1, 2, RetoureMessgeraet),
        Beispiel("verpackung-ersatzteile", "verpackung", "Versand Ersatzteile an Kunden",
            "Teile gezählt, in Beuteln und Luftpolsterfolie verpackt, Versandbeutel verschlossen; Empfänger " +
            "und Sendungscode sind geschwärzt.",
            1, 4, VerpackungErsatzteile),
        Beispiel("verpackung-kalibrierung", "verpackung", "Versand Messgerät zur Kalibrierung",
            "Messgerät vor dem Einpacken, Versandkarton mit Holzwolle gepolstert und verschlossen, " +
            "Versandetikett geschwärzt.",
            1, 3, VerpackungKalibrierung),
        Beispiel("ersatzteil-zahnrad", "ersatzteil", "Teileanfrage Kettenrad Förderband",
            "Verschlissenes Kettenrad neben einem Neuteil mit Maßstab; Zähne gezählt, Durchmesser am " +
            "Maßstab abgelesen und so gekennzeichnet.",
            1, 2, ErsatzteilZahnrad),
        Beispiel("ersatzteil-kugellager", "ersatzteil", "Teileanfrage Lager Lüftermotor",
            "Ausgebautes Kugellager ohne lesbaren Aufdruck mit gemessenen Maßen, Bohrung im Ausschnitt und " +
            "Typenschild des Motors.",
            1, 3, ErsatzteilKugellager),
        Beispiel("gebrauchtware-bohrhammer", "gebrauchtware", "Gebrauchter Bohrhammer BH-26",
            "Ankauf mit sichtbarem Zustand, vollständigem Zubehör im Koffer und getrennt ausgewiesener " +
            "geprüfter Funktion.",
            1, 2, GebrauchtwareBohrhammer),
        Beispiel("gebrauchtware-messgeraet", "gebrauchtware", "Gebrauchtes Messgerät MG-7",
            "Messgerät mit Messleitungen; Einschalten und Anzeige geprüft, Messung und Genauigkeit " +
            "ausdrücklich nicht.",
            1, 2, GebrauchtwareMessgeraet),
    ];

    /// <summary>
    /// One point with two photos taken from the same source image: a full view and a crop of the
    /// cellar door. Each photo gets one circle.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) WitterungStarkregen(string ordner)
    {
        var a = new Aufbau(ordner, "witterung", "WS-2026-008",
            "Wasser im Lagerkeller nach Starkregen (fiktiv)", "AU-2408 (Muster)",
            Datum(11, 21), Hausverwaltung, Eigentuemer,
            "Musterallee 3, Lagerkeller K 1 (fiktiv)", "C. Beispiel");
        // The second Foto uses the same source with a crop rectangle, so it acts as a close-up.
        // Below, bilder[0] and bilder[1] are used in the same order as these arguments.
        var bilder = a.Fotos(
            new Foto("K1_0845.jpg", "08:45", Echtfotos.Foto("betrieb/keller-treppe-wasser")),
            new Foto("K1_0847.jpg", "08:47",
                Echtfotos.Foto("betrieb/keller-treppe-wasser", new Rechteck(0.40, 0.30, 0.36, 0.52))));
        // Each pair is a field key and its text. The keys are those the builder expects for this
        // template.
        var punkt = a.Punkt("Lagerkeller K 1 mit Außentreppe",
            ("objekt", "Musterallee 3, Lagerkeller K 1 mit Kelleraußentreppe"),
            ("zeitpunkt_der_feststellung",
             "21.11.2026, 08:40 Uhr, Begehung von außen nach der Meldung des Hausmeisters; " +
             "Keller nicht betreten"),
            ("sichtbarer_zustand",
             "Am Fuß der Kelleraußentreppe und hinter der Kellertür steht Wasser; der Kellerboden " +
             "ist nicht zu sehen. Eine Tauchpumpe steht hinter der Türschwelle im Wasser und " +
             "fördert über einen Schlauch die Treppe hinauf. Wasserhöhe nicht gemessen."),
            ("information_dritter",
             "Laut Hausmeister stand das Wasser am Abend des 20.11.2026 nach einem Starkregen im " +
             "Keller; die Pumpe hat er am Morgen aufgestellt. Woher das Wasser eingedrungen ist, " +
             "ist nicht festgestellt."),
            ("weiteres_vorgehen",
             "Abpumpen fortsetzen; danach Keller begehen, Wasserlinie messen und eingelagerte Ware " +
             "sichten (nicht Teil dieser Aufnahme). Rückstausicherung und Entwässerung der " +
             "Außentreppe prüfen lassen."));
        // Links the full view to the point as "umfeld". The last text mentions the circle, so it
        // relies on the marking added in the next step.
        a.Zu(punkt, bilder[0], "umfeld", "Kelleraußentreppe von oben: Wasser am Treppenfuß, Pumpe in der Kellertür",
            "Wasser steht am Fuß der Treppe vor der Kellertür (Kreis); der Schlauch der Tauchpumpe führt links die Treppe hinauf.");
        // The circle covers the water at the foot of the stairs, which the caption above refers
        // to.
        Markiere(bilder[0], Kreis(0.43, 0.62, 0.71, 0.83));
        // An empty last argument means the close-up has only its caption and no extra text.
        a.Zu(punkt, bilder[1], "detail", "Kellertür: Wasser bis über die Schwelle, Tauchpumpe im Wasser", "");
        Markiere(bilder[1], Kreis(0.10, 0.44, 0.90, 0.86));
        // Fertig is called only after every link and marking is in place and returns the
        // storage/project pair that the factory signature requires.
        return a.Fertig();
    }

    /// <summary>
    /// Two inventory points, each with a full view and detail crops. Detail returns an object whose
    /// Kurztext is reused as the caption when it is linked.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) InventarBaustellengeraete(string ordner)
    {
        var a = new Aufbau(ordner, "inventar", "IN-2026-011",
            "Inventur Baustellengeräte Lager Nord (fiktiv)", "INV-2026 (Muster)",
            Datum(12, 1), Baufirma, "Bau Muster GmbH, Buchhaltung (fiktiv)",
            "Gerätelager Nord, Beispielweg 2 (fiktiv)", "T. Muster");
        // Only the labelled image (Item1) is used from the returned tuple. The label text matches
        // the inventory number of the second point.
        var pumpeNahaufnahme = Echtfotos.MitSchild("betrieb/tauchpumpe",
            new Rechteck(0.62, 0.352, 0.170, 0.062), "INV-0108 | Bau Muster").Item1;
        var bilder = a.Fotos(
            new Foto("INV0107_1.jpg", "08:00", Echtfotos.Foto("betrieb/ruettelplatte")),
            new Foto("INV0108_1.jpg", "08:10", pumpeNahaufnahme));

        // The field texts record which values come from the inventory list and which were read on
        // the device. Serial number and label are noted as missing here.
        var ruettelplatte = a.Punkt("INV-0107, Rüttelplatte RP-50",
            ("inventar_id", "INV-0107 (laut Inventarliste; kein Etikett am Gerät)"),
            ("standort", "Gerätelager Nord, Hof vor Halle 2"),
            ("hersteller", "Musterwerk (fiktiv), laut Inventarliste"),
            ("modell", "RP-50 (laut Inventarliste)"),
            ("zustandsnotiz",
             "Starke Gebrauchsspuren, Lack an Haube und Grundplatte abgerieben; Führungsbügel mit " +
             "Gurt und Klebeband umwickelt. Inventaretikett fehlt, nur Reste eines Aufklebers – neues " +
             "Etikett angefordert. Seriennummer nicht erfasst: Das Typenschild ist verwittert und " +
             "nicht lesbar. Handschriftlich steht „Nächste Insp. 11/11“; Prüftermin klären."));
        a.Zu(ruettelplatte, bilder[0], "gesamtansicht", "Rüttelplatte auf dem Hof", "");
        // The detail is cut from the same photo by a rectangle and has to be linked separately
        // with Zu to appear under the point.
        var etikett = a.Detail(bilder[0], new Rechteck(0.50, 0.17, 0.17, 0.17),
            "Kein Inventaretikett: Reste eines abgelösten Aufklebers");
        a.Zu(ruettelplatte, etikett, "inventaretikett", etikett.Kurztext, "");
        // A second crop of the same photo; it goes to the same point under its own role,
        // "typenschild".
        var typenschild = a.Detail(bilder[0], new Rechteck(0.40, 0.53, 0.180, 0.18),
            "Typenschild verwittert, nicht lesbar; darüber der handschriftliche Prüfvermerk");
        a.Zu(ruettelplatte, typenschild, "typenschild", typenschild.Kurztext, "");

        // Unlike the first point, this one has a serial number field, and its text states where
        // the value comes from.
        var tauchpumpe = a.Punkt("INV-0108, Tauchpumpe TP-2",
            ("inventar_id", "INV-0108"),
            ("standort", "Gerätelager Nord, Hof vor Halle 2"),
            ("hersteller", "Musterwerk (fiktiv)"),
            ("modell", "TP-2"),
            ("seriennummer", "0000-TEST-0108 (aus der Gerätekarte, am Gerät nicht abgelesen)"),
            ("zustandsnotiz",
             "Mit Anschlusskabel, Personenschutzschalter im Kabel und Halteseil; Gehäuse und Ansaugkorb " +
             "ohne sichtbare Schäden."));
        a.Zu(tauchpumpe, bilder[1], "gesamtansicht", "Tauchpumpe mit Kabel und Halteseil", "");
        // The crop lies on the image that carries the label, so the detail shows that label.
        var etikettPumpe = a.Detail(bilder[1], new Rechteck(0.56, 0.30, 0.30, 0.18),
            "Inventaretikett INV-0108");
        a.Zu(tauchpumpe, etikettPumpe, "inventaretikett", etikettPumpe.Kurztext, "");
        return a.Fertig();
    }

    /// <summary>
    /// A comparison pattern: two variants as variante_a and variante_b, plus a detail crop of
    /// variant A.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) MusterFliesen(string ordner)
    {
        var a = new Aufbau(ordner, "muster", "MV-2026-004",
            "Fliesenauswahl Bad Wohnung 4 (fiktiv)", "AU-2504 (Muster)",
            Datum(11, 4), Fliesenleger, "Eigentümer Wohnung 4 (fiktiv)",
            "Referenzobjekte, Musterstadt (fiktiv)", "J. Probe");
        var bilder = a.Fotos(
            new Foto("FL0001.jpg", "10:15", Echtfotos.Foto("betrieb/fliesenboden-hellgrau")),
            new Foto("FL0002.jpg", "10:52", Echtfotos.Foto("betrieb/fliesenboden-anthrazit")));
        // The recording conditions are stated in the fields because the two photos were not taken
        // under the same conditions.
        var punkt = a.Punkt("Bodenfliese für das Bad",
            ("muster_id_a", "FL-0001 (hellgrau-beige, Großformat, seidenmatt)"),
            ("muster_id_b", "FL-0002 (anthrazit, Rechteckformat, matt)"),
            ("vergleichsmerkmal", "Farbwirkung, Format und Fugenbild"),
            ("aufnahmebedingungen",
             "Nicht unter gleichen Bedingungen: zwei verlegte Böden in verschiedenen Gebäuden, Kunstlicht, " +
             "Aufnahmen im Abstand von 37 Minuten; ohne Graukarte, Farben daher nur grob vergleichbar"),
            ("ausstehende_entscheidung",
             "Auswahl durch den Eigentümer bis 18.11.2026; vorher beide Fliesen als Musterplatte im Bad " +
             "bei Tageslicht ansehen. Die Rutschhemmung ist laut Datenblatt bei beiden Fliesen R10 " +
             "(nicht selbst geprüft)."));
        a.Zu(punkt, bilder[0], "variante_a", "Muster A: FL-0001, hellgrau-beige, Großformat", "");
        a.Zu(punkt, bilder[1], "variante_b", "Muster B: FL-0002, anthrazit, Rechteckformat", "");
        // The detail is cut from the variant A image, matching its caption.
        var detail = a.Detail(bilder[0], new Rechteck(0.30, 0.50, 0.40, 0.30),
            "Muster A: Oberfläche und Fuge vergrößert");
        a.Zu(punkt, detail, "detail", detail.Kurztext, "");
        return a.Fertig();
    }

    /// <summary>
    /// Same comparison structure as MusterFliesen, except that the detail is cut from variant B.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) MusterPutz(string ordner)
    {
        var a = new Aufbau(ordner, "muster", "MV-2026-006",
            "Putzstruktur Fassade Haus 2 (fiktiv)", "AU-2506 (Muster)",
            Datum(11, 19), Maler, Hausverwaltung,
            "Referenzfassaden, Musterstadt (fiktiv)", "S. Beispiel");
        var bilder = a.Fotos(
            new Foto("PU0011.jpg", "11:00", Echtfotos.Foto("betrieb/putz-spritzputz-lachs")),
            new Foto("PU0012.jpg", "11:40", Echtfotos.Foto("betrieb/putz-kalkputz-dunkel")));
        var punkt = a.Punkt("Oberputz der Fassade",
            ("muster_id_a", "PU-0011 (Spritzputz, grobe Körnung, lachsfarben gestrichen)"),
            ("muster_id_b", "PU-0012 (Kalk-Spritzputz, feinere Körnung, graubraun, ungestrichen)"),
            ("vergleichsmerkmal", "Körnung und Farbton"),
            ("aufnahmebedingungen",
             "Zwei Bestandsfassaden statt Musterplatten; Tageslicht, Aufnahmen im Abstand von 40 Minuten " +
             "aus etwa 1 m; kein Maßstab im Bild, die Körnung ist nur im Vergleich zu beurteilen"),
            ("ausstehende_entscheidung",
             "Entscheidung in der Eigentümerversammlung am 10.12.2026; den Farbton zusätzlich an einer " +
             "Probefläche an der Fassade prüfen."));
        a.Zu(punkt, bilder[0], "variante_a", "Muster A: PU-0011, Spritzputz lachsfarben", "");
        a.Zu(punkt, bilder[1], "variante_b", "Muster B: PU-0012, Kalk-Spritzputz graubraun", "");
        // The crop comes from bilder[1], the variant B image, as the caption says.
        var detail = a.Detail(bilder[1], new Rechteck(0.30, 0.20, 0.25, 0.25),
            "Muster B: Körnung vergrößert");
        a.Zu(punkt, detail, "detail", detail.Kurztext, "");
        // Fertig comes last here as well, after both variants and the detail are linked.
        return a.Fertig();
    }
}
