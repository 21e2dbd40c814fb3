/*
 * Builds the shared fixtures for the core tests: a template, a project created from it with its
 * own report fields, and a fully filled original picture.
 */
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.Tests.Kern;

/// <summary>Eine kleine Vorlage mit eigenem Katalog, damit die Tests ohne den eingebetteten Katalog auskommen.</summary>
internal static class Testprojekt
{
    /// <summary>
    /// The choice field defaults to "gut", so every new point already has a valid zustand, while
    /// the integer field menge starts empty.
    /// </summary>
    public static Vorlage Vorlage() => new("test", "Bau", "Testvorlage", "Prüfen", Layout.Punkt,
        [
            new Feld("zustand", "Zustand", Werttyp.Auswahl, true) { Werte = ["gut", "schlecht"], Vorgabe = "gut" },
            new Feld("menge", "Menge", Werttyp.Ganzzahl, false),
        ],
        [new Bildrolle("uebersicht", "Übersicht", 1, false), new Bildrolle("detail", "Detail", 0, true)],
        "Sind alle Stellen fotografiert?");

    /// <summary>
    /// Only titel is required, so a new project lacks one report value until titel is set; firma
    /// and aufnahmetag carry defaults.
    /// </summary>
    public static Projekt Neu() => Projekt.Neu(Vorlage(), new VorlagenKatalog
    {
        SchemaVersion = "0.1",
        Berichtsfelder =
        [
            new Feld("titel", "Titel", Werttyp.Text, true),
            new Feld("version", "Version", Werttyp.Ganzzahl, false),
            new Feld("aufnahmetag", "Aufnahmetag", Werttyp.Datum, false) { Vorgabe = "2026-01-02" },
            new Feld("firma", "Firma", Werttyp.Text, false) { Vorgabe = "Muster GmbH" },
        ],
        Layouts = new Dictionary<Layout, string> { [Layout.Punkt] = "Ein Punkt je Seite" },
        Vorlagen = [],
        Hinweise = [],
        Pruefwert = "abc",
    });

    /// <summary>
    /// Every property, including a masked region, is set to a non-default value, so the storage
    /// round trip can compare each of them.
    /// </summary>
    public static Original Original() => new()
    {
        Sha256 = "ab12", Dateiname = "a.jpg", Datei = "originale/a.jpg", Groesse = 10, Breite = 400, Hoehe = 300,
        ExifOrientierung = 6, Kamerazeit = new DateTime(2026, 1, 2, 8, 30, 0), KamerazeitVersatz = "+01:00",
        Kamera = "Kamera X", HatOrtsdaten = true, Importzeit = DateTimeOffset.Now, Quellpfad = "/q/a.jpg", Format = "JPEG",
        Schwaerzungen = [new Schwaerzung(Guid.NewGuid(), new Rechteck(0.1, 0.1, 0.2, 0.2))],
    };
}
