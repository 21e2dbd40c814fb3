/*
 * Tests the store of user templates inside a temporary folder that Dispose removes. The first test
 * follows a copy of a standard template through saving, loading, export, import into a second
 * store, deletion and a broken file. The second checks that Pruefe, Speichern and Lesen refuse
 * duplicate keys and a blank Abschlussfrage.
 */
using BribeRio.FotoReport.Kern.Vorlagen;
using Xunit;

namespace BribeRio.Tests.Katalog;

public sealed class EigeneVorlagenTests : IDisposable
{
    private readonly string _ordner = Directory.CreateTempSubdirectory("katalog").FullName;

    public void Dispose() => Directory.Delete(_ordner, true);

    [Fact]
    public void EigeneVorlagenSpeichernLadenLoeschenUndWeitergeben()
    {
        var quelle = VorlagenKatalog.Standard.Hole("reparatur");
        var eigene = new EigeneVorlagen(Path.Combine(_ordner, "eigene"));
        var leer = eigene.Speichern(EigeneVorlagen.Leer("Leere Probe"));
        var kopie = EigeneVorlagen.KopieVon(quelle);
        Assert.Equal(("Werkstattreparatur (eigene)", "Eigene Vorlagen", true), (kopie.Name, kopie.Bereich, kopie.Eigene));
        Assert.NotEqual(quelle.Id, kopie.Id);
        // Speichern returns the stored template, which is then saved again, and after two saves
        // Fassung must be 2.
        Assert.Equal(2, eigene.Speichern(eigene.Speichern(kopie)).Fassung);

        var geladen = eigene.Laden();
        // Laden must list the empty template first and the copy second.
        Assert.Equal([leer.Id, kopie.Id], geladen.Select(v => v.Id));
        Assert.Equal((2, quelle.Layout, quelle.Abschlussfrage), (geladen[1].Fassung, geladen[1].Layout, geladen[1].Abschlussfrage));
        Assert.Equal(quelle.Felder, geladen[1].Felder);
        Assert.Equal(quelle.Rollen, geladen[1].Rollen);

        // Weitergabe: eine schon vorhandene Kennung bekommt beim Import eine neue.
        var datei = Path.Combine(_ordner, "weitergabe" + EigeneVorlagen.Endung);
        EigeneVorlagen.Exportieren(geladen[1], datei);
        var anderer = new EigeneVorlagen(Path.Combine(_ordner, "anderer"));
        // The second argument lists identifiers already in use, so importing against the copy's
        // own identifier must give a new one and restart Fassung at 1.
        var importiert = anderer.Importieren(datei, [kopie.Id]);
        Assert.NotEqual(kopie.Id, importiert.Id);
        Assert.Equal(1, importiert.Fassung);
        Assert.Equal(quelle.Felder, importiert.Felder);
        // Without a conflict the identifier is kept, and both imports end up stored in the second
        // folder.
        Assert.Equal(kopie.Id, anderer.Importieren(datei, []).Id);
        Assert.Equal(2, anderer.Laden().Count);

        eigene.Loeschen(leer.Id);
        // A file holding only { cannot be read, so Laden skips it and reports an error message
        // that starts with its file name.
        File.WriteAllText(Path.Combine(eigene.Ordner, "kaputt" + EigeneVorlagen.Endung), "{");
        var fehler = new List<string>();
        Assert.Equal([kopie.Id], eigene.Laden(fehler).Select(v => v.Id));
        Assert.StartsWith("kaputt", Assert.Single(fehler));
        // Loeschen must leave exactly one file in the Gelöscht subfolder.
        Assert.Single(Directory.GetFiles(Path.Combine(eigene.Ordner, "Gelöscht")));
    }

    [Fact]
    public void PruefeSperrtDoppelteBezeichnungUndFehlendeAbschlussfrage()
    {
        var v = EigeneVorlagen.KopieVon(VorlagenKatalog.Standard.Hole("maengel"));
        // Each variant breaks exactly one rule, so Pruefe must report a single error for it.
        var doppeltesFeld = v with { Felder = [.. v.Felder, new Feld("ort", " raum oder bauteil", Werttyp.Text, false)] };
        var doppelteRolle = v with { Rollen = [.. v.Rollen, new Bildrolle("nah", "DETAIL", 0, false)] };
        var ohneFrage = v with { Abschlussfrage = " " };

        Assert.Contains("steht doppelt", Assert.Single(EigeneVorlagen.Pruefe(doppeltesFeld).Fehler));
        Assert.Contains("steht doppelt", Assert.Single(EigeneVorlagen.Pruefe(doppelteRolle).Fehler));
        Assert.Contains("Abschlussfrage", Assert.Single(EigeneVorlagen.Pruefe(ohneFrage).Fehler));
        Assert.Throws<InvalidOperationException>(() => new EigeneVorlagen(_ordner).Speichern(ohneFrage));
        // Lesen refuses the written form of an invalid template with a FormatException.
        Assert.Throws<FormatException>(() => EigeneVorlagen.Lesen(EigeneVorlagen.Schreiben(doppeltesFeld)));
    }
}
