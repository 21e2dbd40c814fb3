/*
 * Builds the PDF document outline (the bookmark tree) from nested items and returns the object
 * number of its root dictionary, or 0 when there are no items. A first recursive pass checks
 * depth, total size and page targets before any object is reserved, so a rejected outline leaves
 * the object table untouched. A second recursive pass reserves ids for each sibling list, links
 * siblings and parents, and stores every entry. Destinations point at the top-left corner of each
 * page as it is displayed.
 */
namespace BribeRio.Pdf.Engine.Internals;

internal static class PdfOutlineWriter
{
    /// <summary>
    /// Upper limit on the total number of items across all levels, counted during validation.
    /// </summary>
    private const int MaximumNodes = 200000;
    internal static int Write(PdfObjects objects, IReadOnlyList<PdfOutlineItem> items, IReadOnlyList<int> pageIds, IReadOnlyList<PdfPage> pages)
    {
        if (items.Count == 0) return 0;
        var count = 0;
        // Validation pass: it runs before anything is written and counts every item in the whole
        // tree through the shared count variable.
        void Count(IReadOnlyList<PdfOutlineItem> list, int depth)
        {
            // The check runs even when the list is empty, so an item at depth 128 fails through
            // its empty child list, and items may sit only at depths 0 to 127.
            if (depth > 128) throw new InvalidOperationException("Outlines are nested deeper than 128 levels.");
            foreach (var item in list)
            {
                if (++count > MaximumNodes) throw new InvalidOperationException("Too many outline items.");
                // Negative indexes pass the check and yield an entry with no destination.
                if (item.PageIndex >= pages.Count) throw new InvalidOperationException($"Outline '{item.Title}' targets page index {item.PageIndex}, but the document has {pages.Count} pages.");
                Count(item.Children, depth + 1);
            }
        }
        Count(items, 0);
        var root = objects.Reserve();
        (int First, int Last) Write(IReadOnlyList<PdfOutlineItem> list, int parent)
        {
            // Every sibling id is reserved before any sibling is written, so Prev and Next can
            // refer to siblings that are stored later in the loop.
            var ids = list.Select(_ => objects.Reserve()).ToArray();
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var dictionary = new Dictionary<string, BribeRio.Pdf.Engine.Reading.PdfValue>(StringComparer.Ordinal)
                {
                    ["Title"] = BribeRio.Pdf.Engine.Reading.PdfTextEncoding.Encode(item.Title),
                    ["Parent"] = new BribeRio.Pdf.Engine.Reading.PdfReference(parent)
                };
                if (i > 0) dictionary["Prev"] = new BribeRio.Pdf.Engine.Reading.PdfReference(ids[i - 1]);
                if (i + 1 < list.Count) dictionary["Next"] = new BribeRio.Pdf.Engine.Reading.PdfReference(ids[i + 1]);
                if (item.PageIndex >= 0) dictionary["Dest"] = Destination(item.PageIndex);
                if (item.Children.Count > 0)
                {
                    // Children are written first so their first and last ids exist before this
                    // entry is serialized.
                    var (first, last) = Write(item.Children, ids[i]);
                    dictionary["First"] = new BribeRio.Pdf.Engine.Reading.PdfReference(first);
                    dictionary["Last"] = new BribeRio.Pdf.Engine.Reading.PdfReference(last);
                    // A positive count of every descendant makes the entry open; for example,
                    // three children, one of which has two children, give 5.
                    dictionary["Count"] = new BribeRio.Pdf.Engine.Reading.PdfNumber(Visible(item.Children));
                }
                objects.SetRaw(ids[i], BribeRio.Pdf.Engine.Reading.PdfValueWriter.Serialize(new BribeRio.Pdf.Engine.Reading.PdfDictionary(dictionary)));
            }
            // Only called with non-empty lists (the top list is checked at the start, and children
            // only when Count > 0), so ids[0] exists.
            return (ids[0], ids[^1]);
        }
        BribeRio.Pdf.Engine.Reading.PdfArray Destination(int pageIndex)
        {
            var page = pages[pageIndex];
            var area = page.VisibleBox;
            // Picks the corner that appears top-left once the page is rotated: at 90 degrees the
            // visible top-left is (X, Y), and any rotation other than 0, 90 or 180 uses (Right,
            // Top).
            var (x, y) = page.Rotation switch
            {
                0 => (area.X, area.Top),
                90 => (area.X, area.Y),
                180 => (area.Right, area.Y),
                _ => (area.Right, area.Top)
            };
            // A null zoom in an XYZ destination keeps the viewer's current zoom.
            return new([new BribeRio.Pdf.Engine.Reading.PdfReference(pageIds[pageIndex]), new BribeRio.Pdf.Engine.Reading.PdfName("XYZ"), new BribeRio.Pdf.Engine.Reading.PdfNumber(x), new BribeRio.Pdf.Engine.Reading.PdfNumber(y), Reading.PdfNull.Instance]);
        }
        var (top, bottom) = Write(items, root);
        objects.SetRaw(root, BribeRio.Pdf.Engine.Reading.PdfValueWriter.Serialize(new BribeRio.Pdf.Engine.Reading.PdfDictionary(new Dictionary<string, BribeRio.Pdf.Engine.Reading.PdfValue>(StringComparer.Ordinal)
        {
            ["Type"] = new BribeRio.Pdf.Engine.Reading.PdfName("Outlines"),
            ["First"] = new BribeRio.Pdf.Engine.Reading.PdfReference(top),
            ["Last"] = new BribeRio.Pdf.Engine.Reading.PdfReference(bottom),
            ["Count"] = new BribeRio.Pdf.Engine.Reading.PdfNumber(Visible(items))
        })));
        return root;
    }
    /// <summary>
    /// Counts each item plus all of its descendants, recursively.
    /// </summary>
    private static int Visible(IReadOnlyList<PdfOutlineItem> items) => items.Sum(item => 1 + Visible(item.Children));
}
