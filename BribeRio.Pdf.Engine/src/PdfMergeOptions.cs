using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine;

/// <summary>Import policy used when a <see cref="PdfDocument"/> source is appended element by element.</summary>
public sealed record PdfMergeOptions
{
    /// <summary>Copy page contents only, without merging outlines or other catalogue data structures.</summary>
    public bool PagesOnly { get; init; }

    /// <summary>
    /// Like PagesOnly, this is false unless set in an initializer.
    /// </summary>
    public bool KeepOutlines { get; init; }
}
