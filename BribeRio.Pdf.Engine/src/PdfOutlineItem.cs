/*
 * Positional record whose parameters feed validated backing fields. The explicit properties repeat
 * the same checks in their init accessors, so with expressions cannot bypass them.
 */
namespace BribeRio.Pdf.Engine;

/// <summary>A bookmark item. <see cref="PageIndex"/> may be -1 for a title that has no destination.</summary>
public sealed record PdfOutlineItem(
    string Title,
    int PageIndex,
    IReadOnlyList<PdfOutlineItem>? Children = null)
{
    private readonly string title = Title ?? throw new ArgumentNullException(nameof(Title));

    private readonly int pageIndex = PageIndex >= -1
        ? PageIndex
        : throw new ArgumentOutOfRangeException(nameof(PageIndex));

    /// <summary>
    /// Children are copied, so later changes to the caller's list do not reach the item.
    /// </summary>
    private readonly IReadOnlyList<PdfOutlineItem> children = Snapshot(Children);

    public string Title
    {
        get => title;
        init => title = value ?? throw new ArgumentNullException(nameof(Title));
    }

    public int PageIndex
    {
        get => pageIndex;
        init
        {
            if (value < -1)
                throw new ArgumentOutOfRangeException(nameof(PageIndex));
            pageIndex = value;
        }
    }

    public IReadOnlyList<PdfOutlineItem> Children
    {
        get => children;
        init => children = Snapshot(value);
    }

    private static IReadOnlyList<PdfOutlineItem> Snapshot(IReadOnlyList<PdfOutlineItem>? items)
    {
        // Null or empty input yields a shared empty array, so Children is never null.
        if (items is null || items.Count == 0)
            return Array.Empty<PdfOutlineItem>();
        PdfOutlineItem[] result = items.ToArray();
        // The check runs on the copy, so the stored array is guaranteed to hold no null element.
        if (result.Any(item => item is null))
            throw new ArgumentException("Outline children must not be null.", nameof(Children));
        return Array.AsReadOnly(result);
    }
}
