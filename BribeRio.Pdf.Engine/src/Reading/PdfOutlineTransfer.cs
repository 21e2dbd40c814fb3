using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// Copies the outline trees of the sources into one new outline. Items keep their entries
/// (title, colour, style, actions); destinations become explicit page arrays, and one whose
/// page is not in the output is dropped while the item stays.
/// </summary>
internal static class PdfOutlineTransfer
{
    private sealed record Node(PdfFileReader Reader, PdfDictionary Source, bool Open, List<Node> Children);

    /// <summary>Returns the outline root's object number, or 0 when there is nothing to copy.</summary>
    internal static int Write(PdfObjects objects, IEnumerable<(PdfFileReader Reader, PdfValue Outline)> sources,
        Func<PdfFileReader, PdfValue, PdfValue> copy)
    {
        List<Node> top = [];
        foreach ((PdfFileReader reader, PdfValue outline) in sources)
        {
            HashSet<PdfDictionary> visited = new(ReferenceEqualityComparer.Instance);
            top.AddRange(Collect(outline, 0));

            List<Node> Collect(PdfValue parent, int depth) =>
                PdfOutlineReader.Children(reader, parent, depth, visited).Select(child => new Node(reader, child,
                    child.Entries.TryGetValue("Count", out PdfValue? count) && reader.Resolve(count) is PdfNumber { Value: > 0 },
                    Collect(child, depth + 1))).ToList();
        }
        if (top.Count == 0) return 0;
        int root = objects.Reserve();
        (int first, int last) = WriteList(top, root);
        objects.SetRaw(root, PdfValueWriter.Serialize(new PdfDictionary(new(StringComparer.Ordinal)
        {
            ["Type"] = new PdfName("Outlines"),
            ["First"] = new PdfReference(first),
            ["Last"] = new PdfReference(last),
            ["Count"] = new PdfNumber(Visible(top)),
        })));
        return root;

        (int First, int Last) WriteList(List<Node> list, int parent)
        {
            int[] ids = list.Select(_ => objects.Reserve()).ToArray();
            for (int i = 0; i < list.Count; i++)
            {
                Node node = list[i];
                PdfFileReader reader = node.Reader;
                Dictionary<string, PdfValue> entries = node.Source.Entries
                    .Where(e => e.Key is not ("Parent" or "Prev" or "Next" or "First" or "Last" or "Count" or "Dest" or "A"))
                    .ToDictionary(e => e.Key, e => copy(reader, e.Value), StringComparer.Ordinal);
                entries["Parent"] = new PdfReference(parent);
                if (i > 0) entries["Prev"] = new PdfReference(ids[i - 1]);
                if (i + 1 < list.Count) entries["Next"] = new PdfReference(ids[i + 1]);
                if (node.Source.Entries.TryGetValue("Dest", out PdfValue? destination) &&
                    copy(reader, PdfDestinationResolver.Resolve(reader, destination)) is PdfArray { Items: [not PdfNull, ..] } target)
                    entries["Dest"] = target;
                // An action dictionary is copied through the action transfer, which gives null
                // when none of its chain survives.
                if (node.Source.Entries.TryGetValue("A", out PdfValue? action) &&
                    copy(reader, reader.Resolve(action)) is PdfDictionary copiedAction)
                    entries["A"] = copiedAction;
                if (node.Children.Count > 0)
                {
                    (int first, int last) = WriteList(node.Children, ids[i]);
                    entries["First"] = new PdfReference(first);
                    entries["Last"] = new PdfReference(last);
                    // A closed item counts its would-be visible descendants negatively.
                    entries["Count"] = new PdfNumber(node.Open ? Visible(node.Children) : -Visible(node.Children));
                }
                objects.SetRaw(ids[i], PdfValueWriter.Serialize(new PdfDictionary(entries)));
            }
            return (ids[0], ids[^1]);
        }
    }

    private static int Visible(List<Node> list) =>
        list.Sum(node => 1 + (node.Open ? Visible(node.Children) : 0));
}
