namespace BribeRio.FotoReport.Kern.Modell;

/// <summary>Ein geschwärzter Bereich des Originals; er gilt für jedes Bild aus diesem Original.</summary>
public sealed record Schwaerzung(Guid Id, Rechteck Bereich);
