/*
 * Tests new projects built from templates. The first test creates a project for a catalog template
 * and for a user copy, stores it with ProjektAblage and reopens the database. It expects the
 * template, its Stand, the report fields and the layout description to come back unchanged. The
 * second fills a project step by step until Vollstaendigkeit reports no gaps.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;
using BribeRio.FotoReport.Kern.Vorlagen;
using Xunit;

namespace BribeRio.Tests.Katalog;

public sealed class NeuerBerichtTests : IDisposable
{
    private readonly string _ordner = Directory.CreateTempSubdirectory("katalog").FullName;

    public void Dispose() => Directory.Delete(_ordner, true);

    [Fact]
    public void NeuerBerichtBehaeltVorlageUndStandUeberSpeichernUndOeffnen()
    {
        var katalog = VorlagenKatalog.Standard;
        var eigene = EigeneVorlagen.KopieVon(katalog.Hole("haltung"));
        // A catalog template must carry the catalog's Stand, and a user copy must carry the value
        // from EigeneVorlagen.Stand.
        foreach (var (vorlage, stand) in new[] { (katalog.Hole("kanalreinigung"), katalog.Stand), (eigene, EigeneVorlagen.Stand(eigene)) })
        {
            var ordner = Path.Combine(_ordner, vorlage.Id);
            ProjektAblage.Anlegen(ordner, Projekt.Neu(vorlage, katalog));

            // Only the reopened project is checked, so the first tuple element is discarded.
            var (_, q) = ProjektAblage.Oeffnen(Path.Combine(ordner, ProjektAblage.Datenbankname));

            // A new project starts with the report value version set to 1.
            Assert.Equal((vorlage.Id, vorlage.Name, vorlage.Layout, vorlage.Eigene, stand, "1"),
                (q.Vorlage.Id, q.Vorlage.Name, q.Vorlage.Layout, q.Vorlage.Eigene, q.VorlagenStand, q.Berichtswert("version")));
            Assert.Equal(vorlage.Felder, q.Vorlage.Felder);
            Assert.Equal(vorlage.Rollen, q.Vorlage.Rollen);
            Assert.Equal(katalog.Berichtsfelder, q.Berichtsfelder);
            Assert.Equal(katalog.Layouts[vorlage.Layout], q.LayoutBeschreibung);
        }
    }

    [Fact]
    public void VollstaendigkeitNenntFehlendeAngabenUndFotosBisAllesGefuelltIst()
    {
        var p = Projekt.Neu(VorlagenKatalog.Standard.Hole("kanalreinigung"));
        var punkt = p.NeuerPunkt("Haltung H 1");

        var luecken = Vollstaendigkeit.Pruefe(p).Luecken;
        // Within each kind the gaps must follow the order listed here, and the Abschlussfrage gap
        // must come last.
        Assert.Equal(["berichtsnummer", "titel", "aufnahmetag", "bearbeiter"], Schluessel(luecken, LueckenArt.Berichtsfeld));
        Assert.Equal(["haltung", "startschacht", "endschacht", "stationierungsnullpunkt", "fahrtrichtung", "station_in_m", "ausgefuhrte_arbeit"],
            Schluessel(luecken, LueckenArt.Punktfeld));
        // Missing photo roles are reported by their text, one per role.
        Assert.Equal(["Vorher fehlt", "Nachher fehlt"], luecken.Where(l => l.Art == LueckenArt.Bildrolle).Select(l => l.Text));
        Assert.Equal(LueckenArt.Abschlussfrage, luecken[^1].Art);

        foreach (var (s, w) in new[] { ("berichtsnummer", "FR-1"), ("titel", "Kanal"), ("aufnahmetag", "2026-12-03"), ("bearbeiter", "M. Muster") })
            p.SetzeBerichtswert(s, w);
        foreach (var (s, w) in new[] { ("haltung", "H 1"), ("startschacht", "S 1"), ("endschacht", "S 2"), ("stationierungsnullpunkt", "Schachtmitte S 1"),
                     ("fahrtrichtung", "In Fließrichtung"), ("station_in_m", "12.5"), ("ausgefuhrte_arbeit", "Gespült") })
            punkt.SetzeWert(s, w);
        // Fotos ohne Bilddatei: die Prüfung braucht nur Original und Zuordnung.
        var original = new Original();
        p.Originale.Add(original);
        punkt.Zuordnungen.Add(new Zuordnung(p.NeuesBild(original).Id, "vorher"));
        punkt.Zuordnungen.Add(new Zuordnung(p.NeuesBild(original).Id, "nachher"));
        // Confirming the Abschlussfrage removes the last remaining gap.
        p.AbschlussfrageBestaetigt = true;

        Assert.Empty(Vollstaendigkeit.Pruefe(p).Luecken);
    }

    /// <summary>
    /// Returns the keys of the gaps of one kind, in order.
    /// </summary>
    private static IEnumerable<string> Schluessel(IEnumerable<Luecke> luecken, LueckenArt art)
        => luecken.Where(l => l.Art == art).Select(l => l.Schluessel);
}
