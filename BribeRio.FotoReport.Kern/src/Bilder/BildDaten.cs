namespace BribeRio.FotoReport.Kern.Bilder;

/// <summary>
/// Daten eines eingelesenen Bildes: Pixelgröße wie gespeichert, Lage nach EXIF,
/// Aufnahmezeit und was die Metadaten über Kamera und Standort sagen.
/// </summary>
/// <param name="RohBreite">Pixelbreite der Datei, wie gespeichert.</param>
/// <param name="RohHoehe">Pixelhöhe der Datei, wie gespeichert.</param>
/// <param name="Orientierung">EXIF-Orientation 1–8; 1 bei fehlender Angabe.</param>
/// <param name="Kamerazeit">Aufnahmezeit, wenn erkennbar.</param>
/// <param name="Versatz">Zeitzonen-Versatz, wenn erkennbar (z. B. „+02:00").</param>
/// <param name="Kamera">Gerät (Hersteller, Modell), wenn erkennbar.</param>
/// <param name="HatOrtsdaten">Standortdaten eingebettet? (Zählung, nicht der Ort.)</param>
/// <param name="Format">JPEG oder PNG.</param>
public sealed record BildDaten(int RohBreite, int RohHoehe, int Orientierung, DateTime? Kamerazeit,
	string? Versatz, string? Kamera, bool HatOrtsdaten, string Format)
{
	/// <summary>Wird durch die Orientierung eingedreht (Orientierung ab 5)?</summary>
	public bool Gedreht => Orientierung is >= 5 and <= 8;

	/// <summary>Pixelbreite nach Anzeige-Drehung.</summary>
	public int Breite => Gedreht ? RohHoehe : RohBreite;

	/// <summary>Pixelhöhe nach Anzeige-Drehung.</summary>
	public int Hoehe => Gedreht ? RohBreite : RohHoehe;
}
