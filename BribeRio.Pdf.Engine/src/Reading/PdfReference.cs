namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// An indirect reference. Two references to the same object and generation are equal, so they
/// serve as dictionary keys and compare with ==.
/// </summary>
internal sealed class PdfReference(int objectNumber, int generation = 0) : PdfValue, IEquatable<PdfReference>
{
    internal int ObjectNumber { get; } = objectNumber;
    internal int Generation { get; } = generation;

    public bool Equals(PdfReference? other) =>
        other is not null && other.ObjectNumber == ObjectNumber && other.Generation == Generation;

    public override bool Equals(object? obj) => Equals(obj as PdfReference);

    public override int GetHashCode() => HashCode.Combine(ObjectNumber, Generation);

    public static bool operator ==(PdfReference? left, PdfReference? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(PdfReference? left, PdfReference? right) => !(left == right);
}
