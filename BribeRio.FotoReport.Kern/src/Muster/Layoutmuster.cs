/*
 * Bundles the layout, project storage, project and company profile that one sample picture is
 * built from.
 */
using BribeRio.FotoReport.Kern.Ablage;
using BribeRio.FotoReport.Kern.Bericht;
using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

namespace BribeRio.FotoReport.Kern.Muster;

public sealed record Layoutmuster(
    Layout Layout,
    ProjektAblage Ablage,
    Projekt Projekt,
    Firmenprofil Firma);
