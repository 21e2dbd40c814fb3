/*
 * Stores a project in a folder with an SQLite database through ProjektAblage and opens it again.
 * The first test builds a project with an original, a picture, a detail cut from it, a point with
 * assignments and an output record. It saves the project and compares the reopened copy field by
 * field. The second test shows which inputs Anlegen, Oeffnen and Pfad refuse. The project folder
 * lies one level inside a fresh temporary folder, so Anlegen has to create it and Dispose removes
 * the parent.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BribeRio.Tests.Kern;

public sealed class ProjektAblageTests : IDisposable
{
    private readonly string _ordner = Path.Combine(Directory.CreateTempSubdirectory("kern").FullName, "projekt");

    public void Dispose()
    {
        Directory.Delete(Path.GetDirectoryName(_ordner)!, true);
    }

    [Fact]
    public void SpeichernUndOeffnenBewahrenDenGanzenStand()
    {
        var p = Testprojekt.Neu();
        p.SetzeBerichtswert("titel", "Keller");
        var o = Testprojekt.Original();
        p.Originale.Add(o);
        var bild = p.NeuesBild(o);
        bild.Drehung = 90;
        bild.Kurztext = "Übersicht";
        // The detail reaches past the right and bottom edges and ends up clipped. Its x of 0.5
        // plus its width of 0.8 ends at 1.3, which is cut back to 1, so the reopened detail
        // measures 0.5 by 0.5.
        var detail = p.NeuesDetail(bild, new Rechteck(0.5, 0.5, 0.8, 0.8));
        var punkt = p.NeuerPunkt("Schacht");
        punkt.Zuordnungen.Add(new Zuordnung(bild.Id, "uebersicht"));
        punkt.Zuordnungen.Add(new Zuordnung(detail.Id, "detail", Bildgroesse.Drittel));
        punkt.SetzeFehlGrund("detail", "kein Zugang");
        p.Ausgaben.Add(new AusgabeEintrag(Guid.NewGuid(), DateTimeOffset.Now, "Kunde", "E-Mail", "1", [1], "b.pdf", 123, "ff", true, 0));
        var ablage = ProjektAblage.Anlegen(_ordner, p);
        // This is changed after Anlegen, so the round trip also shows that Speichern writes later
        // changes.
        p.AbschlussfrageBestaetigt = true;
        ablage.Speichern(p);

        var (_, q) = ProjektAblage.Oeffnen(Path.Combine(_ordner, ProjektAblage.Datenbankname));

        // firma comes back with its catalogue default, while aufnahmetag comes back empty although
        // the catalogue gives it a default too.
        Assert.Equal((p.Id, "Keller", "Muster GmbH", "", "1", true),
            (q.Id, q.Titel, q.Berichtswert("firma"), q.Berichtswert("aufnahmetag"), q.Berichtswert("version"), q.AbschlussfrageBestaetigt));
        var qo = Assert.Single(q.Originale);
        Assert.Equal((o.Id, o.Kamerazeit, o.KamerazeitVersatz, o.Breite, o.ExifOrientierung, o.HatOrtsdaten, o.Importzeit),
            (qo.Id, qo.Kamerazeit, qo.KamerazeitVersatz, qo.Breite, qo.ExifOrientierung, qo.HatOrtsdaten, qo.Importzeit));
        Assert.Equal(o.Schwaerzungen, qo.Schwaerzungen);
        Assert.Equal(p.Bilder.Select(b => (b.Id, b.Nummer, b.Ausschnitt, b.Drehung, b.Kurztext, b.QuelleBildId)),
            q.Bilder.Select(b => (b.Id, b.Nummer, b.Ausschnitt, b.Drehung, b.Kurztext, b.QuelleBildId)));
        Assert.Equal(new Rechteck(0.5, 0.5, 0.5, 0.5), q.Bild(detail.Id)!.Ausschnitt);
        // NeuesDetail also puts one frame annotation on the source picture, pointing at the new
        // detail.
        var rahmen = Assert.Single(q.Bild(bild.Id)!.Anmerkungen);
        Assert.Equal(bild.Anmerkungen[0], rahmen);
        Assert.Equal(detail.Id, rahmen.ZielBildId);
        var qp = Assert.Single(q.Punkte);
        Assert.Equal(("Schacht", "gut", "kein Zugang"), (qp.Titel, qp.Wert("zustand"), qp.FehlGrund("detail")));
        Assert.Equal(punkt.Zuordnungen.Select(z => (z.BildId, z.Rolle, z.Groesse)), qp.Zuordnungen.Select(z => (z.BildId, z.Rolle, z.Groesse)));
        var ausgabe = Assert.Single(q.Ausgaben);
        Assert.Equal((p.Ausgaben[0].Id, "b.pdf", 123L, 1), (ausgabe.Id, ausgabe.Datei, ausgabe.Groesse, ausgabe.Punkte.Single()));
        // One point and two pictures were created, so the counters resume at 2 and 3.
        Assert.Equal((2, 3), (q.NaechstePunktnummer, q.NaechsteBildnummer));

        // Oeffnen verbindet das geladene Projekt, so dass Änderungen gemeldet werden.
        var meldungen = 0;
        q.Veraendert += () => meldungen++;
        q.Originale[0].Schwaerzungen = [];
        qp.Titel = "Schacht 2";
        // Each of the two changes raises Veraendert once.
        Assert.Equal(2, meldungen);
    }

    [Fact]
    public void AblageUndDetailWeisenUngueltigesAb()
    {
        var p = Testprojekt.Neu();
        var o = Testprojekt.Original();
        p.Originale.Add(o);
        // Ein Ausschnitt ganz außerhalb des Bildes wird leer und damit abgelehnt.
        Assert.Throws<ArgumentException>(() => p.NeuesDetail(p.NeuesBild(o), new Rechteck(1.2, 0, 0.3, 1)));
        var ablage = ProjektAblage.Anlegen(_ordner, p);
        // A second Anlegen into the same folder fails instead of overwriting the existing project.
        Assert.Throws<IOException>(() => ProjektAblage.Anlegen(_ordner, p));
        Assert.Throws<FileNotFoundException>(() => ProjektAblage.Oeffnen(ablage.OriginaleOrdner));
        // A stored file path that climbs out of the project folder is rejected.
        Assert.Throws<InvalidDataException>(() => ablage.Pfad(new Original { Datei = "../fremd.jpg" }));
        // Pooling is off, so disposing the connection really closes the file before Oeffnen reads
        // it and before Dispose deletes the folder.
        using (var c = new SqliteConnection($"Data Source={ablage.Datenbank};Pooling=False"))
        {
            c.Open();
            using var befehl = c.CreateCommand();
            befehl.CommandText = "UPDATE meta SET wert = '99' WHERE schluessel = 'format'";
            befehl.ExecuteNonQuery();
        }
        // An unknown format number in the meta table makes Oeffnen refuse the database.
        Assert.Throws<InvalidDataException>(() => ProjektAblage.Oeffnen(_ordner));
    }
}
