/*
 * Records drawing calls as deferred closures that emit PDF content-stream operators only when
 * Write replays them against a PdfContent. Public methods check their arguments at once, so errors
 * surface at the call and not at save time, and then append a command. A stack of scopes pairs
 * SaveState with RestoreState and PushOpacity with PopOpacity. An opacity group swaps in a fresh
 * command list, which is folded back into the outer list when the group is popped. The tracked
 * matrix collects Transform calls within the current scope and is restored from the stack when a
 * scope closes.
 */
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

public sealed partial class PdfCanvas
{
    /// <summary>
    /// Not readonly because PushOpacity replaces it with a fresh list and PopOpacity puts the outer
    /// list back.
    /// </summary>
    private List<Action<PdfContent>> commands = new();
    /// <summary>
    /// Each entry holds the scope kind, the matrix when it opened, the enclosing command list (null
    /// for a plain state) and the group opacity (1 for a state).
    /// </summary>
    private readonly Stack<(ScopeKind Kind, PdfMatrix Matrix, List<Action<PdfContent>>? Commands, double Opacity)> scopes = new();
    /// <summary>
    /// Product of the Transform calls made since the current scope began; a new opacity group
    /// resets it to identity.
    /// </summary>
    private PdfMatrix matrix = PdfMatrix.Identity;

