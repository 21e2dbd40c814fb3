/*
 * Emits content-stream operators that paint paths with either a solid colour or a gradient, and
 * draws groups at a given opacity. Solid brushes, including gradients that reduce to one colour,
 * set the colour directly inside a q/Q pair. Gradients are drawn through resources: a shading
 * clipped to the path for fills, or a pattern inside an anonymous form for general drawing. Alpha
 * adds a constant or soft-mask transparency state when the gradient stops are not all opaque.
 */
namespace BribeRio.Pdf.Engine.Internals;

internal static class PdfPainter
{
    internal static void FillPath(PdfContent content, string path, bool evenOdd, PdfBrush brush, PdfBounds bounds)
    {
        if (Solid(brush) is { } color)
        {
            content.Append("q\n");
            content.Paint(color, null);
            content.Append(path + (evenOdd ? "f*" : "f") + "\nQ\n");
            return;
        }

        var gradient = (PdfGradientBrush)brush;
        // The clip set by W or W* ends at the closing Q, so the shading cannot spill outside the
        // path.
        content.Append("q\n" + path + (evenOdd ? "W* n\n" : "W n\n"));
        Alpha(content, gradient, bounds);
        if (!gradient.Transform.IsIdentity) content.Append(gradient.Transform.Operands + " cm\n");
        var shading = content.Resources.Shading(gradient);
        content.Use("Shading", shading);
        content.Append("/" + shading.Name + " sh\nQ\n");
    }

    /// <summary>
    /// The bounds grow by the style's reach so the pattern form also covers stroke width that
    /// extends past the path.
    /// </summary>
    internal static void StrokePath(PdfContent content, string path, PdfStrokeStyle style, PdfBrush brush, PdfBounds bounds) =>
        Paint(content, brush, true, bounds.Inflate(style.Reach), target => target.Append(style.Operators + path + "S\n"));
    internal static void Paint(PdfContent content, PdfBrush brush, bool stroke, PdfBounds bounds, Action<PdfContent> draw)
    {
        if (Solid(brush) is { } color)
        {
            content.Append("q\n");
            content.Paint(stroke ? null : color, stroke ? color : null);
            draw(content);
            content.Append("Q\n");
            return;
        }
        var gradient = (PdfGradientBrush)brush;
        // The drawing is redirected into a form that is bounded by the given rectangle and sets
        // the pattern as the current colour, and the form is then placed in the outer content.
        var pattern = content.Resources.AnonymousForm(bounds, "", target =>
        {
            Alpha(target, gradient, bounds);
            var resource = target.Resources.Pattern(gradient);
            target.Use("Pattern", resource);
            target.Append(stroke ? "/Pattern CS\n/" + resource.Name + " SCN\n" : "/Pattern cs\n/" + resource.Name + " scn\n");
            draw(target);
        });
        content.Use("XObject", pattern);
        content.Append("q\n/" + pattern.Name + " Do\nQ\n");
    }
    internal static void Group(PdfContent content, double opacity, PdfMatrix pushMatrix, Action<PdfContent> draw)
    {
        // Maps the visible area back through the inverse of the pushed matrix into the group's own
        // space; without a visible area or an invertible matrix, the form is unbounded.
        var bounds = content.Visible is { } visible && pushMatrix.IsInvertible ? visible.Transform(pushMatrix.Invert()) : PdfBounds.Unbounded;
        // As a transparency group, the opacity below is applied to the composited result, not to
        // each overlapping shape separately.
        var group = content.Resources.AnonymousForm(bounds, "/Group << /Type /Group /S /Transparency >>", draw);
        var state = content.Resources.State(opacity, opacity);
        content.Use("XObject", group);
        content.Use("ExtGState", state);
        content.Append($"q\n/{state.Name} gs\n/{group.Name} Do\nQ\n");
    }
    private static void Alpha(PdfContent content, PdfGradientBrush brush, PdfBounds bounds)
    {
        var stops = brush.Normalized();
        var first = stops[0].Opacity;
        // Equal stops need only a constant alpha state; for example, stops at 0.5 and 0.5 use one
        // state, while 1 and 0.2 need a soft mask.
        if (stops.All(stop => stop.Opacity == first))
        {
            if (first >= 1) return;
            var state = content.Resources.State(first, first);
            content.Use("ExtGState", state);
            content.Append("/" + state.Name + " gs\n");
            return;
        }
        var resource = content.Resources.SoftMask(brush, bounds);
        content.Use("ExtGState", resource);
        content.Append("/" + resource.Name + " gs\n");
    }
    /// <summary>
    /// A degenerate gradient or one with a single stop is treated as solid in its end colour, so
    /// the casts to PdfGradientBrush above are only reached for real gradients.
    /// </summary>
    private static PdfColor? Solid(PdfBrush brush) => brush switch
    {
        PdfSolidBrush solid => solid.Color,
        PdfGradientBrush gradient when gradient.IsDegenerate || gradient.Stops.Count == 1 => gradient.EndColor,
        PdfGradientBrush => null,
        null => throw new ArgumentNullException(nameof(brush)),
        _ => throw new NotSupportedException("Unknown brush type.")
    };
}
