/*
 * Round-trips a company profile through a folder: Speichern writes the fields and the logo, and
 * Laden reads them back. Each test gets its own temporary folder, which Dispose deletes
 * recursively.
 */
using BribeRio.FotoReport.Kern.Bericht;
using Xunit;

namespace BribeRio.Tests.Kern;

public sealed class FirmenprofilTests : IDisposable
{
    private readonly string _ordner = Directory.CreateTempSubdirectory("firma").FullName;

    public void Dispose() => Directory.Delete(_ordner, true);

    [Fact]
    public void SpeichernUndLadenBewahrenProfilUndLogo()
    {
        var profil = new Firmenprofil { Name = "Muster GmbH", Anschrift = "Weg 1", Kontakt = "0123", Fusszeile = "Fuß", Farbe = "#1E74D2", Logo = [0xFF, 0xD8, 0xFF, 0xE0] };
        profil.Speichern(_ordner);

        var geladen = Firmenprofil.Laden(_ordner);

        Assert.Equal((profil.Name, profil.Anschrift, profil.Kontakt, profil.Fusszeile, profil.Farbe),
            (geladen.Name, geladen.Anschrift, geladen.Kontakt, geladen.Fusszeile, geladen.Farbe));
        Assert.Equal(profil.Logo, geladen.Logo);
        // The logo is written beside the profile data, under a name whose extension follows its
        // content.
        Assert.True(File.Exists(Path.Combine(_ordner, "logo.jpg")));
    }

    [Fact]
    public void LogoWechselUndDefekteDatei()
    {
        new Firmenprofil { Logo = [0xFF, 0xD8, 0xFF, 0xE0] }.Speichern(_ordner);
        // Ein PNG ersetzt das JPEG; das alte darf beim Laden nicht übrig bleiben.
        new Firmenprofil { Logo = [0x89, 0x50, 0x4E, 0x47] }.Speichern(_ordner);
        // Saving a new logo leaves exactly one logo file, so the previous one is removed rather
        // than kept next to it.
        Assert.Equal(["logo.png"], Directory.GetFiles(_ordner, "logo.*").Select(Path.GetFileName));

        // Unreadable JSON makes Laden fall back to an empty name, the default colour checked below
        // and no logo, instead of throwing.
        File.WriteAllText(Path.Combine(_ordner, "firma.json"), "{ kaputt");
        var geladen = Firmenprofil.Laden(_ordner);
        Assert.Equal(("", (byte)16, (byte)35, (byte)63), (geladen.Name, geladen.FarbeRgb().R, geladen.FarbeRgb().G, geladen.FarbeRgb().B));
        Assert.Null(geladen.Logo);
    }
}
