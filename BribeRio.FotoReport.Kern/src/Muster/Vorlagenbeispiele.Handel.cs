/*
 * Builds fictitious sample projects for goods receipt, transport damage, returns and outbound
 * packing, and each method returns the store and project that its Aufbau produces. All the methods
 * follow one pattern. They create an Aufbau with the case header, register photos with a.Fotos,
 * define one Punkt with key/value fields, attach photos and crops to it with a.Zu and a.Detail,
 * and close with a.Fertig. Some also blacken regions with Schwaerze or draw markers with Markiere.
 * Photos come from Echtfotos, either plain or through MitSchild, which places text on the picture
 * and also hands back the rectangle it used; Rechteck values are X, Y, width and height between 0
 * and 1.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;

namespace BribeRio.FotoReport.Kern.Muster;

public static partial class Vorlagenbeispiele
{
    /// <summary>
    /// Goods-receipt case with one Punkt, two source photos and one crop taken from the first
    /// photo.
    /// </summary>
    private static (ProjektAblage Ablage, Projekt Projekt) WareneingangFliesenkleber(string ordner)
    {
        // The Aufbau collects everything added below, and a.Fertig at the end turns it into the
        // returned pair, so every call on a must come before that return.
        var a = new Aufbau(ordner, "wareneingang", "WE-2026-131",
            "Wareneingang Fliesenkleber (fiktiv)", "BE-0131 (Muster)", Datum(11, 23),
            "Baustoffe Muster GmbH (fiktiv)", "Baustoffe Muster GmbH, Einkauf (fiktiv)",
            "Lager, Halle 2, Musterring 5 (fiktiv)", "A. Beispiel");
        // Only .Bild is kept because this photo is never blackened; kennzeichen is false, and the
        // ausschnitt (0, 0, 1, 0.86) keeps the full width and the top 0.86 of the height.
        var palette = Echtfotos.MitSchild("handel/palette-sackware",
            new Rechteck(0.546, 0.776, 0.185, 0.122), "Palettenetikett | LS-0000-MUSTER | Packstück 1/1",
            kennzeichen: false, ausschnitt: new Rechteck(0, 0, 1, 0.86)).Bild;
        // f follows the argument order of a.Fotos, so f[0] is WE131_1 and f[1] is WE131_2;
        // reordering these arguments changes what every f[i] below refers to.
        var f = a.Fotos(
            new Foto("WE131_1.jpg", "07:30", palette),
            new Foto("WE131_2.jpg", "07:41", Echtfotos.Foto("handel/palette-sackware", new Rechteck(0.50, 0.14, 0.50, 0.46))));
        // The Punkt fields are key/value pairs in the order given; the abweichung text mentions
        // the 2nd and 4th layers, and the two circles drawn on f[1] further down show exactly
        // those.
        var abw = a.Punkt("Position 1: Fliesenkleber C2, Sack 25 kg", [
            ("bestellung", "BE-0131 (Muster)"),
            ("artikel", "Fliesenkleber C2, Sack 25 kg (Muster-Nr. B22, Aufdruck auf den Säcken)"),
            ("sollmenge", "30"), ("istmenge", "30"), ("betroffene_menge", "2"),
            ("abweichung", "Stretchfolie geschlossen. Zwei Säcke auf der rechten Seite (2. und 4. Lage von oben) außen mit weißen Pulverspuren; ob ein Sack undicht ist, ist von außen nicht zu erkennen. Beide Säcke zum Prüfen beim Auspacken vorgemerkt.")]);
        a.Zu(abw, f[0], "lieferubersicht", "Palette bei Annahme: 6 Lagen Säcke, Stretchfolie geschlossen");
        // a.Detail derives a new picture from f[0] using the given rectangle and caption; the
        // returned object is then linked like any photo.
        var pn = a.Detail(f[0], new Rechteck(0.50, 0.71, 0.28, 0.19),
            "Palettenetikett: Lieferschein LS-0000-MUSTER, Packstück 1/1");
        // The caption is the detail's own Kurztext instead of a second string, so the link and the
        // crop keep the same wording.
        a.Zu(abw, pn, "artikelkennzeichnung", pn.Kurztext);
        a.Zu(abw, f[1], "abweichung", "Rechte Palettenseite: weiße Pulverspuren an zwei Säcken",
            "Pulverspuren außen auf den Säcken der 2. und 4. Lage von oben (Kreise); die Folie darüber ist nicht eingerissen.");
        // One circle for each of the two sacks named in the text, matching "(Kreise)" in the
        // caption above; removing one would leave the caption pointing at a missing mark.
        Markiere(f[1], Kreis(0.10, 0.12, 0.96, 0.36), Kreis(0.06, 0.59, 0.98, 0.88));
        return a.Fertig();
    }

    /// <summary>
    /// Transport-damage case for a crate, with one Punkt, two plain photos, one circle and one
    /// crop.
    /// </summary>
    private static (ProjektAblage, Projekt) TransportschadenPumpe(string ordner)
    {
        var a = new Aufbau(ordner, "transportschaden", "TS-2026-014",
            "Transportschaden Kiste mit Kreiselpumpe (fiktiv)", "BE-0214 (Muster)", Datum(11, 18),
            Grosshandel, "Großhandel Muster GmbH, Einkauf (fiktiv)",
            "Wareneingang, Lager 1, Musterring 5 (fiktiv)", "A. Beispiel");
        var f = a.Fotos(
            new Foto("TS014_1.jpg", "06:52", Echtfotos.Foto("handel/holzkiste-boden-gebrochen")),
            new Foto("TS014_2.jpg", "06:55", Echtfotos.Foto("handel/holzkiste-von-links")));
        // betroffene_menge is 1 because only the upper crate with the marking 6113 is recorded;
        // the lower crate appears only in the description.
        var sch = a.Punkt("Obere Kiste (Aufschrift 6113): Kreiselpumpe KP-40", [
            ("lieferreferenz", "Lieferschein LS-0000-MUSTER-14, Frachtbrief der Spedition (Muster)"),
            ("artikel", "Kreiselpumpe KP-40 in Holzkiste (Muster-Nr. KP-40)"),
            ("betroffene_menge", "1"),
            ("sichtbarer_zustand", "Holzkiste mit der Aufschrift 6113, abgestellt auf einer zweiten Kiste: Das Bodenbrett ist in der Mitte gebrochen und nach unten durchgebogen. Spannbänder, Deckel und Seitenwände ohne sichtbaren Schaden. Inhalt nicht gesichtet. Eine Ursache ist aus den Aufnahmen nicht ablesbar."),
            ("zeitpunkt_der_feststellung", "18.11.2026, 06:50 Uhr, beim Einlagern; Maßstab für die Größe angelegt"),
            ("offene_klarung", "Kiste bis zur Besichtigung durch die Spedition geschlossen lassen; Zustand der Pumpe nicht geprüft. Danach mit dem Lieferanten klären: Ersatzlieferung oder Gutschrift.")]);
        a.Zu(sch, f[0], "aussenverpackung", "Kiste 6113 im Lager, Bodenbrett gebrochen (Kreis)");
        // The circle goes on f[0], whose caption already announces "(Kreis)".
        Markiere(f[0], Kreis(0.43, 0.52, 0.80, 0.64));
        // The crop is taken from the same f[0] as the circle, around the broken base board.
        var sd = a.Detail(f[0], new Rechteck(0.36, 0.44, 0.50, 0.22),
            "Bodenbrett durchgebogen, Maßstab rechts daneben");
        a.Zu(sch, sd, "schadendetail", sd.Kurztext);
        // f[1] is linked under the same role, schadendetail, as the crop, so this Punkt has two
        // entries for that role.
        a.Zu(sch, f[1], "schadendetail", "Dieselbe Kiste von links: Bodenbrett durchgebogen");
        return a.Fertig();
    }

    /// <summary>
    /// Transport-damage case for a parcel in which the address label is blackened before anything
    /// is linked.
    /// </summary>
    private static (ProjektAblage, Projekt) TransportschadenMessgeraet(string ordner)
    {
        var a = new Aufbau(ordner, "transportschaden", "TS-2026-017",
            "Transportschaden Paket mit Messgerät (fiktiv)", "BE-0217 (Muster)", Datum(12, 4),
            Elektro, "Elektro Beispiel GmbH, Lager (fiktiv)",
            "Eingang Büro, Musterring 5 (fiktiv)", "S. Beispiel");
        // Unlike the other calls, both results of MitSchild are kept here: paket is the picture
        // and anschrift is the rectangle the text was placed in.
        var (paket, anschrift) = Echtfotos.MitSchild("handel/paket-ecke-eingedrueckt",
            new Rechteck(0.484, 0.217, 0.168, 0.034), "Elektro Beispiel GmbH (fiktiv) | Musterring 5 | 00000 Musterstadt");
        var f = a.Fotos(
            new Foto("TS017_1.jpg", "10:12", paket),
            new Foto("TS017_2.jpg", "10:18", Echtfotos.Foto("handel/multimeter-originalverpackung")));
        // The blackout uses the exact rectangle returned by MitSchild, so moving the label in the
        // MitSchild call also moves the blackout and the two cannot drift apart.
        a.Schwaerze(f[0], anschrift);
        var sch = a.Punkt("Paket 1/1: Messgerät MG-7", [
            ("lieferreferenz", "Lieferschein LS-0000-MUSTER-17 (Muster)"),
            ("artikel", "Digitalmultimeter MG-7 (Muster-Nr. MG-7)"),
            ("betroffene_menge", "1"),
            ("sichtbarer_zustand", "Karton an der oberen rechten Kante eingedrückt, das Klebeband ist dort eingerissen und aufgeworfen. Innen: Originalverpackung mit Schaumstoffeinlage ohne sichtbaren Schaden, das Gerät liegt fest darin; Gehäuse und Anzeige ohne sichtbaren Schaden. Eine Ursache ist aus den Aufnahmen nicht ablesbar."),
            ("zeitpunkt_der_feststellung", "04.12.2026, 10:10 Uhr, bei der Zustellung am Eingang; geöffnet um 10:15 Uhr"),
            ("offene_klarung", "Funktion nicht geprüft. Schaden am Karton mit Vorbehalt an den Lieferanten melden; Gerät bis zur Klärung nicht verwenden.")]);
        // The long text refers to a circle, which the next line draws on the same photo.
        a.Zu(sch, f[0], "aussenverpackung", "Paket bei Annahme, Versandetikett auf dem Deckel geschwärzt", "Obere rechte Kante eingedrückt, Klebeband eingerissen (Kreis).");
        Markiere(f[0], Kreis(0.53, 0.22, 0.68, 0.36));
        // The crop rectangle starts at (0.47, 0.17) and is 0.24 wide and 0.22 high, so it reaches
        // x 0.71 and y 0.39 and encloses the circle drawn just above.
        var sd = a.Detail(f[0], new Rechteck(0.47, 0.17, 0.24, 0.22), "Eingedrückte Kante, Klebeband eingerissen");
        a.Zu(sch, sd, "schadendetail", sd.Kurztext);
        a.Zu(sch, f[1], "innenverpackung", "Originalverpackung beim Öffnen: Gerät in der Schaumstoffeinlage, ohne sichtbaren Schaden");
        return a.Fertig();
    }

    /// <summary>
    /// Returns case in which both photos come from one source picture, each with the same
    /// type-plate text placed on it.
    /// </summary>
    private static (ProjektAblage, Projekt) RetoureAkkuschrauber(string ordner)
    {
        var a = new Aufbau(ordner, "retoure", "RT-2026-052",
            "Retoure Akkuschrauber AS-18 (fiktiv)", "RMA-0052 (Muster)", Datum(11, 9),
            Grosshandel, Musterkunde, "Retourenannahme, Musterring 5 (fiktiv)", "A. Beispiel");
        // The positional false is the kennzeichen flag used by name elsewhere; in the second photo
        // the trailing rectangle fills the following parameter, which is the ausschnitt slot in
        // the named call above.
        var f = a.Fotos(
            new Foto("RT052_1.jpg", "13:20", Echtfotos.MitSchild("handel/akkuschrauber-18v",
                new Rechteck(0.396, 0.138, 0.104, 0.116), "Akkuschrauber (Muster) | Typ AS-18 | SN 0000-TEST-1804 | 18 V DC", false).Bild),
            new Foto("RT052_2.jpg", "13:22", Echtfotos.MitSchild("handel/akkuschrauber-18v",
                new Rechteck(0.320, 0.279, 0.347, 0.414), "Akkuschrauber (Muster) | Typ AS-18 | SN 0000-TEST-1804 | 18 V DC", false,
                new Rechteck(0.30, 0.06, 0.30, 0.28)).Bild));
        // kundenangabe holds the customer's claim and zustand_bei_eingang holds the receiver's own
        // observation; the crop caption below repeats the claim in brackets.
        var pos = a.Punkt("Akkuschrauber AS-18 mit Akku", [
            ("retourennummer", "RMA-0052 (Muster)"),
            ("artikelvariante", "Akkuschrauber AS-18, Set mit einem Akku 18 V (Muster-Nr. AS-18-S1)"),
            ("kundenangabe", "Laut Retourenschein: Der Akku lädt nicht, das Gerät ist nach zwei Wochen nicht mehr nutzbar."),
            ("zustand_bei_eingang", "Eigene Beobachtung: Gehäuse und Akku ohne sichtbare Risse, ein Bit steckt im Bohrfutter. Der Akku hat keine Ladeanzeige; Ladezustand und Ladefunktion nicht geprüft, weil das Ladegerät fehlt."),
            ("fehlendes_zubehor", "Ladegerät, Bithalter"),
            ("nachster_schritt", "Akku mit dem Werkstattladegerät laden und die Ladefunktion prüfen; danach über die Gutschrift entscheiden.")]);
        a.Zu(pos, f[0], "gesamtansicht", "Gerät bei Eingang, Akku eingesetzt");
        a.Zu(pos, f[1], "seriennummer", "Typenschild mit Seriennummer");
        // The crop is taken from f[0], the overall view, and not from the type-plate photo f[1].
        var bst = a.Detail(f[0], new Rechteck(0.27, 0.62, 0.38, 0.205), "Akku eingesetzt, ohne Ladeanzeige (Kundenangabe: lädt nicht)");
        a.Zu(pos, bst, "beanstandete_stelle", bst.Kurztext);
        return a.Fertig();
    }

    /// <summary>
    /// Returns case with one full photo and one section of the same source, marked with two
    /// circles.
    /// </summary>
    private static (ProjektAblage, Projekt) RetoureMessgeraet(string ordner)
    {
        var a = new Aufbau(ordner, "retoure", "RT-2026-058",
            "Retoure Messgerät MG-7 (fiktiv)", "RMA-0058 (Muster)", Datum(11, 30),
            Grosshandel, Elektro, "Retourenannahme, Musterring 5 (fiktiv)", "A. Beispiel");
        var f = a.Fotos(new Foto("RT058_1.jpg", "09:40", Echtfotos.Foto("handel/multimeter-sichtfenster")),
            new Foto("RT058_2.jpg", "09:42", Echtfotos.Foto("handel/multimeter-sichtfenster",
                new Rechteck(0.36, 0.195, 0.34, 0.135))));
        var pos = a.Punkt("Messgerät MG-7 ohne Messleitungen", [
            ("retourennummer", "RMA-0058 (Muster)"),
            ("artikelvariante", "Digitalmultimeter MG-7 mit Schutzhülle (Muster-Nr. MG-7)"),
            ("kundenangabe", "Laut Kunde ist das Sichtfenster der Anzeige nach wenigen Tagen zerkratzt; das Gerät sei nur in der Tasche transportiert worden."),
            ("zustand_bei_eingang", "Eigene Beobachtung: Sichtfenster mit mehreren feinen Kratzern über die ganze Breite; Gehäuse und Schutzhülle ohne Risse. Gerät bei Eingang ausgeschaltet, Messfunktion nicht geprüft. Woher die Kratzer stammen, ist nicht feststellbar."),
            ("fehlendes_zubehor", "Messleitungen, Tasche, Anleitung"),
            ("nachster_schritt", "Sichtfenster mit einem Neugerät vergleichen und dem Kunden einen Kostenvoranschlag für den Tausch senden.")]);
        a.Zu(pos, f[0], "gesamtansicht", "Gerät bei Eingang, ohne Messleitungen");
        // The caption's "(Kreise)" relies on the two circles drawn on f[1] on the next line.
        a.Zu(pos, f[1], "beanstandete_stelle", "Sichtfenster mit feinen Kratzern (Kreise), der helle Streifen ist eine Spiegelung");
        Markiere(f[1], Kreis(0.04, 0.06, 0.28, 0.74), Kreis(0.58, 0.06, 0.96, 0.74));
        return a.Fertig();
    }

    /// <summary>
    /// Outbound-packing case with four photos, numbered markers and a partial blackout of the
    /// shipping label.
    /// </summary>
    private static (ProjektAblage, Projekt) VerpackungErsatzteile(string ordner)
    {
        var a = new Aufbau(ordner, "verpackung", "KV-2026-088",
            "Versand Ersatzteile an Kunden (fiktiv)", "AU-0588 (Muster)", Datum(11, 26),
            Grosshandel, Musterkunde, "Versand, Packtisch 3, Musterring 5 (fiktiv)", "L. Muster");
        // For the two bag photos the rectangle is discarded because nothing on them is blackened;
        // both carry the same parts text.
        var (inh, _) = Echtfotos.MitSchild("handel/bausatz-beutel",
            new Rechteck(0.688, 0.500, 0.098, 0.178), "ET-0034 | Gehäuse | 1 Satz");
        var (pol, _) = Echtfotos.MitSchild("handel/bausatz-luftpolster",
            new Rechteck(0.483, 0.243, 0.078, 0.188), "ET-0034 | Gehäuse | 1 Satz");
        // etikettBereich is reused below to place the blackout on this label.
        var (etikett, etikettBereich) = Echtfotos.MitSchild("handel/versandbeutel-etikett",
            new Rechteck(0.343, 0.098, 0.390, 0.470),
            "Versandetikett 1/1 | Musterkunde GmbH (fiktiv) | Musterallee 3 | 00000 Musterstadt | Sendung 0000 0000 00 | Von: Großhandel Muster");
        // f[3] is the label photo, which the blackout below targets by index, so inserting a photo
        // before it would shift the blackout onto another picture.
        var f = a.Fotos(
            new Foto("KV088_1.jpg", "14:02", Echtfotos.Foto("handel/bausatz-inhalt")),
            new Foto("KV088_2.jpg", "14:05", inh),
            new Foto("KV088_3.jpg", "14:07", pol),
            new Foto("KV088_4.jpg", "14:09", etikett));
        // The horizontal extent comes from etikettBereich, but the vertical band is set here: y 0.175 to
        // 0.430, inside the stamped rectangle's 0.098–0.568. Only that band of the label is
        // covered.
        a.Schwaerze(f[3], new Rechteck(etikettBereich.X, 0.175, etikettBereich.B, 0.255));
        // artikel_und_mengen lists four items, ET-0031 to ET-0034, the same four that the numbered
        // markers on f[0] point to.
        var pak = a.Punkt("Versandbeutel 1/1 zu Auftrag AU-0588", [
            ("auftragsbezug", "AU-0588 (Muster), Lieferschein LS-0588"),
            ("packstuck", "Versandbeutel 1/1, rund 18 × 15 cm (am Maßstab abgelesen), 0,3 kg"),
            ("artikel_und_mengen", "ET-0031 Steuerplatine mit Anzeige (1), ET-0032 Batteriehalter 9 V mit Kabel (1), ET-0033 Schraubensatz mit Abstandshaltern (1 Beutel), ET-0034 Gehäuseteile (1 Satz)"),
            ("zeitpunkt_verschluss", "26.11.2026, 14:08 Uhr"),
            ("bearbeitung", "L. Muster, Packtisch 3; Inhalt gegen den Lieferschein gezählt")]);
        // The numbered list in this text matches the numbers passed to Marke on the next line: 1
        // Steuerplatine, 2 Batteriehalter, 3 Schraubensatz, 4 Gehäuseteile.
        a.Zu(pak, f[0], "offenes_packstuck", "Inhalt vor dem Verpacken, gegen den Lieferschein gezählt",
            "1 Steuerplatine, 2 Batteriehalter, 3 Schraubensatz, 4 Gehäuseteile.");
        // Each Marke takes an x and y position and a number, so changing a number here requires
        // changing the caption text above as well.
        Markiere(f[0], Marke(0.30, 0.55, 1), Marke(0.20, 0.23, 2), Marke(0.56, 0.38, 3), Marke(0.80, 0.30, 4));
        a.Zu(pak, f[1], "offenes_packstuck", "Platine im Antistatikbeutel, Gehäuseteile und Schrauben im Druckverschlussbeutel");
        a.Zu(pak, f[2], "polsterung", "Beide Beutel in Luftpolsterfolie gewickelt");
        // The note about blackened recipient and code depends on the Schwaerze call on f[3] above.
        a.Zu(pak, f[3], "verschlossenes_packstuck", "Versandbeutel verschlossen, Etikett aufgeklebt",
            "Empfänger und Sendungscode sind in der Ausgabe geschwärzt.");
        return a.Fertig();
    }

    /// <summary>
    /// Outbound-packing case for an instrument sent for calibration, with a hand-set blackout over
    /// the label.
    /// </summary>
    private static (ProjektAblage, Projekt) VerpackungKalibrierung(string ordner)
    {
        var a = new Aufbau(ordner, "verpackung", "KV-2026-091",
            "Versand Messgerät zur Kalibrierung (fiktiv)", "AU-0591 (Muster)", Datum(12, 7),
            Elektro, "Elektro Beispiel GmbH, Prüfmittelverwaltung (fiktiv)",
            "Lager, Musterring 5 (fiktiv)", "S. Beispiel");
        // The returned rectangle is discarded; the blackout below is written out by hand instead.
        var (etikett, _) = Echtfotos.MitSchild("handel/versandkarton-etikett",
            new Rechteck(0.278, 0.348, 0.166, 0.058), "Kalibrierlabor Muster (fiktiv) | Beispielweg 2");
        var f = a.Fotos(
            new Foto("KV091_1.jpg", "11:30", Echtfotos.Foto("handel/multimeter-vor-versand")),
            new Foto("KV091_2.jpg", "11:33", Echtfotos.Foto("handel/versandkarton-holzwolle", new Rechteck(0, 0.07, 1, 0.93))),
            new Foto("KV091_3.jpg", "11:38", etikett));
        // This covers x 0.272 to 0.587 and y 0.338 to 0.416, which encloses the text rectangle
        // from MitSchild (x 0.278 to 0.444, y 0.348 to 0.406) with a small margin on each side; if
        // the label is moved, these numbers must be moved too.
        a.Schwaerze(f[2], new Rechteck(0.272, 0.338, 0.315, 0.078));
        var pak = a.Punkt("Paket 1/1: Messgerät MG-7, Prüfmittel PM-0031", [
            ("auftragsbezug", "AU-0591 (Muster), Kalibrierauftrag KA-0091"),
            ("packstuck", "Paket 1/1, Karton 30 × 20 × 20 cm, 1,2 kg"),
            ("artikel_und_mengen", "Digitalmultimeter MG-7 ohne Messleitungen (1), Kalibrierauftrag (1 Blatt)"),
            ("zeitpunkt_verschluss", "07.12.2026, 11:37 Uhr"),
            ("bearbeitung", "S. Beispiel; das Gerät wurde vor dem Einpacken nicht geprüft, die Messleitungen bleiben im Haus")]);
        a.Zu(pak, f[0], "offenes_packstuck", "Inhalt vor dem Einpacken: Messgerät, ausgeschaltet");
        a.Zu(pak, f[1], "polsterung", "Versandkarton mit Holzwolle gepolstert");
        // This claim about the output holds only as long as the blackout on f[2] above stays in
        // place.
        a.Zu(pak, f[2], "verschlossenes_packstuck", "Karton zugeklebt, Versandetikett auf dem Deckel geschwärzt",
            "Empfänger und Sendungscode sind in der Ausgabe geschwärzt.");
        return a.Fertig();
    }
}
