/*
 * Holds embedded file attachments: each PdfAttachment checks its file name, bytes, MIME type and
 * relationship whether it is built by its constructor or changed by an init accessor or a with
 * expression. PdfAttachmentCollection keeps an ordered list of entries, each pairing an attachment
 * with an optional PdfAttachmentSource, and looks names up by exact, case-sensitive match. Add,
 * Replace, Remove and Clear edit that list and set Modified when it changes, or in Replace's case
 * on every call. Clone copies the list so either copy can be edited alone, while the entries and
 * attachments stay shared.
 */
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine;

/// <summary>An embedded document attachment.</summary>
/// <param name="FileName">The external file name.</param>
/// <param name="Data">The attached bytes.</param>
/// <param name="MimeType">The PDF name-object subtype.</param>
/// <param name="Description">A human-readable description.</param>
/// <param name="Relationship">The PDF 2.0 document relationship.</param>
/// <param name="CreationDate">The embedded-file creation timestamp.</param>
/// <param name="ModificationDate">The embedded-file modification timestamp.</param>
public sealed record PdfAttachment(
    string FileName,
    byte[] Data,
    string MimeType = "application/octet-stream",
    string? Description = null,
    PdfAttachmentRelationship Relationship = PdfAttachmentRelationship.Unspecified,
    DateTimeOffset? CreationDate = null,
    DateTimeOffset? ModificationDate = null)
{
    /// <summary>A human-readable description.</summary>
    public string? Description { get; init; } = Description;

    /// <summary>The embedded-file creation timestamp.</summary>
    public DateTimeOffset? CreationDate { get; init; } = CreationDate;

    /// <summary>The embedded-file modification timestamp.</summary>
    public DateTimeOffset? ModificationDate { get; init; } = ModificationDate;

    /// <summary>
    /// The properties below hide the constructor parameters, so these initializers are where the
    /// constructor's arguments are checked; without them an invalid value passed to the constructor
    /// would be stored unchecked.
    /// </summary>
    private readonly string fileName = CheckName(FileName);
    /// <summary>
    /// Only null is rejected; an empty array is a valid attachment body.
    /// </summary>
    private readonly byte[] data = Data ?? throw new ArgumentNullException(nameof(Data));
    private readonly string mimeType = CheckMime(MimeType);
    private readonly PdfAttachmentRelationship relationship = CheckRelationship(Relationship);

    /// <summary>The external file name.</summary>
    public string FileName
    {
        get => fileName;
        init => fileName = CheckName(value);
    }

    /// <summary>The attached bytes.</summary>
    public byte[] Data
    {
        get => data;
        init => data = value ?? throw new ArgumentNullException(nameof(Data));
    }

    /// <summary>The PDF name-object subtype.</summary>
    public string MimeType
    {
        get => mimeType;
        init => mimeType = CheckMime(value);
    }

    /// <summary>The PDF 2.0 document relationship.</summary>
    public PdfAttachmentRelationship Relationship
    {
        get => relationship;
        init => relationship = CheckRelationship(value);
    }

    private static string CheckName(string name)
    {
        // Null, empty and all-whitespace names fail, as does any control character, so "a\tb.txt"
        // throws while "a b.txt" passes.
        if (string.IsNullOrWhiteSpace(name) || name.Any(char.IsControl))
        {
            throw new ArgumentException(
                "An attachment needs a file name without control characters.", nameof(FileName));
        }

        return name;
    }

    private static string CheckMime(string mime)
    {
        // Every character must be 0x20 to 0x7E, and there must be a slash that is neither first
        // nor last: "text/plain" passes, "/plain" fails because IndexOf returns 0, "text" fails
        // with -1, and "text/" fails on EndsWith. Extra slashes, as in "a/b/c", are allowed.
        if (string.IsNullOrWhiteSpace(mime)
            || mime.Any(c => c < (char)0x20 || c > (char)0x7E)
            || mime.IndexOf('/') <= 0
            || mime.EndsWith('/'))
        {
            throw new ArgumentException(
                "The MIME type must be printable ASCII in the form type/subtype.", nameof(MimeType));
        }

        return mime;
    }

    /// <summary>
    /// A cast such as (PdfAttachmentRelationship)99 is not a declared member, so it throws instead
    /// of being stored.
    /// </summary>
    private static PdfAttachmentRelationship CheckRelationship(PdfAttachmentRelationship value) =>
        Enum.IsDefined(value) ? value : throw new ArgumentOutOfRangeException(nameof(Relationship));
}

