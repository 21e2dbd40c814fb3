namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>
/// Eine übernommene Originaldatei mit ihrem Fingerabdruck und den beim Import gelesenen Angaben.
/// Die Datei bleibt unverändert; nur die Schwärzungen lassen sich ändern.
/// </summary>
public sealed class Original : Beobachtbar
{
    public Guid Id { get; init; } = Guid.NewGuid();
    /// <summary>SHA-256 der Datei als Hex in Kleinbuchstaben.</summary>
    public string Sha256 { get; init; } = "";
    /// <summary>Name der Quelldatei.</summary>
    public string Dateiname { get; init; } = "";
    /// <summary>Pfad der Kopie relativ zum Projektordner.</summary>
    public string Datei { get; init; } = "";
    public long Groesse { get; init; }
    /// <summary>Pixelmaße aufrecht, also nach der EXIF-Drehung.</summary>
    public int Breite { get; init; }
    public int Hoehe { get; init; }
    public int ExifOrientierung { get; init; }
    public DateTime? Kamerazeit { get; init; }
    /// <summary>Zeitzonenversatz der Kamerazeit, etwa "+02:00", falls die Datei ihn nennt.</summary>
    public string? KamerazeitVersatz { get; init; }
    public string? Kamera { get; init; }
    public bool HatOrtsdaten { get; init; }
    public DateTimeOffset Importzeit { get; init; }
    public string Quellpfad { get; init; } = "";
    public string Format { get; init; } = "";

    private IReadOnlyList<Schwaerzung> _schwaerzungen = [];
    public IReadOnlyList<Schwaerzung> Schwaerzungen { get => _schwaerzungen; set => Setze(ref _schwaerzungen, value); }
}
