namespace BribeRio.Pdf.Engine;

/// <summary>PDF/A profile requested when the document is saved.</summary>
public enum PdfConformance
{
    /// <summary>No conformance profile.</summary>
    None,
    /// <summary>PDF/A-2b.</summary>
    PdfA2B,
    /// <summary>PDF/A-3b.</summary>
    PdfA3B
}
