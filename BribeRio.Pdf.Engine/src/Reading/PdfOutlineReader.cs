namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// Reads outline trees of source documents into items. The walk is bounded in depth and node
/// count, and a node met twice throws FormatException.
/// </summary>
internal static class PdfOutlineReader
{
    private const int MaximumDepth = 128;
    private const int MaximumNodes = 200_000;

    /// <summary>
    /// The trees of all sources follow one another. An item whose destination is not an output
    /// page gets page index -1.
    /// </summary>
    internal static IReadOnlyList<PdfOutlineItem> Read(IEnumerable<(PdfFileReader Reader, PdfValue Outline)> sources,
        Func<PdfFileReader, PdfReference, int> pageIndex)
    {
        List<PdfOutlineItem> items = [];
        foreach ((PdfFileReader reader, PdfValue outline) in sources)
        {
            HashSet<PdfDictionary> visited = new(ReferenceEqualityComparer.Instance);
            items.AddRange(Build(outline, 0));

            List<PdfOutlineItem> Build(PdfValue parent, int depth) =>
                Children(reader, parent, depth, visited).Select(node => new PdfOutlineItem(
                    Title(reader, node), Page(node), Build(node, depth + 1))).ToList();

            int Page(PdfDictionary node)
            {
                PdfValue? target = node.Entries.GetValueOrDefault("Dest");
                // A GoTo action stands in for a missing Dest.
                if (target is null && node.Entries.TryGetValue("A", out PdfValue? action) &&
                    reader.Resolve(action) is PdfDictionary goTo &&
                    goTo.Entries.TryGetValue("S", out PdfValue? kind) && reader.Resolve(kind) is PdfName { Value: "GoTo" })
                    target = goTo.Entries.GetValueOrDefault("D");
                return target is not null && PdfDestinationResolver.Resolve(reader, target) is PdfArray { Items: [PdfReference page, ..] }
                    ? pageIndex(reader, page) : -1;
            }
        }
        return items.AsReadOnly();
    }

    private static string Title(PdfFileReader reader, PdfDictionary node) =>
        node.Entries.TryGetValue("Title", out PdfValue? title) && reader.Resolve(title) is PdfString text
            ? PdfTextEncoding.Decode(text) : "";

    /// <summary>The First..Next chain below a node, each child resolved to its dictionary.</summary>
    internal static List<PdfDictionary> Children(PdfFileReader reader, PdfValue parent, int depth, HashSet<PdfDictionary> visited)
    {
        if (depth > MaximumDepth) throw new FormatException("PDF outline nesting exceeds the supported limit.");
        List<PdfDictionary> children = [];
        if (reader.Resolve(parent) is not PdfDictionary node || !node.Entries.TryGetValue("First", out PdfValue? next)) return children;
        while (reader.Resolve(next) is PdfDictionary child)
        {
            if (!visited.Add(child) || visited.Count > MaximumNodes)
                throw new FormatException("Cyclic or excessive PDF outline.");
            children.Add(child);
            if (!child.Entries.TryGetValue("Next", out next)) break;
        }
        return children;
    }
}
