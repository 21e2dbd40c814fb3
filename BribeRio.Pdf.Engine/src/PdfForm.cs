using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine;

/// <summary>An immutable form XObject authored in a separate space and reusable on every page.</summary>
public sealed class PdfForm
{
    /// <summary>
    /// Nothing is checked here. FromPage takes the page's size as it is, and only Create enforces
    /// positive sizes.
    /// </summary>
    private PdfForm(double width, double height)
    {
        Width = width;
        Height = height;
        Canvas = new PdfCanvas();
    }

    public double Width { get; }

    public double Height { get; }

    public PdfCanvas Canvas { get; }

    public static PdfForm Create(double width, double height)
    {
        PdfSyntax.Positive(width, nameof(width));
        PdfSyntax.Positive(height, nameof(height));
        return new PdfForm(width, height);
    }

    /// <summary>Captures the effective source and all editor drawing as ordinary visible content.
    /// The visual card, annotations, widget state and form-field rendering semantics are not copied.</summary>
    public static PdfForm FromPage(PdfPage page)
    {
        ArgumentNullException.ThrowIfNull(page);
        // Both canvases are checked before the form is built.
        page.Canvas.ValidateComplete();
        page.Underlay.ValidateComplete();
        PdfForm result = new(page.Width, page.Height);
        // Layers stack bottom to top: underlay, imported source page, then editor drawing.
        if (page.Underlay.HasContent)
            result.Canvas.AppendIsolated(page.Underlay);
        if (page.Imported is { } imported)
            result.Canvas.DrawImportedPage(new ImportedPageSource(
                imported, page.VisibleBox, page.CanvasTransform().Invert()));
        if (page.Canvas.HasContent)
            result.Canvas.AppendIsolated(page.Canvas);
        return result;
    }
}

/// <summary>An imported page drawn through a clipping box and a transformation.</summary>
internal sealed record ImportedPageSource(ImportedPdfPage Page, PdfRectangle Box, PdfMatrix Matrix);
