using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>The stream encoding chosen when an edited document is written.</summary>
public sealed record PdfSaveOptions
{
    /// <summary>
    /// When true, non-stream indirect objects are packed into object streams
    /// and the cross-reference table is written as a stream. Produces a
    /// smaller file that PDF 1.5+ readers handle normally, but tools that
    /// walk the file expecting only classic objects can balk. Off by default
    /// so saved files are as plain as the ones they came from.
    /// </summary>
    public bool UseObjectStreams { get; init; }

    /// <summary>Deflate streams that were stored without compression.</summary>
    public bool CompressUncompressedStreams { get; init; }
}

/// <summary>How a stroked path is drawn.</summary>
public sealed record PdfStrokeStyle
{
    /// <summary>
    /// These defaults match the PDF initial graphics state, which the Operators checks compare
    /// against.
    /// </summary>
    private readonly double width = 1;
    private readonly double miterLimit = 10;

    public PdfStrokeStyle()
    {
    }

    /// <summary>Plain strokes in the given width.</summary>
    public PdfStrokeStyle(double width) => Width = width;

    public double Width
    {
        get => width;
        init
        {
            PdfSyntax.Finite(value, nameof(Width));
            if (value < 0) throw new ArgumentOutOfRangeException(nameof(Width));
            width = value;
        }
    }

    /// <summary>Dash on-off lengths; null for a solid stroke.</summary>
    public double[]? DashArray
    {
        // A copy is handed out so the stored pattern cannot be changed through the getter.
        get => dashArray is null ? null : [.. dashArray];
        init
        {
            if (value is { Length: > 0 })
            {
                foreach (var length in value)
                {
                    if (!double.IsFinite(length) || length < 0 || length > 1_000_000_000)
                        throw new ArgumentException(
                            "Dash lengths must be finite and not negative.", nameof(DashArray));
                }
                // A pattern of only zeros would never draw a dash, and PDF treats it as an error.
                if (value.All(length => length == 0))
                    throw new ArgumentException(
                        "At least one dash length must be positive.", nameof(DashArray));
            }
            // An empty array becomes null, a solid stroke. The input is copied so later changes by
            // the caller do not reach this record.
            dashArray = value is { Length: > 0 } ? [.. value] : null;
        }
    }
    private readonly double[]? dashArray;

    /// <summary>Offset into the dash pattern where the stroke begins.</summary>
    public double DashPhase
    {
        get => dashPhase;
        init
        {
            PdfSyntax.Finite(value, nameof(DashPhase));
            dashPhase = value;
        }
    }
    private readonly double dashPhase;

    public PdfLineCap LineCap
    {
        get => lineCap;
        // Casted integers outside the enum are rejected, since the value is written as a bare
        // integer operand.
        init => lineCap = Enum.IsDefined(value)
            ? value : throw new ArgumentOutOfRangeException(nameof(LineCap));
    }
    private readonly PdfLineCap lineCap;

    public PdfLineJoin LineJoin
    {
        get => lineJoin;
        init => lineJoin = Enum.IsDefined(value)
            ? value : throw new ArgumentOutOfRangeException(nameof(LineJoin));
    }
    private readonly PdfLineJoin lineJoin;

    public double MiterLimit
    {
        get => miterLimit;
        init
        {
            PdfSyntax.Finite(value, nameof(MiterLimit));
            // A miter ratio is never below 1, so a smaller limit has no meaning.
            if (value < 1) throw new ArgumentOutOfRangeException(nameof(MiterLimit));
            miterLimit = value;
        }
    }

    /// <summary>The graphics state that differs from the PDF defaults.</summary>
    internal string Operators
    {
        get
        {
            var ops = new System.Text.StringBuilder();
            // Width is always written. Cap, join, limit and dash are written only when they differ
            // from the PDF defaults: butt cap, miter join, limit 10 and a solid line.
            ops.Append(PdfSyntax.Number(Width)).Append(" w\n");
            if (LineCap != PdfLineCap.Butt)
                ops.Append((int)LineCap).Append(" J\n");
            if (LineJoin != PdfLineJoin.Miter)
                ops.Append((int)LineJoin).Append(" j\n");
            if (MiterLimit != 10)
                ops.Append(PdfSyntax.Number(MiterLimit)).Append(" M\n");
            if (dashArray is not null)
                ops.Append('[')
                    .Append(string.Join(" ", dashArray.Select(PdfSyntax.Number)))
                    .Append("] ")
                    .Append(PdfSyntax.Number(DashPhase))
                    .Append(" d\n");
            return ops.ToString();
        }
    }

