/*
 * Affine transform stored as the six PDF components and applied to row vectors, so a point (x, y)
 * maps to (A·x + C·y + E, B·x + D·y + F). Products compose left to right: in first * second, first
 * is applied first. This is why RotationAt reads as move to the origin, rotate, then move back.
 * The factories, inversion, validation and Operands all rely on this convention.
 */
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

/// <summary>An immutable row-vector transformation matrix using the PDF affine component order.</summary>
public readonly record struct PdfMatrix(
    double A,
    double B,
    double C,
    double D,
    double E,
    double F)
{
    public static PdfMatrix Identity => new(1, 0, 0, 1, 0, 0);

    public static PdfMatrix Translation(double x, double y) => new(1, 0, 0, 1, x, y);

    public static PdfMatrix Scaling(double x, double y) => new(x, 0, 0, y, 0, 0);

    public static PdfMatrix Rotation(double degrees)
    {
        (double sine, double cosine) = Math.SinCos(
            (degrees % 360d) * Math.PI / 180d);
        // For multiples of 90, sine and cosine are snapped to exactly -1, 0 or 1, and adding 0
        // turns a negative zero into positive zero. For example, 90 gives (0, 1, -1, 0, 0, 0)
        // instead of a cosine near 6e-17.
        if (degrees % 90 == 0)
        {
            sine = Math.Round(sine) + 0;
            cosine = Math.Round(cosine) + 0;
        }

        return new PdfMatrix(cosine, sine, -sine, cosine, 0, 0);
    }

    public static PdfMatrix RotationAt(double degrees, double x, double y) =>
        Translation(-x, -y) * Rotation(degrees) * Translation(x, y);

    public static PdfMatrix operator *(PdfMatrix first, PdfMatrix second) => new(
        first.A * second.A + first.B * second.C,
        first.A * second.B + first.B * second.D,
        first.C * second.A + first.D * second.C,
        first.C * second.B + first.D * second.D,
        first.E * second.A + first.F * second.C + second.E,
        first.E * second.B + first.F * second.D + second.F);

    /// <summary>Multiplies the row-vector point by the matrix.</summary>
    public (double X, double Y) Transform(double x, double y) => (
        A * x + C * y + E,
        B * x + D * y + F);

    public double Determinant => A * D - B * C;

    public bool IsInvertible
    {
        get
        {
            double determinant = Determinant;
            return determinant != 0 && double.IsFinite(determinant);
        }
    }

    public PdfMatrix Invert()
    {
        // Rejects a zero or non-finite determinant before any division by it.
        if (!IsInvertible)
            throw new InvalidOperationException("The matrix is not invertible.");
        double determinant = Determinant;
        return new PdfMatrix(
            D / determinant,
            -B / determinant,
            -C / determinant,
            A / determinant,
            (C * F - D * E) / determinant,
            (B * E - A * F) / determinant);
    }

    internal void Validate(string name)
    {
        // Every component must be finite and the matrix invertible, so Invert cannot fail later on
        // a validated matrix.
        foreach (double component in new[] { A, B, C, D, E, F })
            PdfSyntax.Finite(component, name);
        if (!IsInvertible)
            throw new ArgumentException("A transformation must be invertible.", name);
    }

    /// <summary>
    /// Adding 0 turns each negative zero into positive zero before it is formatted.
    /// </summary>
    internal string Operands =>
        $"{PdfSyntax.Number(A + 0)} {PdfSyntax.Number(B + 0)} {PdfSyntax.Number(C + 0)} " +
        $"{PdfSyntax.Number(D + 0)} {PdfSyntax.Number(E + 0)} {PdfSyntax.Number(F + 0)}";

    /// <summary>
    /// Uses exact component equality, so a matrix that differs only by rounding error is not
    /// treated as identity.
    /// </summary>
    internal bool IsIdentity => this == Identity;
}
