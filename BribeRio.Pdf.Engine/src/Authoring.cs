/*
 * Defines the page geometry and path-building types used to author PDF content. PdfRectangle is a
 * validated box of positive size. PdfPage keeps its media and crop boxes consistent, normalizes
 * rotation and maps its two canvases' top-down content space into PDF user space. PdfPath
 * accumulates PDF path operators as text while tracking the current point, the start of the
 * current figure and a bounding box. Quadratic curves, arcs, rounded corners and ellipses are all
 * lowered to cubic Bézier segments, so the text only holds m, l, c, re and h operators.
 */
using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;
using System.Text;

namespace BribeRio.Pdf.Engine;

public readonly record struct PdfRectangle
{
    /// <summary>
    /// Rejects non-finite origins and non-positive sizes; Right and Top are derived from the stored
    /// origin and size rather than stored.
    /// </summary>
    public PdfRectangle(double x, double y, double width, double height)
    {
        PdfSyntax.Finite(x, nameof(x)); PdfSyntax.Finite(y, nameof(y));
        PdfSyntax.Positive(width, nameof(width)); PdfSyntax.Positive(height, nameof(height));
        X = x; Y = y; Width = width; Height = height;
    }

    public double X { get; }
    public double Y { get; }
    public double Width { get; }
    public double Height { get; }
    public double Right => X + Width;
    public double Top => Y + Height;
}

public sealed class PdfPage
{
    private PdfRectangle mediaBox;
    private PdfRectangle cropBox;
    /// <summary>
    /// Once set through Rotation it is a multiple of 90 in [0, 360); imported pages take the
    /// imported value as it was read.
    /// </summary>
    private int rotation;
    internal ImportedPdfPage? Imported { get; }

    /// <summary>Create a blank page with a finite, positive rectangular media box and no UserUnit scaling.</summary>
    internal PdfPage(double width, double height)
    {
        // The crop box starts equal to the media box, and MediaBox's setter uses that equality to
        // decide whether the crop box simply follows a resize.
        mediaBox = new(0, 0, width, height);
        cropBox = mediaBox;
        UserUnit = 1;
        Canvas = new();
        Underlay = new();
    }
    internal PdfPage(ImportedPdfPage imported)
    {
        Imported = imported;
        mediaBox = imported.MediaBox;
        cropBox = imported.CropBox;
        rotation = imported.Rotation;
        UserUnit = imported.UserUnit;
        // Canvases start empty; the source page stays reachable through Imported.
        Canvas = new();
        Underlay = new();
    }
    private PdfPage(PdfPage source)
    {
        // Both canvases go through ValidateComplete before anything is copied; the Imported
        // reference is shared by both pages while the canvases are cloned.
        source.Canvas.ValidateComplete();
        source.Underlay.ValidateComplete();
        Imported = source.Imported;
        mediaBox = source.mediaBox; cropBox = source.cropBox; rotation = source.rotation; UserUnit = source.UserUnit;
        Canvas = source.Canvas.Clone();
        Underlay = source.Underlay.Clone();
        AnnotationsRemoved = source.AnnotationsRemoved;
    }
    internal PdfPage Copy() => new(this);

