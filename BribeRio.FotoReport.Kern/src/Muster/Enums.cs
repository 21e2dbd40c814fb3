/*
 * Declares the pattern choice lists as enums, each numbered explicitly from 0 without gaps, so
 * each type's default value is its first member. Several member names recur across types with
 * different numbers, so casting one of these enums to another by number does not keep the name.
 */
namespace BribeRio.FotoReport.Kern.Muster;

// ---------------------------------------------------------------
// Auswahllisten der Muster.
// ---------------------------------------------------------------

public enum Raumart
{
    Wohnraum = 0,
    Kueche = 1,
    Bad = 2,
    Buero = 3,
    Keller = 4,
    KellerNass = 5,
    Staenderwerk = 6,
    Trockenbau = 7
}

public enum Wandbefund
{
    /// <summary>
    /// Ohne holds 0, so an unset Wandbefund reads as no finding; Riss is 1 here, 5 in Kanalbefund
    /// and 3 in Fassadenbefund.
    /// </summary>
    Ohne = 0,
    Riss = 1,
    RissMitGipsmarke = 2,
    Feuchtefleck = 3,
    FeuchteAbgetrocknet = 4,
    Putzschaden = 5,
    Duebelloecher = 6,
    Wasserrand = 7
}

public enum Bodenbefund
{
    /// <summary>
    /// Unlike Wandbefund, Normal sits last at 11, so default(Bodenbefund) is FugenVerschmutzt, not
    /// Normal.
    /// </summary>
    FugenVerschmutzt = 0,
    FugenErneuert = 1,
    FlieseGesprungen = 2,
    WerkstattVerschmutzt = 3,
    WerkstattGereinigt = 4,
    TeppichFleck = 5,
    TeppichGereinigt = 6,
    PflasterAbgesackt = 7,
    PflasterMarkierung = 8,
    AblaufVerstopft = 9,
    AblaufFrei = 10,
    Normal = 11
}

public enum Bauteilbefund
{
    FensterDichtungLose = 0,
    FensterBeschlag = 1,
    TuerzargeBeschaedigt = 2,
    SteckdoseLose = 3,
    SteckdoseBefestigt = 4,
    ApparatAbgehaengt = 5
}

public enum Installationsart
{
    Wasserleitungen = 0,
    Elektroleitungen = 1
}

public enum Leitungsbild
{
    Tropft = 0,
    Repariert = 1,
    Neu = 2,
    Beanstandet = 3
}

public enum Ladung
{
    Saecke = 0,
    Kartons = 1,
    Fliesenkleber = 2
}

public enum Fahrzeugansicht
{
    Innenraum = 0,
    KratzerTuer = 1,
    Stossfaenger = 2,
    Uebersicht = 3
}

public enum Teilart
{
    Zahnrad = 0,
    Kugellager = 1,
    LuftfilterAlt = 2,
    LuftfilterNeu = 3,
    SchalldaempferNeu = 4
}

public enum Messgeraeteart
{
    Multimeter = 0,
    Feuchtemesser = 1
}

public enum Handgeraeteart
{
    Bohrhammer = 0,
    Akkuschrauber = 1,
    Sprengschlepper = 2
}

public enum Schachtbefund
{
    /// <summary>
    /// Ablagerung is 3 here but 0 in Kanalbefund.
    /// </summary>
    Ohne = 0,
    SteigeisenKorrodiert = 1,
    AuflageringRiss = 2,
    Ablagerung = 3
}

public enum Kanalbefund
{
    /// <summary>
    /// The zero and default member is Ablagerung; Sauber is 1.
    /// </summary>
    Ablagerung = 0,
    Sauber = 1,
    Fett = 2,
    Wurzeln = 3,
    WurzelnEntfernt = 4,
    Riss = 5,
    Anschluss = 6,
    AnschlussEinragend = 7,
    AnschlussSaniert = 8,
    Packer = 9,
    Liner = 10,
    Hindernis = 11,
    Fraeser = 12
}

public enum Paketansicht
{
    Offen = 0,
    Gepolstert = 1,
    Verschlossen = 2,
    VerschlossenBeschaedigt = 3
}

public enum Paketinhalt
{
    /// <summary>
    /// Messgeraet is 1 here but 4 in Zubehoerset, so the two cannot be matched by number.
    /// </summary>
    Ersatzteile = 0,
    Messgeraet = 1,
    Dichtungssatz = 2
}

public enum Musterart
{
    Fliese = 0,
    Putz = 1,
    Beton = 2
}

public enum SchildArt
{
    Kennzeichen = 0,
    Etikett = 1,
    Abdeckung = 2
}

public enum Wandgeraeteart
{
    Heizgeraet = 0,
    Warmwasserspeicher = 1,
    Lueftungsgeraet = 2,
    Wohnungsstation = 3
}

public enum Geraetezustand
{
    InOrdnung = 0,
    Undicht = 1,
    Beschaedigt = 2,
    Gebraucht = 3,
    Angeschlagen = 4
}

public enum Fassadenbefund
{
    /// <summary>
    /// Ohne at 0 makes no finding the default, as in Wandbefund and Schachtbefund.
    /// </summary>
    Ohne = 0,
    Graffiti = 1,
    Gereinigt = 2,
    Riss = 3,
    Sockelfeuchte = 4
}

public enum Zubehoerset
{
    Schluessel = 0,
    Werkzeugkoffer = 1,
    Messkoffer = 2,
    Fahrzeug = 3,
    Messgeraet = 4
}

public enum Schaltschrankbild
{
    /// <summary>
    /// Geschlossen is the default at 0.
    /// </summary>
    Geschlossen = 0,
    Offen = 1,
    Ausgeloest = 2,
    NeuMontiert = 3,
    UVWerkstatt = 4
}

public enum Anzeigeart
{
    Lcd = 0,
    Rollenzaehlwerk = 1,
    Tacho = 2,
    Manometer = 3
}
