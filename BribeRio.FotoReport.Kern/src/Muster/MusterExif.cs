namespace BribeRio.FotoReport.Kern.Muster;

/// <summary>
/// Muster-Bildmetadaten (EXIF) für Programmtests: Aufnahmezeit, Zeitversatz, Orientierung, Ortsdaten und Kamera.
/// </summary>
/// <remarks>
/// SAFe #2916992 · SDD-027
/// </remarks>
public sealed record MusterExif(
    DateTime? Aufnahme = null,
    string? Versatz = null,
    int Orientierung = 1,
    bool MitOrtsdaten = false,
    string Kamera = "Musterkamera MK-1");