    public PdfRectangle MediaBox
    {
        get => mediaBox;
        set
        {
            // The extra checks catch a Right or Top edge that is not finite.
            if (value.Width <= 0 || value.Height <= 0 || !double.IsFinite(value.Right) || !double.IsFinite(value.Top))
                throw new ArgumentOutOfRangeException(nameof(value), "MediaBox must have positive area.");
            var adjusted = value;
            // A crop box equal to the old media box follows the new one. Otherwise it is clipped
            // to the new box: crop (50,50,500,700) with new media (100,0,600,800) gives left 100,
            // bottom 50, right 550, top 750, so crop (100,50,450,700). If clipping leaves the size
            // unchanged, the original crop box is kept.
            if (cropBox != mediaBox)
            {
                var left = Math.Max(cropBox.X, value.X);
                var bottom = Math.Max(cropBox.Y, value.Y);
                var right = Math.Min(cropBox.Right, value.Right);
                var top = Math.Min(cropBox.Top, value.Top);
                if (right <= left || top <= bottom)
                    throw new ArgumentOutOfRangeException(nameof(value), "The CropBox would not overlap the new MediaBox.");
                adjusted = right - left == cropBox.Width && top - bottom == cropBox.Height
                    ? cropBox
                    : new PdfRectangle(left, bottom, right - left, top - bottom);
            }
            mediaBox = value;
            cropBox = adjusted;
        }
    }
    public PdfRectangle CropBox
    {
        get => cropBox;
        set
        {
            // Unlike MediaBox, this setter never clips: a crop box reaching outside the media box
            // throws.
            if (value.Width <= 0 || value.Height <= 0 || !double.IsFinite(value.Right) || !double.IsFinite(value.Top) ||
                value.X < MediaBox.X || value.Y < MediaBox.Y || value.Right > MediaBox.Right || value.Top > MediaBox.Top)
                throw new ArgumentOutOfRangeException(nameof(value), "CropBox must lie inside MediaBox and have positive area.");
            cropBox = value;
        }
    }
    public int Rotation
    {
        get => rotation;
        // Any multiple of 90, negative ones included, folds into 0, 90, 180 or 270: -90 gives (-90
        // + 360) % 360 = 270, and 450 gives 90.
        set { if (value % 90 != 0) throw new ArgumentOutOfRangeException(nameof(value)); rotation = (value % 360 + 360) % 360; }
    }
    public double UserUnit { get; }
    /// <summary>
    /// Intersection of the media and crop boxes, recomputed on each read because imported boxes are
    /// used as read rather than through the clipping setters.
    /// </summary>
    internal PdfRectangle VisibleBox => new(Math.Max(MediaBox.X, cropBox.X), Math.Max(MediaBox.Y, cropBox.Y),
        Math.Min(MediaBox.Right, cropBox.Right) - Math.Max(MediaBox.X, cropBox.X),
        Math.Min(MediaBox.Top, cropBox.Top) - Math.Max(MediaBox.Y, cropBox.Y));
    /// <summary>
    /// Displayed size: a 612 by 792 visible box rotated 90 with UserUnit 2 reports Width 1584 and
    /// Height 1224.
    /// </summary>
    public double Width => (rotation % 180 == 0 ? VisibleBox.Width : VisibleBox.Height) * UserUnit;
    public double Height => (rotation % 180 == 0 ? VisibleBox.Height : VisibleBox.Width) * UserUnit;
    internal bool AnnotationsRemoved { get; private set; }

    /// <summary>Remove annotations from this page.</summary>
    public int RemoveAnnotations()
    {
        // Only sets the flag; the imported dictionary is left untouched, and the result counts the
        // entries of its Annots array that resolve to dictionaries. Blank pages and repeat calls
        // return 0.
        if (AnnotationsRemoved || Imported is null) { AnnotationsRemoved = true; return 0; }
        AnnotationsRemoved = true;
        var reader = Imported.Document.Reader;
        return Imported.Dictionary.Entries.TryGetValue("Annots", out var value) && reader.Resolve(value) is PdfArray array
            ? array.Items.Count(item => reader.Resolve(item) is PdfDictionary) : 0;
    }

    public PdfCanvas Canvas { get; }
    public PdfCanvas Underlay { get; }
    internal PdfBounds CanvasArea => new(0, 0, Width, Height);
    /// <summary>Convert the canvas' content space (Width by Height, Y downward) to PDF user space.</summary>
    internal PdfMatrix CanvasTransform()
    {
        // Canvas units are scaled by 1/UserUnit, and the origin is pinned to the corner of the
        // visible box that a viewer shows top-left once the page rotation is applied. For rotation
        // 0, canvas point (0,0) lands on (box.X, box.Top), and y grows downward because d is
        // negative.
        var box = VisibleBox; var inverse = 1.0 / UserUnit;
        // Rotation's setter leaves only 0, 90, 180 or 270, so the default arm serves 270.
        return Rotation switch
        {
            0 => new(inverse, 0, 0, -inverse, box.X, box.Top),
            90 => new(0, inverse, inverse, 0, box.X, box.Y),
            180 => new(-inverse, 0, 0, inverse, box.Right, box.Y),
            _ => new(0, -inverse, -inverse, 0, box.Right, box.Top),
        };
    }
    /// <summary>
    /// Written as a cm operator, which concatenates this matrix onto the current transformation for
    /// the content that follows.
    /// </summary>
    internal string CanvasMatrix() => CanvasTransform().Operands + " cm\n";
}

public sealed class PdfPath
{
    /// <summary>
    /// 4(√2−1)/3 is the control-point offset, as a fraction of the radius, for a cubic Bézier
    /// approximating a quarter ellipse.
    /// </summary>
    const double Kappa = 0.5522847498307936;
    readonly StringBuilder content = new();
    /// <summary>
    /// hasPoint is set by MoveTo or AddRectangle and unlocks the drawing calls and the output.
    /// figureOpen tells AddLine and AddArc whether to continue the current figure or start a new
    /// one with MoveTo.
    /// </summary>
    bool hasPoint, figureOpen;
    /// <summary>
    /// startX and startY mark where the current figure began, so Close can return the current point
    /// there, as the h operator does.
    /// </summary>
    double currentX, currentY, startX, startY;
    /// <summary>
    /// The bounds start inverted so the first Include sets all four. Control points are included
    /// too, so Bounds covers the control polygon and can exceed the drawn curve.
    /// </summary>
    double minX = double.PositiveInfinity, minY = double.PositiveInfinity, maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;

