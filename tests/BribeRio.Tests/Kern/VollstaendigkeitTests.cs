/*
 * Checks the completeness report: which gaps Vollstaendigkeit and Freigabe find in a project, in
 * which order, and how they read. It also checks which points each kind of output includes.
 * Freigabe.Pruefe judges the project as it would go out for the given order, so unreleased
 * pictures drop out. Vollstaendigkeit.Pruefe still counts them.
 */
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Pruefung;
using Xunit;

namespace BribeRio.Tests.Kern;

public sealed class VollstaendigkeitTests
{
    /// <summary>
    /// Builds an order for the e-mail profile with an empty company profile; the Guids select the
    /// points for an Auszug.
    /// </summary>
    private static Berichtsauftrag Auftrag(AusgabeArt art, params Guid[] auswahl)
        => new(art, Ausgabeprofil.EMail, new Firmenprofil(), auswahl);

    [Fact]
    public void VollstaendigerBerichtHatKeineLuecke()
    {
        var p = Testprojekt.Neu();
        p.SetzeBerichtswert("titel", "Keller");
        var o = Testprojekt.Original();
        p.Originale.Add(o);
        var punkt = p.NeuerPunkt("Schacht");
        // Each role gets a fresh picture of the same original; together with titel and the
        // confirmed question, this closes every gap.
        punkt.Zuordnungen.Add(new Zuordnung(p.NeuesBild(o).Id, "uebersicht"));
        punkt.Zuordnungen.Add(new Zuordnung(p.NeuesBild(o).Id, "detail"));
        p.AbschlussfrageBestaetigt = true;

        var ergebnis = Freigabe.Pruefe(p, null, Auftrag(AusgabeArt.Kunde));

        // The failure message lists the gaps, so a failing run shows what was missing.
        Assert.True(ergebnis.Vollstaendig, string.Join("; ", ergebnis.Luecken.Select(l => l.Volltext)));
        Assert.Equal("Vollständig", ergebnis.Kurztext);
    }

    [Fact]
    public void LueckenWerdenJeArtGemeldet()
    {
        var p = Testprojekt.Neu();
        // A new project lacks the required titel, has no point and has not confirmed the closing
        // question.
        Assert.Equal([LueckenArt.Berichtsfeld, LueckenArt.KeinPunkt, LueckenArt.Abschlussfrage],
            Vollstaendigkeit.Pruefe(p).Luecken.Select(l => l.Art));

        var o = Testprojekt.Original();
        p.Originale.Add(o);
        var punkt = p.NeuerPunkt("A");
        punkt.SetzeWert("menge", "1,5");
        punkt.SetzeWert("zustand", "mittel");
        var uebersicht = p.NeuesBild(o);
        uebersicht.Freigegeben = false;
        punkt.Zuordnungen.Add(new Zuordnung(uebersicht.Id, "uebersicht"));
        // Ein ausgeblendetes Detail lässt den Detailrahmen der Übersicht verwaisen.
        p.NeuesDetail(uebersicht, new Rechteck(0.2, 0.2, 0.3, 0.3)).Ausgeblendet = true;
        punkt.SetzeFehlGrund("detail", "nicht erreichbar");
        // A picture from an original that was never added to the project produces the
        // OriginalFehlt gap.
        var fremd = p.NeuesBild(new Original());
        punkt.Zuordnungen.Add(new Zuordnung(fremd.Id, "nebenbei"));

        var intern = Vollstaendigkeit.Pruefe(p, [punkt]);
        // The order, traced: titel missing, menge "1,5" not an integer, zustand "mittel" not in
        // the list, detail missing, the frame left without its hidden detail, the foreign
        // original, and the unconfirmed question.
        Assert.Equal([LueckenArt.Berichtsfeld, LueckenArt.UngueltigerWert, LueckenArt.UngueltigerWert,
            LueckenArt.Bildrolle, LueckenArt.VerwaisteMarkierung, LueckenArt.OriginalFehlt, LueckenArt.Abschlussfrage],
            intern.Luecken.Select(l => l.Art));
        Assert.Equal("P-01 · Detail fehlt (Grund: nicht erreichbar)", intern.Luecken[3].Volltext);
        // Only the missing detail carries a reason, so one gap counts as justified.
        Assert.Equal(1, intern.Begruendete);

        // Nach außen zählt das nicht freigegebene Übersichtsbild nicht.
        var extern_ = Freigabe.Pruefe(p, null, Auftrag(AusgabeArt.Kunde));
        Assert.Equal("Übersicht fehlt", Assert.Single(extern_.Von(punkt.Id), l => l.Art == LueckenArt.Bildrolle && l.Schluessel == "uebersicht").Text);
    }

    [Fact]
    public void PunkteFuerRichtetSichNachDerAusgabeart()
    {
        var p = Testprojekt.Neu();
        var a = p.NeuerPunkt("A");
        var b = p.NeuerPunkt("B");
        var c = p.NeuerPunkt("C");
        b.Freigegeben = false;

        // Intern keeps all points and Kunde drops the unreleased B. Auszug keeps only chosen
        // points that are also released, so choosing B and C yields C alone, and an Auszug with no
        // choice is empty.
        Assert.Equal([a, b, c], Freigabe.PunkteFuer(p, Auftrag(AusgabeArt.Intern)));
        Assert.Equal([a, c], Freigabe.PunkteFuer(p, Auftrag(AusgabeArt.Kunde)));
        Assert.Equal([c], Freigabe.PunkteFuer(p, Auftrag(AusgabeArt.Auszug, b.Id, c.Id)));
        Assert.Empty(Freigabe.PunkteFuer(p, new Berichtsauftrag(AusgabeArt.Auszug, Ausgabeprofil.EMail, new Firmenprofil())));
    }
}
