/*
 * Two fonts count as equal when they are the same object, or share a content hash and have
 * identical font bytes; hashing uses that content hash.
 */
using System.Diagnostics.CodeAnalysis;

namespace BribeRio.Pdf.Engine;

internal sealed class PdfFontContentComparer : IEqualityComparer<PdfFont>
{
    internal static readonly PdfFontContentComparer Instance = new();
    public bool Equals(PdfFont? x, PdfFont? y) => ReferenceEquals(x, y) || x != null && y != null && x.ContentHash == y.ContentHash && x.FontData.AsSpan().SequenceEqual(y.FontData);
    public int GetHashCode([DisallowNull] PdfFont font) => font.ContentHash.GetHashCode();
}