    public void DrawText(string text, PdfFont font, double size, double x, double baselineY, PdfColor color, PdfTextStyle? style = null)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(font);
        PdfSyntax.Positive(size, nameof(size));
        PdfSyntax.Finite(x, nameof(x));
        PdfSyntax.Finite(baselineY, nameof(baselineY));
        style?.Validate();
        // Empty text passes validation but records nothing, so it does not make HasContent true.
        if (text.Length > 0) commands.Add(content => content.Text(text, font, size, x, baselineY, color, style));
    }

    public void DrawImage(PdfImage image, double x, double y, double width, double height, double opacity = 1, bool interpolate = true)
    {
        ArgumentNullException.ThrowIfNull(image);
        // Rectangle only validates its arguments; a zero or negative width or height throws.
        Rectangle(x, y, width, height);
        Opacity(opacity);
        commands.Add(content => content.Image(image, x, y, width, height, opacity, interpolate));
    }

    public void DrawLine(double x1, double y1, double x2, double y2, PdfColor color, double width = 1)
    {
        PdfSyntax.Finite(x1, nameof(x1));
        PdfSyntax.Finite(y1, nameof(y1));
        PdfSyntax.Finite(x2, nameof(x2));
        PdfSyntax.Finite(y2, nameof(y2));
        LineWidth(width);
        // The width was already checked for a finite, non-negative value before the stroke style
        // is built; a zero-length line is still recorded.
        StrokePath(new PdfPath().MoveTo(x1, y1).LineTo(x2, y2), color, new PdfStrokeStyle(width));
    }

    public void DrawRectangle(double x, double y, double width, double height, PdfColor? fill = null, PdfColor? stroke = null, double lineWidth = 1)
    {
        Rectangle(x, y, width, height);
        LineWidth(lineWidth);
        // Geometry and width are validated first, so a bad number is reported ahead of a missing
        // paint.
        if (fill == null && stroke == null) throw new ArgumentException("A fill or stroke is required.");
        // The re operator takes its operands in the order x, y, width, height.
        var operation = $"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} {PdfSyntax.Number(width)} {PdfSyntax.Number(height)} re\n";
        AddPath(operation, fill, stroke, lineWidth, false);
    }

    public void DrawPath(PdfPath path, PdfColor? fill = null, PdfColor? stroke = null, double lineWidth = 1, bool evenOdd = false)
    {
        ArgumentNullException.ThrowIfNull(path);
        LineWidth(lineWidth);
        if (fill == null && stroke == null) throw new ArgumentException("A fill or stroke is required.");
        AddPath(path.Snapshot(), fill, stroke, lineWidth, evenOdd);
    }

    /// <summary>
    /// Callers have already thrown when both paints are null, so when stroke is null fill has a
    /// value.
    /// </summary>
    private void AddPath(string path, PdfColor? fill, PdfColor? stroke, double width, bool evenOdd)
    {
        if (stroke == null)
        {
            commands.Add(content => PdfPainter.FillPath(content, path, evenOdd, fill!.Value, default));
            return;
        }
        if (fill == null)
        {
            var style = new PdfStrokeStyle(width);
            commands.Add(content => PdfPainter.StrokePath(content, path, style, stroke.Value, default));
            return;
        }
        // With both paints, B fills by the nonzero rule and then strokes, while B* fills by the
        // even-odd rule; the q/Q pair keeps the colours and width set here from reaching later
        // commands.
        var paint = evenOdd ? "B*" : "B";
        commands.Add(content =>
        {
            content.Append("q\n");
            content.Paint(fill, stroke);
            content.Append(PdfSyntax.Number(width) + " w\n" + path + paint + "\nQ\n");
        });
    }

    public void SaveState()
    {
        // The q is recorded before the scope is pushed; EnterState stores the current matrix so
        // RestoreState can bring it back.
        commands.Add(content => content.Append("q\n"));
        EnterState();
    }

    public void RestoreState()
    {
        // LeaveState throws before anything is recorded, so an unmatched RestoreState, or one that
        // would cross an open opacity group, leaves the command list unchanged.
        LeaveState();
        commands.Add(content => content.Append("Q\n"));
    }

    public void Transform(double a, double b, double c, double d, double e, double f)
    {
        foreach (var value in new[]{a,b,c,d,e,f}) PdfSyntax.Finite(value, nameof(a));
        // A zero determinant collapses space and cannot be inverted; for example a=1, b=2, c=2,
        // d=4 gives 4 − 4 = 0 and throws.
        if (a * d - b * c == 0) throw new ArgumentException("A transformation must be invertible.");
        var operation = $"{PdfSyntax.Number(a)} {PdfSyntax.Number(b)} {PdfSyntax.Number(c)} {PdfSyntax.Number(d)} {PdfSyntax.Number(e)} {PdfSyntax.Number(f)} cm\n";
        commands.Add(content => content.Append(operation));
        // The new matrix multiplies on the left of the tracked one, which is how cm concatenates
        // with the current transformation.
        Track(new PdfMatrix(a,b,c,d,e,f));
    }

    public void ClipRectangle(double x, double y, double width, double height)
    {
        Rectangle(x, y, width, height);
        // W n sets the clip by the nonzero rule and ends the path without painting; the clip lasts
        // until the enclosing Q.
        var operation = $"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} {PdfSyntax.Number(width)} {PdfSyntax.Number(height)} re W n\n";
        commands.Add(content => content.Append(operation));
    }

    private static void Rectangle(double x, double y, double width, double height)
    {
        PdfSyntax.Finite(x, nameof(x));
        PdfSyntax.Finite(y, nameof(y));
        PdfSyntax.Positive(width, nameof(width));
        PdfSyntax.Positive(height, nameof(height));
    }
    private static void LineWidth(double width) { PdfSyntax.Finite(width, nameof(width)); if (width < 0) throw new ArgumentOutOfRangeException(nameof(width)); }

    internal bool HasContent => commands.Count > 0;
    /// <summary>
    /// The clone shares the recorded closures and the tracked matrix; it starts with no scopes,
    /// since ValidateComplete has made sure none are open.
    /// </summary>
    internal PdfCanvas Clone() { ValidateComplete(); var result = new PdfCanvas(); result.commands.AddRange(commands); result.matrix = matrix; return result; }
    internal void ValidateComplete() { if (scopes.Count > 0) throw new InvalidOperationException("Every SaveState needs a matching RestoreState and every PushOpacity a PopOpacity before saving."); }
    internal void Write(PdfContent content) { foreach (var command in commands) command(content); }

    public void FillPath(PdfPath path, PdfBrush brush, bool evenOdd = false)
    {
        ArgumentNullException.ThrowIfNull(path); ArgumentNullException.ThrowIfNull(brush);
        var operators = path.Snapshot(); var bounds = path.Bounds;
        commands.Add(content => PdfPainter.FillPath(content, operators, evenOdd, brush, bounds));
    }

    public void StrokePath(PdfPath path, PdfBrush brush, PdfStrokeStyle style)
    {
        ArgumentNullException.ThrowIfNull(path); ArgumentNullException.ThrowIfNull(brush); ArgumentNullException.ThrowIfNull(style);
        var operators = path.Snapshot(); var bounds = path.Bounds;
        commands.Add(content => PdfPainter.StrokePath(content, operators, style, brush, bounds));
    }

    public void ClipPath(PdfPath path, bool evenOdd = false)
    {
        ArgumentNullException.ThrowIfNull(path);
        // W* clips by the even-odd rule, W by nonzero; n ends the path without painting it.
        var clip = path.Snapshot() + (evenOdd ? "W* n\n" : "W n\n");
        commands.Add(content => content.Append(clip));
    }

    public void Transform(PdfMatrix matrix)
    { matrix.Validate(nameof(matrix)); Transform(matrix.A,matrix.B,matrix.C,matrix.D,matrix.E,matrix.F); }

    public void PushOpacity(double opacity)
    {
        Opacity(opacity);
        // The outer list and matrix are saved on the stack; later commands go to a fresh list
        // under an identity matrix until PopOpacity.
        scopes.Push((ScopeKind.Group, matrix, commands, opacity));
        commands = new();
        matrix = PdfMatrix.Identity;
    }

    public void PopOpacity()
    {
        if (scopes.Count == 0 || scopes.Peek().Kind != ScopeKind.Group) throw new InvalidOperationException("There is no open opacity group at this level.");
        var (_, pushMatrix, outer, opacity) = scopes.Pop();
        var inner = commands;
        commands = outer!;
        matrix = pushMatrix;
        // At full opacity the inner commands are inlined between q and Q; otherwise
        // PdfPainter.Group receives the opacity and the matrix from push time and replays the
        // inner commands into the group.
        if (opacity == 1) { commands.Add(content => content.Append("q\n")); commands.AddRange(inner); commands.Add(content => content.Append("Q\n")); }
        else commands.Add(content => PdfPainter.Group(content, opacity, pushMatrix, group => { foreach (var command in inner) command(group); }));
    }

    public void DrawForm(PdfForm form, double x, double y, double width, double height)
    {
        ArgumentNullException.ThrowIfNull(form); Rectangle(x,y,width,height);
        // Scales the form's own size onto the target box; a 100 by 50 form drawn at 200 by 100
        // gives the matrix (2, 0, 0, 2, x, y).
        DrawForm(form, new PdfMatrix(width / form.Width, 0, 0, height / form.Height, x, y));
    }

    public void DrawForm(PdfForm form, double a, double b, double c, double d, double e, double f) => DrawForm(form, new PdfMatrix(a,b,c,d,e,f));
    public void DrawForm(PdfForm form, PdfMatrix matrix)
    {
        ArgumentNullException.ThrowIfNull(form); matrix.Validate(nameof(matrix));
        // Negating c and d and shifting by the form height flips the form vertically; with the
        // identity and height 50 this gives (1, 0, 0, −1, 0, 50), so form y 0 maps to 50 and y 50
        // maps to 0.
        var operation = new PdfMatrix(matrix.A,matrix.B,-matrix.C,-matrix.D,matrix.C*form.Height+matrix.E,matrix.D*form.Height+matrix.F).Operands;
        // The form resource is resolved and registered under XObject only at write time, and q/Q
        // keeps the cm local to this drawing.
        commands.Add(content => { var resource = content.Resources.Form(form); content.Use("XObject", resource); content.Append($"q\n{operation} cm\n/{resource.Name} Do\nQ\n"); });
    }

    internal void DrawImportedPage(ImportedPageSource source)
    {
        commands.Add(content =>
        {
            // No cm is emitted, so the imported page is drawn in the current coordinate system.
            var resource = content.Resources.ImportedPage(source);
            content.Use("XObject", resource);
            content.Append("q\n/" + resource.Name + " Do\nQ\n");
        });
    }

    /// <summary>
    /// The other canvas must have no open scopes; its closures are shared, not copied, and are
    /// wrapped in q/Q so its state changes stay inside.
    /// </summary>
    internal void AppendIsolated(PdfCanvas other)
    {
        other.ValidateComplete();
        commands.Add(content => content.Append("q\n"));
        commands.AddRange(other.commands);
        commands.Add(content => content.Append("Q\n"));
    }

    /// <summary>
    /// A state scope carries no command list and opacity 1; only groups use those slots.
    /// </summary>
    private void EnterState() => scopes.Push((ScopeKind.State, matrix, null, 1));

    private void LeaveState()
    {
        if (scopes.Count == 0 || scopes.Peek().Kind != ScopeKind.State) throw new InvalidOperationException("There is no saved graphics state.");
        matrix = scopes.Pop().Matrix;
    }

    private void Track(PdfMatrix transform) => matrix = transform * matrix;
    /// <summary>
    /// Accepts 0 through 1 inclusive and rejects NaN and infinities.
    /// </summary>
    private static void Opacity(double opacity) { if (!double.IsFinite(opacity) || opacity < 0 || opacity > 1) throw new ArgumentOutOfRangeException(nameof(opacity)); }
    private enum ScopeKind { State, Group }
}