/// <summary>The owned collection behind <see cref="PdfDocument.Attachments"/>.</summary>
public sealed class PdfAttachmentCollection : IReadOnlyCollection<PdfAttachment>
{
    /// <summary>
    /// This is the list handed to the constructor, not a copy, so the caller and the collection
    /// share it.
    /// </summary>
    private readonly List<Entry> entries;

    internal IReadOnlyList<Entry> Entries => entries;

    internal IReadOnlyList<(PdfString Name, PdfValue Value)> ForeignTreeEntries { get; init; }
        = Array.Empty<(PdfString Name, PdfValue Value)>();

    internal IReadOnlyList<(PdfValue Value, PdfDictionary Specification)> ForeignAssociatedFiles { get; init; }
        = Array.Empty<(PdfValue Value, PdfDictionary Specification)>();

    internal bool Modified { get; private set; }

    internal PdfAttachmentCollection(List<Entry> entries)
    {
        this.entries = entries;
    }

    internal PdfFileReader? Reader { get; init; }

    /// <summary>The number of attachments.</summary>
    public int Count => entries.Count;

    /// <summary>Returns an attachment by name.</summary>
    /// <param name="fileName">The file name.</param>
    public PdfAttachment? Get(string fileName)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        // The first entry in list order wins when names repeat; the comparison is ordinal, so
        // "A.txt" does not match "a.txt".
        return entries.FirstOrDefault(e => e.Attachment.FileName == fileName)?.Attachment;
    }

    /// <summary>Returns whether an attachment exists.</summary>
    public bool Contains(string fileName) => Get(fileName) is not null;

    /// <summary>Adds a new attachment.</summary>
    public void Add(PdfAttachment attachment)
    {
        ArgumentNullException.ThrowIfNull(attachment);
        if (Contains(attachment.FileName))
        {
            throw new ArgumentException($"An attachment named '{attachment.FileName}' already exists.", nameof(attachment));
        }

        // Entries added here carry no source.
        entries.Add(new Entry(attachment, Source: null));
        Modified = true;
    }

    /// <summary>Replaces the attachment with the same file name, or adds it.</summary>
    public bool Replace(PdfAttachment attachment)
    {
        ArgumentNullException.ThrowIfNull(attachment);
        int index = entries.FindIndex(e => e.Attachment.FileName == attachment.FileName);
        // Set before the branch, so Modified becomes true even when the new attachment equals the
        // old one.
        Modified = true;
        Entry replacement = new(attachment, Source: null);
        if (index < 0)
        {
            entries.Add(replacement);
            return false;
        }

        entries[index] = replacement;
        // Entries that share the name, such as repeats, are dropped and the replacement keeps the
        // first one's place: [a.txt, b, a.txt] becomes [new a.txt, b].
        entries.RemoveAll(e => !ReferenceEquals(e, replacement) && e.Attachment.FileName == attachment.FileName);
        return true;
    }

    /// <summary>Removes an attachment by file name.</summary>
    public bool Remove(string fileName)
    {
        ArgumentNullException.ThrowIfNull(fileName);
        // Every entry with that name is removed, so repeated names go in one call.
        bool removed = entries.RemoveAll(e => e.Attachment.FileName == fileName) > 0;
        Modified |= removed;
        return removed;
    }

    /// <summary>Removes every attachment.</summary>
    public void Clear()
    {
        // Clearing an already empty collection leaves Modified as it was.
        Modified |= entries.Count > 0;
        entries.Clear();
    }

    /// <summary>Enumerates the attachments.</summary>
    public IEnumerator<PdfAttachment> GetEnumerator() => entries.Select(e => e.Attachment).GetEnumerator();

    /// <inheritdoc/>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// ToList gives the clone its own list, while the Entry records, attachments and their Data
    /// arrays stay shared with the original.
    /// </summary>
    internal PdfAttachmentCollection Clone() => new(entries.ToList())
    {
        Modified = Modified,
        Reader = Reader,
        ForeignTreeEntries = ForeignTreeEntries,
        ForeignAssociatedFiles = ForeignAssociatedFiles,
    };

    internal sealed record Entry(PdfAttachment Attachment, PdfAttachmentSource? Source);
}

internal sealed record PdfAttachmentSource(
    PdfFileReader Reader,
    PdfValue Value,
    PdfDictionary Specification,
    PdfString? Key,
    bool InNameTree,
    bool InAssociatedFiles);
