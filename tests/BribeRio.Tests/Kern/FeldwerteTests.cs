/*
 * Checks how field input moves between the entered form, the stored form and the display form for
 * each value type. It also covers validity checks, the hint for choice fields and the wording of a
 * picture's capture time. Each theory row runs a value through Normalisiere, then through
 * Normalisiere again to show that the stored form stays unchanged. IstGueltig and Anzeige then
 * work on that stored form.
 */
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;
using Xunit;

namespace BribeRio.Tests.Kern;

public sealed class FeldwerteTests
{
    [Theory]
    [InlineData(Werttyp.Datum, "2.1.2026", "2026-01-02", "02.01.2026")]
    [InlineData(Werttyp.Dezimal, "2,5", "2.5", "2,5")]
    [InlineData(Werttyp.Ganzzahl, " 42 ", "42", "42")]
    [InlineData(Werttyp.Timecode, "1:02:03", "01:02:03", "01:02:03")]
    [InlineData(Werttyp.Text, " frei ", "frei", "frei")]
    public void EingabeWirdGespeichertUndAngezeigt(Werttyp typ, string eingabe, string gespeichert, string anzeige)
    {
        Assert.Equal(gespeichert, Feldwerte.Normalisiere(typ, eingabe));
        Assert.Equal(gespeichert, Feldwerte.Normalisiere(typ, gespeichert));
        Assert.True(Feldwerte.IstGueltig(typ, gespeichert));
        Assert.Equal(anzeige, Feldwerte.Anzeige(typ, gespeichert));
    }

    [Fact]
    public void PruefungHinweisUndZeitangabe()
    {
        var auswahl = new Feld("zustand", "Zustand", Werttyp.Auswahl, true) { Werte = ["gut", "schlecht"] };
        // A required choice field still accepts the empty string; only a value outside Werte, such
        // as "mittel", fails.
        Assert.True(Feldwerte.IstGueltig(auswahl, ""));
        Assert.True(Feldwerte.IstGueltig(auswahl, "gut"));
        Assert.False(Feldwerte.IstGueltig(auswahl, "mittel"));
        Assert.Equal("einer von gut, schlecht", Feldwerte.Hinweis(auswahl));
        // Validity is judged on the stored form, so the display form of a date is rejected.
        Assert.False(Feldwerte.IstGueltig(Werttyp.Datum, "02.01.2026"));
        Assert.False(Feldwerte.IstGueltig(Werttyp.Ganzzahl, "1,5"));
        Assert.False(Feldwerte.IstGueltig(Werttyp.Timecode, "1:2"));
        // An impossible date is not rejected by Normalisiere or Anzeige: both hand the text back
        // unchanged.
        Assert.Equal("31.02.2026", Feldwerte.Normalisiere(Werttyp.Datum, "31.02.2026"));
        Assert.Equal("31.02.2026", Feldwerte.Anzeige(Werttyp.Datum, "31.02.2026"));

        var original = new Original { Kamerazeit = new DateTime(2026, 1, 2, 8, 30, 0) };
        var bild = new Bild();
        Assert.Equal("02.01.2026, 08:30 (Kamerazeit)", Feldwerte.Zeitangabe(original, bild));
        // Once a time has been entered by hand, it takes precedence over the camera time; with
        // neither, a fixed text is returned.
        bild.AufnahmezeitNachgetragen = new DateTime(2026, 1, 3, 9, 5, 0);
        Assert.Equal("03.01.2026, 09:05 (nachgetragen)", Feldwerte.Zeitangabe(original, bild));
        Assert.Equal("Aufnahmezeit unbekannt", Feldwerte.Zeitangabe(new Original(), new Bild()));
    }
}
