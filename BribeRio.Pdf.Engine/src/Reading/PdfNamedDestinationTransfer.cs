namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// Copies the catalog's named destinations. Every destination is resolved to an explicit page
/// array; one whose page is not in the output is dropped.
/// </summary>
internal static class PdfNamedDestinationTransfer
{
    private const int MaximumDepth = 128;
    private const int MaximumNodes = 200_000;

    /// <summary>
    /// Copies a Names dictionary. The other name trees are copied as they are; the Dests tree is
    /// rebuilt as one sorted leaf, and left out when no destination survives.
    /// </summary>
    internal static PdfValue CopyNames(PdfFileReader reader, PdfDictionary names, Func<PdfValue, PdfValue> copy)
    {
        Dictionary<string, PdfValue> result = new(StringComparer.Ordinal);
        foreach ((string key, PdfValue value) in names.Entries)
        {
            if (key != "Dests")
            {
                result[key] = copy(value);
                continue;
            }
            List<(byte[] Key, PdfValue Value)> leaves = [];
            Collect(value, 0, new HashSet<PdfDictionary>(ReferenceEqualityComparer.Instance));
            var kept = leaves.Select(leaf => (leaf.Key, Value: Destination(reader, leaf.Value, copy)))
                .Where(leaf => leaf.Value is not null)
                .OrderBy(leaf => leaf.Key, Comparer<byte[]>.Create((left, right) => left.AsSpan().SequenceCompareTo(right)))
                .SelectMany(leaf => new[] { new PdfString(leaf.Key), leaf.Value! }).ToList();
            if (kept.Count > 0)
                result["Dests"] = new PdfDictionary(new(StringComparer.Ordinal) { ["Names"] = new PdfArray(kept) });

            void Collect(PdfValue nodeValue, int depth, HashSet<PdfDictionary> visited)
            {
                if (depth > MaximumDepth) throw new FormatException("PDF destination name tree exceeds the supported limit.");
                if (reader.Resolve(nodeValue) is not PdfDictionary node) return;
                if (!visited.Add(node) || visited.Count > MaximumNodes) throw new FormatException("Cyclic or excessive PDF destination name tree.");
                if (node.Entries.TryGetValue("Names", out PdfValue? pairsValue))
                {
                    if (reader.Resolve(pairsValue) is not PdfArray pairs || pairs.Items.Count % 2 != 0)
                        throw new FormatException("Invalid PDF destination name tree entries.");
                    for (int i = 0; i < pairs.Items.Count; i += 2)
                        if (reader.Resolve(pairs.Items[i]) is PdfString name) leaves.Add((name.Bytes, pairs.Items[i + 1]));
                }
                if (node.Entries.TryGetValue("Kids", out PdfValue? kids) && reader.Resolve(kids) is PdfArray kidArray)
                    foreach (PdfValue kid in kidArray.Items) Collect(kid, depth + 1, visited);
            }
        }
        return new PdfDictionary(result);
    }

    /// <summary>Copies the PDF 1.1 Dests dictionary of the catalog, name by name.</summary>
    internal static PdfValue CopyLegacy(PdfFileReader reader, PdfDictionary legacy, Func<PdfValue, PdfValue> copy)
    {
        Dictionary<string, PdfValue> result = new(StringComparer.Ordinal);
        foreach ((string name, PdfValue value) in legacy.Entries)
            if (Destination(reader, value, copy) is { } destination) result[name] = destination;
        return new PdfDictionary(result);
    }

    private static PdfValue? Destination(PdfFileReader reader, PdfValue value, Func<PdfValue, PdfValue> copy) =>
        copy(PdfDestinationResolver.Resolve(reader, value)) is PdfArray { Items: [not PdfNull, ..] } destination
            ? destination : null;
}
