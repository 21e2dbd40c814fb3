/*
 * Checks the built-in sample data: the gallery of template examples against the standard
 * catalogue, and the embedded photos against their list of sources.
 */
using BribeRio.FotoReport.Kern.Muster;
using BribeRio.FotoReport.Kern.Vorlagen;
using Xunit;

namespace BribeRio.Tests.Muster;

public sealed class MusterTests
{
    [Fact]
    public void GalerieListetSiebzigBeispieleZuVorlagenDesKatalogs()
    {
        var alle = Vorlagenbeispiele.Alle;
        Assert.Equal(70, alle.Count);
        Assert.Equal(alle.Count, alle.Select(b => b.Id).Distinct().Count());
        Assert.All(alle, b => Assert.NotNull(VorlagenKatalog.Standard.Finde(b.VorlageId)));
        // In der Reihenfolge des Katalogs, und Fuer liefert genau die Beispiele einer Vorlage.
        var rang = VorlagenKatalog.Standard.Vorlagen.Select(v => v.Id).ToList();
        // OrderBy is stable, so this equality holds only if the examples already follow the
        // catalogue order.
        Assert.Equal(alle.OrderBy(b => rang.IndexOf(b.VorlageId)).Select(b => b.Id), alle.Select(b => b.Id));
        Assert.Equal(alle.Where(b => b.VorlageId == "kanalreinigung"), Vorlagenbeispiele.Fuer("kanalreinigung"));
    }

    [Fact]
    public void JedesEingebetteteFotoHatQuelleUndDaten()
    {
        var dateien = Echtfotos.Dateien.ToList();
        Assert.Equal(122, dateien.Count);
        // Each file name minus its four-character extension must match the source names, which
        // come in ordinal order.
        Assert.Equal(dateien.Select(d => d[..^4]).Order(StringComparer.Ordinal), Echtfotos.Quellen.Select(q => q.Name));
        foreach (var q in Echtfotos.Quellen)
        {
            Assert.Equal(q, Echtfotos.Quelle(q.Name));
            var daten = Echtfotos.Rohdaten(q.Name);
            // The list pattern checks the first two bytes of every photo, and the same data must
            // come back whether or not the .jpg ending is given.
            Assert.True(daten is [0xFF, 0xD8, ..], q.Name);
            Assert.Equal(daten, Echtfotos.Rohdaten(q.Name + ".jpg"));
        }
        // Unknown names throw rather than returning nothing.
        Assert.Throws<ArgumentException>(() => Echtfotos.Rohdaten("bau/gibt-es-nicht"));
        Assert.Throws<ArgumentException>(() => Echtfotos.Quelle("bau/gibt-es-nicht"));
    }
}
