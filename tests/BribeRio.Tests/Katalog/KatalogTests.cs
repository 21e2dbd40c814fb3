/*
 * Checks the built-in template catalog and the rules of VorlagenKatalog.Lesen. The first test pins
 * counts, areas, layouts and the Stand string, and requires every shipped template to pass Pruefe
 * as a user copy. The second builds minimal catalog JSON and expects a FormatException for each
 * broken variant.
 */
using BribeRio.FotoReport.Kern.Vorlagen;
using Xunit;

namespace BribeRio.Tests.Katalog;

public sealed class KatalogTests
{
    [Fact]
    public void StandardkatalogLaedtMitKernvorlagenBereichenUndLayouts()
    {
        var k = VorlagenKatalog.Standard;

        Assert.Equal(32, k.Vorlagen.Count);
        Assert.All(VorlagenKatalog.Kernvorlagen, id => Assert.Equal(id, k.Hole(id).Id));
        Assert.Null(k.Finde("Einsatz"));
        Assert.Throws<KeyNotFoundException>(() => k.Hole("unbekannt"));
        // Bereiche must keep exactly this order.
        Assert.Equal(["Service", "Handel und Logistik", "Bau und Immobilie", "Kanalservice", "Betrieb und Außendienst"], k.Bereiche);
        Assert.Equal(Enum.GetValues<Layout>(), k.Layouts.Keys.Order());
        // Stand is 0.1, a middle dot and the Pruefwert, which must be eight lowercase hex digits.
        Assert.Equal("0.1 · " + k.Pruefwert, k.Stand);
        Assert.Matches("^[0-9a-f]{8}$", k.Pruefwert);
        Assert.All(EigeneVorlagen.FesteBerichtsfelder, s => Assert.Contains(k.Berichtsfelder, f => f.Schluessel == s));
        Assert.Contains(k.Vorlagen, v => v.Felder.Any(f => f.Bezeichnung == "Seriennummer"));
        // Jede mitgelieferte Vorlage muss sich als eigene Kopie speichern lassen.
        Assert.All(k.Vorlagen, v => Assert.Empty(EigeneVorlagen.Pruefe(EigeneVorlagen.KopieVon(v)).Fehler));
    }

    [Fact]
    public void LesenWeistFehlerhafteKatalogeAb()
    {
        const string rolle = """{"key":"r","label":"R","minForComplete":0,"requiredOrReasonIfUnavailable":false}""";
        // In $$ raw strings {{…}} marks interpolation, so the single JSON braces need no escaping.
        static string Katalog(string vorlagen, string schema = "0.1") =>
            $$"""{"schemaVersion":"{{schema}}","layouts":{"punkt":"P"},"commonReportFields":[],"templates":[{{vorlagen}}]}""";
        static string Vorlage(string layout = "punkt", string felder = "", string rollen = rolle) =>
            $$"""{"id":"a","group":"G","name":"N","purpose":"","layout":"{{layout}}","fields":[{{felder}}],"photoRoles":[{{rollen}}],"reviewQuestion":"F?"}""";

        var json = Katalog(Vorlage());
        Assert.Equal("a", Assert.Single(VorlagenKatalog.Lesen(json).Vorlagen).Id);
        // Der Prüfwert hängt nicht an den Zeilenenden.
        Assert.Equal(VorlagenKatalog.Lesen(json + "\n").Pruefwert, VorlagenKatalog.Lesen(json + "\r\n").Pruefwert);
        // In order, the variants are an unsupported schemaVersion, two templates with the same id,
        // a layout missing from layouts, no photo roles, a repeated role, and a field whose
        // valueType is choice.
        Assert.All(new[]
        {
            Katalog(Vorlage(), "0.2"),
            Katalog(Vorlage() + "," + Vorlage()),
            Katalog(Vorlage(layout: "plan")),
            Katalog(Vorlage(rollen: "")),
            Katalog(Vorlage(rollen: rolle + "," + rolle)),
            Katalog(Vorlage(felder: """{"key":"f","label":"F","valueType":"choice","requiredForComplete":false}""")),
        }, falsch => Assert.Throws<FormatException>(() => VorlagenKatalog.Lesen(falsch)));
    }
}