    public PdfPath MoveTo(double x, double y)
    { Point(x, y); content.Append($"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} m\n"); hasPoint = figureOpen = true; Include(x, y); currentX = startX = x; currentY = startY = y; return this; }
    public PdfPath LineTo(double x, double y)
    {
        RequirePoint(); Point(x, y); content.Append($"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} l\n");
        figureOpen = true; Include(x, y); currentX = x; currentY = y; return this;
    }
    public PdfPath CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
    {
        RequirePoint(); Point(x1, y1); Point(x2, y2); Point(x3, y3);
        content.Append($"{PdfSyntax.Number(x1)} {PdfSyntax.Number(y1)} {PdfSyntax.Number(x2)} {PdfSyntax.Number(y2)} {PdfSyntax.Number(x3)} {PdfSyntax.Number(y3)} c\n");
        figureOpen = true; Include(x1, y1); Include(x2, y2); Include(x3, y3); currentX = x3; currentY = y3; return this;
    }
    public PdfPath QuadTo(double controlX, double controlY, double x, double y)
    {
        RequirePoint(); Point(controlX, controlY); Point(x, y);
        // Each cubic control point lies two-thirds of the way from an endpoint toward the
        // quadratic control. From (0,0) with control (3,3) to (6,0), the cubic controls are (2,2)
        // and (4,2).
        return CurveTo(currentX + 2.0 / 3 * (controlX - currentX), currentY + 2.0 / 3 * (controlY - currentY),
            x + 2.0 / 3 * (controlX - x), y + 2.0 / 3 * (controlY - y), x, y);
    }
    public PdfPath ArcTo(double radiusX, double radiusY, double rotationDegrees, bool isLargeArc, bool sweepClockwise, double x, double y)
    {
        double Angle(double ux, double uy, double vx, double vy) => Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy);
        RequirePoint(); Point(x, y);
        PdfSyntax.Finite(radiusX, nameof(radiusX)); PdfSyntax.Finite(radiusY, nameof(radiusY)); PdfSyntax.Finite(rotationDegrees, nameof(rotationDegrees));
        var x0 = currentX; var y0 = currentY;
        if (x0 == x && y0 == y) return this;                         // endpoint parameterization of the elliptical arc (SVG F.6)
        var rx = Math.Abs(radiusX); var ry = Math.Abs(radiusY);
        // A zero radius turns the arc into a straight line.
        if (rx == 0 || ry == 0) return LineTo(x, y);
        var phi = rotationDegrees % 360 * Math.PI / 180; var (sinPhi, cosPhi) = SinCos(phi);
        var dx = (x0 - x) / 2; var dy = (y0 - y) / 2;
        // Moves the half-chord into the ellipse's unrotated frame, where the centre can be solved
        // for.
        var x1 = cosPhi * dx + sinPhi * dy; var y1 = -sinPhi * dx + cosPhi * dy;
        var ratio = x1 * x1 / (rx * rx) + y1 * y1 / (ry * ry);
        // Radii too small to span the endpoints are scaled up uniformly. From (0,0) to (10,0) with
        // both radii 2, the ratio is 25/4 and the factor 2.5 gives radii 5, so the numerator
        // becomes 0 and the centre is the midpoint (5,0).
        if (ratio > 1) { var factor = Math.Sqrt(ratio); rx *= factor; ry *= factor; }
        var numerator = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
        var denominator = rx * rx * y1 * y1 + ry * ry * x1 * x1;
        var sign = (isLargeArc == sweepClockwise) ? -1.0 : 1.0;
        // Equal flags pick the negative root of the two candidate centres; Math.Max keeps a
        // slightly negative rounding result out of the square root.
        var root = sign * Math.Sqrt(Math.Max(0, numerator / denominator));
        var cxPrime = root * rx * y1 / ry; var cyPrime = -root * ry * x1 / rx;
        var cx = cosPhi * cxPrime - sinPhi * cyPrime + (x0 + x) / 2;
        var cy = sinPhi * cxPrime + cosPhi * cyPrime + (y0 + y) / 2;
        var startX = (x1 - cxPrime) / rx; var startY = (y1 - cyPrime) / ry;
        var endX = (-x1 - cxPrime) / rx; var endY = (-y1 - cyPrime) / ry;
        // theta is the start angle from the x axis, and delta is the signed angle between the
        // start and end unit vectors, both in the unrotated frame.
        var theta = Angle(1, 0, startX, startY);
        var delta = Angle(startX, startY, endX, endY);
        // Adjust the sweep to the requested direction.
        if (!sweepClockwise && delta > 0) delta -= 2 * Math.PI;
        else if (sweepClockwise && delta < 0) delta += 2 * Math.PI;
        // The radii passed on may be the enlarged ones; AppendArc rotates by phi back into path
        // space and ends exactly on (x, y).
        AppendArc(cx, cy, rx, ry, phi, theta, delta, x, y);
        return this;
    }
    public PdfPath AddLine(double x1, double y1, double x2, double y2)
    { Point(x1, y1); Point(x2, y2); if (!figureOpen) MoveTo(x1, y1); else if (currentX != x1 || currentY != y1) LineTo(x1, y1); return LineTo(x2, y2); }
    public PdfPath AddArc(double x, double y, double width, double height, double startAngle, double sweepAngle)
    {
        Rectangle(x, y, width, height); PdfSyntax.Finite(startAngle, nameof(startAngle)); PdfSyntax.Finite(sweepAngle, nameof(sweepAngle));
        // Angles are in degrees, measured geometrically around the centre of the bounding
        // rectangle rather than as ellipse parameters.
        var rx = width / 2; var ry = height / 2;
        double Parametric(double degrees)
        {
            var angle = degrees * Math.PI / 180; var (sin, cos) = SinCos(angle);
            // Convert the geometric angle to the ellipse parameter, staying in the same turn as the input angle.
            var offset = Math.Atan2(rx * sin, ry * cos) - angle;
            // For rx 2, ry 1 and 45 degrees, atan2 gives about 63.43 degrees, and the point of
            // that parameter, about (0.894, 0.894), lies on the 45-degree ray. Removing whole
            // turns from the offset maps 405 degrees to about 423.43 instead of 63.43.
            offset -= Math.Round(offset / (2 * Math.PI)) * 2 * Math.PI;
            return angle + offset;
        }
        var cx = x + rx; var cy = y + ry;
        // Clamping stops a sweep beyond one turn from overdrawing itself. Here delta holds the end
        // parameter; it becomes a sweep only when theta is subtracted below.
        sweepAngle = Math.Clamp(sweepAngle, -360, 360); var theta = Parametric(startAngle); var delta = Parametric(startAngle + sweepAngle);
        var (sTheta, cTheta) = SinCos(theta); var startX = cx + rx * cTheta; var startY = cy + ry * sTheta;
        if (!figureOpen) MoveTo(startX, startY); else if (currentX != startX || currentY != startY) LineTo(startX, startY);
        // A zero sweep still moves or draws a line to the start point.
        if (sweepAngle == 0) return this;
        var (sDelta, cDelta) = SinCos(delta);
        AppendArc(cx, cy, rx, ry, 0, theta, delta - theta, cx + rx * cDelta, cy + ry * sDelta);
        return this;
    }
    public PdfPath AddRectangle(double x, double y, double width, double height)
    {
        Rectangle(x, y, width, height);
        content.Append($"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} {PdfSyntax.Number(width)} {PdfSyntax.Number(height)} re\n");
        // re leaves the figure closed with the current point at the rectangle's origin, so
        // figureOpen is cleared and the tracked point matches.
        hasPoint = true; figureOpen = false; Include(x, y); Include(x + width, y + height); currentX = startX = x; currentY = startY = y; return this;
    }
    public PdfPath AddRoundedRectangle(double x, double y, double width, double height, double radiusX, double radiusY)
    {
        Rectangle(x, y, width, height); PdfSyntax.Finite(radiusX, nameof(radiusX)); PdfSyntax.Finite(radiusY, nameof(radiusY));
        // Radii are clamped to half the sides, and straight edges are skipped where the corners
        // meet: width 10 with radius 8 gives rx 5 and no bottom or top line.
        var rx = Math.Min(Math.Abs(radiusX), width / 2); var ry = Math.Min(Math.Abs(radiusY), height / 2);
        if (rx == 0 || ry == 0) return AddRectangle(x, y, width, height);
        var right = x + width; var top = y + height; var cx = rx * Kappa; var cy = ry * Kappa;
        // Traced from the bottom edge through the right, top and left sides, each corner a single
        // quarter-ellipse curve, then closed.
        MoveTo(x + rx, y);
        if (right - rx > x + rx) LineTo(right - rx, y);
        CurveTo(right - rx + cx, y, right, y + ry - cy, right, y + ry);
        if (top - ry > y + ry) LineTo(right, top - ry);
        CurveTo(right, top - ry + cy, right - rx + cx, top, right - rx, top);
        if (right - rx > x + rx) LineTo(x + rx, top);
        CurveTo(x + rx - cx, top, x, top - ry + cy, x, top - ry);
        if (top - ry > y + ry) LineTo(x, y + ry);
        CurveTo(x, y + ry - cy, x + rx - cx, y, x + rx, y);
        return Close();
    }
    public PdfPath AddEllipse(double x, double y, double width, double height)
    {
        Rectangle(x, y, width, height); var rx = width / 2; var ry = height / 2;
        var cx = x + rx; var cy = y + ry; var ox = rx * Kappa; var oy = ry * Kappa;
        // Four quarter curves starting at the rightmost point; the closing h returns the current
        // point there.
        MoveTo(cx + rx, cy);
        CurveTo(cx + rx, cy + oy, cx + ox, cy + ry, cx, cy + ry);
        CurveTo(cx - ox, cy + ry, cx - rx, cy + oy, cx - rx, cy);
        CurveTo(cx - rx, cy - oy, cx - ox, cy - ry, cx, cy - ry);
        CurveTo(cx + ox, cy - ry, cx + rx, cy - oy, cx + rx, cy);
        return Close();
    }
    public PdfPath Close()
    {
        RequirePoint(); content.Append("h\n"); figureOpen = false; currentX = startX; currentY = startY; return this;
    }
    private void AppendArc(double cx, double cy, double rx, double ry, double phi, double theta, double delta, double endX, double endY)
    {
        // Splits the sweep into pieces of at most 90 degrees. The epsilon keeps rounding noise
        // from adding a segment, so a sweep of exactly π gives 2 pieces rather than 3.
        var segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(delta) / (Math.PI / 2) - 1e-9));
        // 4/3·tan(step/4) is the control-length factor for one piece; for a 90-degree step it
        // equals Kappa, about 0.5523.
        var step = delta / segments; var tangent = 4.0 / 3 * Math.Tan(step / 4); var (sinPhi, cosPhi) = SinCos(phi);
        (double X, double Y) T(double px, double py) => (cosPhi * px - sinPhi * py + cx, sinPhi * px + cosPhi * py + cy);
        for (var index = 0; index < segments; index++)
        {
            // Each curve continues from the current point, so callers must already stand at the
            // arc's start, as ArcTo and AddArc do.
            var start = theta + index * step; var end = start + step;
            var (sinStart, cosStart) = SinCos(start); var (sinEnd, cosEnd) = SinCos(end);
            // Control points sit along the tangents at both ends of the piece; they are computed
            // in the unrotated ellipse frame and then mapped by T.
            var c1 = T(rx * (cosStart - tangent * sinStart), ry * (sinStart + tangent * cosStart));
            var c2 = T(rx * (cosEnd + tangent * sinEnd), ry * (sinEnd - tangent * cosEnd));
            // Snap the final endpoint to the requested one to avoid floating-point drift.
            var p = index == segments - 1 ? (X: endX, Y: endY) : T(rx * cosEnd, ry * sinEnd);
            CurveTo(c1.X, c1.Y, c2.X, c2.Y, p.X, p.Y);
        }
    }
    private static (double S, double C) SinCos(double angle)
    {
        var (sin, cos) = Math.SinCos(angle);
        // Snaps near-zero results to exact 0 and ±1, so angles such as π/2 give axis-aligned
        // points without residues like 6e-17.
        if (Math.Abs(sin) < 1e-15) return (0, Math.Sign(cos));
        if (Math.Abs(cos) < 1e-15) return (Math.Sign(sin), 0);
        return (sin, cos);
    }
    private void Include(double x, double y)
    {
        minX = Math.Min(minX, x); minY = Math.Min(minY, y); maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y);
    }
    private void RequirePoint()
    { if (!hasPoint) throw new InvalidOperationException("A path must start with MoveTo or a figure."); }
    private static void Point(double x, double y)
    { PdfSyntax.Finite(x, nameof(x)); PdfSyntax.Finite(y, nameof(y)); }
    private static void Rectangle(double x, double y, double width, double height)
    { Point(x, y); PdfSyntax.Positive(width, nameof(width)); PdfSyntax.Positive(height, nameof(height)); }

    internal string Snapshot()
    { RequirePoint(); return content.ToString(); }
    internal PdfBounds Bounds
    { get { RequirePoint(); return new PdfBounds(minX, minY, maxX, maxY); } }
}
