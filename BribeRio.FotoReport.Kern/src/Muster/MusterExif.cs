namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Muster-Bildmetadaten (EXIF) für Programmtests: Aufnahmezeit, Zeitversatz, Orientierung, Ortsdaten und Kamera.
/// </summary>
public sealed record MusterExif(
    DateTime? Aufnahme = null,
    string? Versatz = null,
    int Orientierung = 1,
    bool MitOrtsdaten = false,
    string Kamera = "Musterkamera MK-1");