    /// <summary>
    /// How far one stroke can leave its path, miter spikes included. Keeps a
    /// tight clip from cutting them off.
    /// </summary>
    internal double Reach
    {
        get
        {
            var join = LineJoin == PdfLineJoin.Miter ? MiterLimit : 1.0;
            // Half the width times the larger of √2 and the miter limit, plus a point of slack.
            // The √2 covers a square cap's corner, which sits half a width times √2 from its
            // endpoint. Width 2 with miter limit 10 reaches 1 × 10 + 1 = 11; with a round or bevel
            // join it reaches 1 × 1.414 + 1 ≈ 2.41.
            return Width / 2 * Math.Max(Math.Sqrt(2), join) + 1;
        }
    }
}

/// <summary>How a run of text sits when drawn.</summary>
/// <remarks>
/// <list type="bullet">
///   <item><term>CharacterSpacing</term> is Tc, in unscaled text units.</item>
///   <item><term>HorizontalScaling</term> is Tz as a percentage; 100 leaves the
///   run its face.</item>
///   <item><term>Underline</term> and <term>Strikeout</term> are the usual
///   decorations.</item>
/// </list>
/// </remarks>
public sealed record PdfTextStyle
{
    private readonly double characterSpacing;
    private readonly double horizontalScaling = 100;

    public PdfTextStyle()
    {
    }

    internal static readonly PdfTextStyle Normal = new();

    /// <summary>Fake bold by stroking the outline as well.</summary>
    public bool SimulateBold { get; init; }

    /// <summary>Fake italic with a shear.</summary>
    public bool SimulateItalic { get; init; }

    /// <summary>Tc. Negative tightens; positive opens letters apart.</summary>
    public double CharacterSpacing
    {
        get => characterSpacing;
        init => characterSpacing = value;
    }

    /// <summary>Tz, as a percentage. 100 is the face as drawn.</summary>
    public double HorizontalScaling
    {
        get => horizontalScaling;
        init => horizontalScaling = value;
    }

    public bool Underline { get; init; }

    public bool Strikeout { get; init; }

    /// <summary>
    /// Tr 3: the run is selectable but draws nothing. The hidden text OCR
    /// layers are made of, sitting on top of a scanned page.
    /// </summary>
    public bool Invisible { get; init; }

    /// <summary>
    /// The init accessors accept any value. The range checks happen here: spacing within ±1,000,000
    /// and scaling above 0, up to 10,000.
    /// </summary>
    internal void Validate()
    {
        if (!double.IsFinite(CharacterSpacing) || Math.Abs(CharacterSpacing) > 1_000_000)
            throw new ArgumentOutOfRangeException(
                nameof(CharacterSpacing), "Character spacing must be finite.");
        if (!double.IsFinite(HorizontalScaling) || HorizontalScaling <= 0
            || HorizontalScaling > 10_000)
            throw new ArgumentOutOfRangeException(
                nameof(HorizontalScaling), "Horizontal scaling must be a positive percentage.");
    }
}

/// <summary>An encrypted document that could not be opened without the right password.</summary>
public sealed class PdfPasswordException : Exception
{
    /// <summary>
    /// PasswordSupplied tells a wrong password apart from one never given.
    /// </summary>
    public PdfPasswordException(bool passwordSupplied)
        : base(passwordSupplied
            ? "The supplied password does not open this encrypted PDF."
            : "This PDF is protected by a password.")
    {
        PasswordSupplied = passwordSupplied;
    }

    public bool PasswordSupplied { get; }
}

/// <summary>How a saved document is locked.</summary>
public sealed class PdfSecurityOptions
{
    public PdfSecurityOptions(
        string userPassword,
        string ownerPassword,
        PdfPermissions permissions = PdfPermissions.All)
    {
        // A null user password becomes empty. An empty owner password takes the user password, so
        // ("secret", null) locks with owner "secret". If both are empty, the constructor throws.
        UserPassword = userPassword ?? "";
        OwnerPassword = string.IsNullOrEmpty(ownerPassword) ? UserPassword : ownerPassword;
        if (OwnerPassword.Length == 0)
            throw new ArgumentException(
                "Encryption needs a user or an owner password.", nameof(ownerPassword));
        // Bits outside All are rejected.
        if ((permissions & ~PdfPermissions.All) != 0)
            throw new ArgumentOutOfRangeException(nameof(permissions));
        Permissions = permissions;
    }

    public string UserPassword { get; }
    public string OwnerPassword { get; }
    public PdfPermissions Permissions { get; }

    public PdfEncryptionAlgorithm Algorithm { get; init; }

    /// <summary>False leaves the metadata stream unencrypted.</summary>
    public bool EncryptMetadata { get; init; } = true;

    /// <summary>
    /// Both passwords are left out of this text.
    /// </summary>
    public override string ToString() =>
        $"PdfSecurityOptions {{ Algorithm = {Algorithm}, Permissions = {Permissions}, "
        + $"EncryptMetadata = {EncryptMetadata} }}";
}
