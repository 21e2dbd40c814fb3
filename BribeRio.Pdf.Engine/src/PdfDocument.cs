/*
 * Builds, edits and writes a complete PDF: Open parses a source into an ImportedPdfDocument kept
 * in original and wraps its pages, while new documents start empty and gain pages through AddPage,
 * InsertPage, ExtractPages or Merge. Editing state (pages, info, language, outlines, attachments,
 * XMP, conformance, form lock) is held in fields and is only applied when ToArray or Save runs
 * SerializeDocument. Serialization reserves object numbers for the catalog, page tree, Info and
 * every page, seeds a PdfImportContext so copied references land on those numbers, writes each
 * page, then builds the catalog. WriteInformation, WriteMetadata, WriteOutputIntent and
 * WriteAttachments then edit that catalog in this order, and it is serialized only after all of
 * them have run.
 */
using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace BribeRio.Pdf.Engine;
/// <summary>
/// A complete PDF document.
///
/// <inheritdoc cref="PdfDocumentInfo" select="//format"/>
/// </summary>
public sealed partial class PdfDocument
{
    /// <summary>
    /// Stays null until Attachments is first read (or the PDF/A-2B check reads it); a null value
    /// means no attachment edits were made.
    /// </summary>
    PdfAttachmentCollection? attachments;

    /// <summary>The embedded file attachments of the document.</summary>
    public PdfAttachmentCollection Attachments =>
        attachments ??= PdfAttachmentReader.Read(original);

    /// <summary>
    /// Rebuilds the catalog's EmbeddedFiles name tree and its AF array from the attachment
    /// collection, reusing copies of source file specifications and writing new ones for added
    /// attachments.
    /// </summary>
    void WriteAttachments(PdfImportContext transfer, Dictionary<string, PdfValue> catalog, PdfConformance target)
    {
        // Reading Attachments here loads the collection from the source even when it was never
        // touched, so a PDF/A-2B save also checks inherited attachments.
        if (target == PdfConformance.PdfA2B &&
            Attachments.Any(a => a.MimeType != "application/pdf"))
            throw new InvalidOperationException(
                "PDF/A-2 allows only embedded PDF files; use PdfConformance.PdfA3B for other attachments.");

        // With no edits the catalog keeps the Names and AF entries that SerializeDocument copied
        // from the source.
        if (attachments is null || !attachments.Modified) return;
        // Keyed by dictionary identity, so a specification reached through both the AF array and
        // the name tree is copied once and both places share one object.
        Dictionary<PdfDictionary, PdfValue> copies = new(ReferenceEqualityComparer.Instance);
        // Specifications that still back a current entry; the loop below uses this set to decide
        // which source associated files survive.
        HashSet<object> transferredSpecifications = attachments.Entries
            .Where(e => e.Source is not null).Select(e => e.Source!.Specification)
            .ToHashSet<object>(ReferenceEqualityComparer.Instance);
        List<(byte[] Key, PdfValue Value)> embedded = [];
        List<PdfValue> associated = [];
        // Null when the collection has no source reader; then only the collection's own entries
        // are written.
        PdfFileReader? reader = attachments.Reader;
        if (reader is not null)
        {
            foreach ((PdfValue value, PdfDictionary spec) in attachments.ForeignAssociatedFiles)
            {
                // A source associated file is kept when it carries no usable embedded stream (no
                // EF, EF not a dictionary, or an empty EF), or when its specification still backs
                // a current entry; one whose embedded attachment was removed is left out. A null
                // specification is skipped.
                if (spec is not null && (!spec.Entries.TryGetValue("EF", out PdfValue? efValue) ||
                    reader.Resolve(efValue) is not PdfDictionary efObject ||
                    efObject.Entries is not { Count: > 0 } || transferredSpecifications.Contains(spec)))
                    associated.Add(Copy(reader, value, spec));
            }
            // Name-tree entries listed as foreign are carried over under their original key bytes
            // when they resolve to a dictionary; any other value is dropped.
            foreach ((PdfString inputName, PdfValue value) in attachments.ForeignTreeEntries)
            {
                PdfDictionary? spec = reader.Resolve(value) as PdfDictionary;
                if (spec is not null) embedded.Add((inputName.Bytes, Copy(reader, value, spec)));
            }
        }
        // Entries with a source are copied as they were, and are added to the name tree only if
        // they were in it before; their AF membership comes from the loop above.
        foreach ((PdfAttachment attachment, PdfAttachmentSource? source) in attachments.Entries)
        {
            if (source is not null)
            {
                PdfValue copy = Copy(source.Reader, source.Value, source.Specification);
                if (source.InNameTree)
                    embedded.Add((source.Key?.Bytes ?? TextString(attachment.FileName).Bytes, copy));
                continue;
            }
            // Newly added attachments are written fresh and appear both in the name tree and in
            // the catalog AF array.
            PdfReference spec = new(WriteFileSpecification(attachment, transfer));
            embedded.Add((TextString(attachment.FileName).Bytes, spec));
            associated.Add(spec);
        }
        catalog.TryGetValue("Names", out PdfValue? nameValue);
        // Only a direct dictionary under Names is reused here; any other value starts a new name
        // dictionary.
        Dictionary<string, PdfValue> names = nameValue is PdfDictionary existingNames
            ? existingNames.Entries.ToDictionary(StringComparer.Ordinal)
            : new(StringComparer.Ordinal);
        // Any EmbeddedFiles tree already present is replaced by the one built from the lists
        // above.
        names.Remove("EmbeddedFiles");
        if (embedded.Count > 0)
        {
            // Name-tree keys are sorted by their raw bytes; for example "B.pdf" sorts before
            // "a.pdf" because 0x42 is less than 0x61. OrderBy is stable, so equal keys keep their
            // collection order.
            var ordered = embedded.OrderBy(entry => entry.Key,
                Comparer<byte[]>.Create((left, right) => left.AsSpan().SequenceCompareTo(right)));
            // A single flat Names array of alternating key and value, with no Kids level.
            names["EmbeddedFiles"] = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal)
            {
                ["Names"] = new PdfArray([.. ordered.SelectMany(entry => new PdfValue[] { new PdfString(entry.Key), entry.Value })])
            });
        }
        // An emptied name dictionary removes Names from the catalog instead of leaving an empty
        // dictionary.
        if (names.Count > 0) catalog["Names"] = new PdfDictionary(names);
        else catalog.Remove("Names");
        // An empty list removes AF, so removing every associated file also removes the array.
        if (associated.Count > 0) catalog["AF"] = new PdfArray(associated);
        else catalog.Remove("AF");

        // Each file specification is copied once and always referenced indirectly.
        PdfValue Copy(PdfFileReader source, PdfValue value, PdfDictionary specification)
        {
            // Returns the earlier copy so a specification used twice keeps one object number.
            if (copies.TryGetValue(specification, out PdfValue? existing)) return existing;
            PdfValue copy = transfer.Copy(source, value);
            // A direct copy is added as a new indirect object so every caller receives a
            // PdfReference.
            if (copy is not PdfReference) copy = new PdfReference(transfer.Add(copy));
            return copies[specification] = copy;
        }
    }

    // Writes the embedded file stream and its file specification; returns the specification's object number.
    int WriteFileSpecification(PdfAttachment attachment, PdfImportContext transfer)
    {
        // Size, CheckSum and the compressed stream are all derived from this uncompressed data.
        byte[] data = attachment.Data;
        Dictionary<string, PdfValue> parameters = new(StringComparer.Ordinal)
        {
            ["Size"] = new PdfNumber(data.Length),
        };
        // CreationDate is written only when the attachment has one; it has no fallback.
        if (attachment.CreationDate is { } created)
            parameters["CreationDate"] = new PdfString(
                Encoding.ASCII.GetBytes(PdfDate.Format(created)));
        // ModDate falls back to the document's modification date, then its creation date; with
        // none of the three set, no ModDate is written.
        if ((attachment.ModificationDate ?? info.ModificationDate ?? info.CreationDate) is { } modified)
            parameters["ModDate"] = new PdfString(
                Encoding.ASCII.GetBytes(PdfDate.Format(modified)));
        // The MD5 hash of the uncompressed bytes is stored as a 16-byte binary string.
        parameters["CheckSum"] = new PdfString(System.Security.Cryptography.MD5.HashData(data));
        // The MIME type becomes the stream's Subtype name, and the data is Flate-compressed to
        // match the Filter entry.
        PdfReference stream = new(transfer.Add(new PdfStream(new(
            new Dictionary<string, PdfValue>(StringComparer.Ordinal)
            {
                ["Type"] = new PdfName("EmbeddedFile"),
                ["Subtype"] = new PdfName(attachment.MimeType),
                ["Params"] = new PdfDictionary(parameters),
                ["Filter"] = new PdfName("FlateDecode"),
            }), PdfSyntax.Compress(data))));
        // F uses plain ASCII when the name allows it, while UF is always in the PDF text encoding.
        var specification = new Dictionary<string, PdfValue>(StringComparer.Ordinal)
        {
            ["Type"] = new PdfName("Filespec"),
            ["F"] = TextString(attachment.FileName),
            ["UF"] = PdfTextEncoding.Encode(attachment.FileName),
        };
        // Empty or null descriptions produce no Desc entry.
        if (!string.IsNullOrEmpty(attachment.Description)) specification["Desc"] = TextString(attachment.Description!);
        // The relationship is written as the enum member's name.
        specification["AFRelationship"] = new PdfName(attachment.Relationship.ToString());
        // F and UF both point to the same embedded stream object.
        specification["EF"] = new PdfDictionary(new(StringComparer.Ordinal)
        {
            ["F"] = stream, ["UF"] = stream,
        });
        // The returned number is the specification dictionary's, not the stream's.
        return transfer.Add(new PdfDictionary(specification));
    }

    // Printable ASCII stays as plain bytes; other text uses the PDF text encoding.
    static PdfString TextString(string text) =>
        text.All(c => c is >= '\x20' and <= '\x7E')
            ? new(Encoding.ASCII.GetBytes(text)) : PdfTextEncoding.Encode(text);
    /// <summary>
    /// Holds the current, editable Info values; WriteInformation compares them with infoBaseline.
    /// </summary>
    PdfDocumentInfo info = new();
    /// <summary>
    /// Snapshot taken by Open of the source Info values; only keys that differ from it are
    /// rewritten.
    /// </summary>
    PdfDocumentInfo? infoBaseline;
    string? language;
    /// <summary>
    /// Set by every Language assignment, including one that stores the same value or null, and
    /// makes the save write or remove Lang.
    /// </summary>
    bool languageChanged;
    /// <summary>
    /// pagesOnly marks output that carries pages without document-wide structures; keepOutlines
    /// keeps the source outlines in that mode.
    /// </summary>
    bool pagesOnly, keepOutlines;
    /// <summary>
    /// The opened source document, or null for documents built from scratch, extracted in
    /// pages-only mode, or merged.
    /// </summary>
    ImportedPdfDocument? original;

    /// <summary>Standard document metadata (in the legacy /Info dictionary).</summary>
    public PdfDocumentInfo Info => info;
    /// <summary>Natural language of the document (e.g. <c>"de-DE"</c>), or <c>null</c> if unset. Tagged PDFs use it for <c>/Lang</c>.</summary>
    public string? Language
    {
        get => language;
        set
        {
            // Null clears the language; otherwise 1 to 64 characters from '!' to '~' are required,
            // so a space, as in "de DE", is rejected.
            if (value is not null && (value.Length == 0 || value.Length > 64 ||
                value.Any(c => c is < '!' or > '~')))
                throw new ArgumentException("A language tag such as \"de-DE\" is expected.", nameof(value));
            language = value;
            // Marks the change even when the value is unchanged, so the save rewrites Lang from
            // this field.
            languageChanged = true;
        }
    }

    /// <summary>
    /// Reads the catalog Lang entry as text; the only call passes a just-opened document, so source
    /// is not null there.
    /// </summary>
    static string? ReadLanguage(ImportedPdfDocument? source)
    {
        if (source!.Reader.Catalog.Entries.TryGetValue("Lang", out PdfValue? lang) &&
            source.Reader.Resolve(lang) is PdfString text)
            return PdfTextEncoding.Decode(text);
        return null;
    }

    static byte[]? PermanentIdentifier(ImportedPdfDocument? primary)
    {
        // Takes the first element of the trailer ID array and accepts 1 to 256 bytes; anything
        // missing or malformed yields null.
        if (primary is null || !primary.Reader.Trailer.Entries.TryGetValue("ID", out PdfValue? id) ||
            primary.Reader.Resolve(id) is not PdfArray { Items.Count: > 0 } array ||
            primary.Reader.Resolve(array.Items[0]) is not PdfString { Bytes.Length: > 0 and <= 256 } permanent)
            return null;
        return permanent.Bytes;
    }

    /// <summary>
    /// Builds the Info dictionary from the primary source's entries plus the edits made here, and
    /// reports in changed the standard keys that were written or removed.
    /// </summary>
    Dictionary<string, PdfValue> WriteInformation(ImportedPdfDocument? primary, PdfImportContext transfer,
        out HashSet<string> changed)
    {
        changed = new(StringComparer.Ordinal);
        // Source entries are copied first, so keys not edited here, including unknown ones,
        // survive.
        Dictionary<string, PdfValue> information = primary is null ? new(StringComparer.Ordinal) :
            primary.Info().Entries.ToDictionary(e => e.Key, e => transfer.Copy(primary.Reader, e.Value), StringComparer.Ordinal);
        // No primary means no baseline and every nonempty value is written; an opened original
        // compares with its snapshot; a lone source without an original compares with an empty
        // Info, so only values set here override the source.
        PdfDocumentInfo? baseline = primary is null ? null : original is not null ? infoBaseline : new();

        foreach (string key in PdfDocumentInfo.TextKeys)
        {
            string current = info.Text(key);
            // Unchanged keys keep their copied source value exactly as it was.
            if (baseline is not null && current == baseline.Text(key)) continue;
            // An empty value removes the key; when there was nothing to remove the key is not
            // counted as changed.
            if (current.Length > 0) information[key] = PdfTextEncoding.Encode(current);
            else if (!information.Remove(key)) continue;
            // The changed set tells WriteMetadata which XMP properties to update in a preserved
            // packet.
            changed.Add(key);
        }
        foreach (string key in PdfDocumentInfo.DateKeys)
        {
            DateTimeOffset? current = info.Date(key);
            // DateTimeOffset equality compares instants only, so the offset is compared too; for
            // example 12:00 at +02:00 and 10:00 at +00:00 are equal instants but differ here and
            // are rewritten.
            if (baseline is not null && current == baseline.Date(key) &&
                current?.Offset == baseline.Date(key)?.Offset) continue;
            if (current is { } date) information[key] = new PdfString(Encoding.ASCII.GetBytes(PdfDate.Format(date)));
            else if (!information.Remove(key)) continue;
            changed.Add(key);
        }
        foreach ((string key, string value) in info.CustomInfo)
        {
            // Checked at save time, so an invalid key added to CustomInfo surfaces as an exception
            // from ToArray or Save.
            if (string.IsNullOrEmpty(key) || PdfDocumentInfo.IsReservedKey(key))
                throw new InvalidOperationException($"CustomInfo must not use the empty or standard Info key '{key}'.");
            // Custom values are written when new or changed; a null value becomes an empty text
            // string.
            if (baseline is null || !baseline.CustomInfo.TryGetValue(key, out string? previous) ||
                previous != value)
                information[PdfDocumentInfo.NameFromKey(key)] = PdfTextEncoding.Encode(value ?? "");
        }
        // Custom keys present in the baseline but removed since then are removed from the output.
        if (baseline is not null)
            foreach (string key in baseline.CustomInfo.Keys.Where(key => !info.CustomInfo.ContainsKey(key)))
                information.Remove(PdfDocumentInfo.NameFromKey(key));
        return information;
    }

    /// <summary>The document title; shortcut for <see cref="Info"/>.</summary>
    public string Title
    {
        get => Info.Title;
        set => Info.Title = value;
    }

    /// <summary>The document author; shortcut for <see cref="Info"/>.</summary>
    public string Author
    {
        get => Info.Author;
        set => Info.Author = value;
    }

    /// <summary>The document subject; shortcut for <see cref="Info"/>.</summary>
    public string Subject
    {
        get => Info.Subject;
        set => Info.Subject = value;
    }

    /// <summary>The number of pages in the document.</summary>
    public int PageCount => pages.Count;
    /// <summary>
    /// Page order in this list is the output order; SerializeDocument reserves one object number
    /// per entry.
    /// </summary>
    readonly List<PdfPage> pages = [];
    /// <summary>Adds a page. Dimensions are in points, origin at the bottom left.</summary>
    public PdfPage AddPage(double width = 595.275590551, double height = 841.88976378)
    {
        // Adding a page counts as a topology change, so signed or structurally constrained sources
        // reject it.
        EnsureTopologyChangeAllowed();
        PdfSyntax.Positive(width, nameof(width));
        PdfSyntax.Positive(height, nameof(height));
        // Reasonable upper and lower bounds: prevents degenerate and absurdly large pages.
        if (width > 14400 || height > 14400) throw new ArgumentOutOfRangeException(nameof(width),
            "Page dimensions must not exceed 14400 points.");
        // The new page has no imported source, so it is written with only its own content stream.
        PdfPage page = new(width, height);
        pages.Add(page);
        return page;
    }

    /// <summary>Serializes the document.</summary>
    public byte[] ToArray() => ToArray(null);

    /// <summary>Serializes the document using the supplied options.</summary>
    public byte[] ToArray(PdfSaveOptions? options)
    {
        // The plain serialization comes first; an object-stream pass rewrites it only when the
        // options or Security need one.
        byte[] output = SerializeDocument();
        if (!PdfObjectStreamWriter.IsNeeded(options, Security)) return output;
        // Null options are replaced by default options here.
        return PdfObjectStreamWriter.Write(output, options ?? new(), Security);
    }

    /// <summary>Writes the serialized PDF to an empty, writable stream.</summary>
    public void Save(Stream stream) => Save(stream, null);

    /// <summary>Writes the serialized PDF with the supplied save options.</summary>
    public void Save(Stream stream, PdfSaveOptions? options)
    {
        ArgumentNullException.ThrowIfNull(stream);
        if (!stream.CanWrite) throw new ArgumentException("The destination must be writable.", nameof(stream));
        // A seekable stream must start at zero; a non-seekable one is written at its current
        // point.
        if (stream.CanSeek && stream.Position != 0)
            throw new ArgumentException("The destination must be positioned at zero.", nameof(stream));
        // The document is serialized before the stream is touched, so a failed save leaves the
        // destination unchanged.
        byte[] data = ToArray(options);
        // Truncation removes any bytes left from earlier, longer content.
        if (stream.CanSeek) stream.SetLength(0);
        stream.Write(data);
    }

    /// <summary>Serializes and atomically replaces a file.</summary>
    public void Save(string path) => Save(path, null);

    /// <summary>Atomically serializes with the supplied save options.</summary>
    public void Save(string path, PdfSaveOptions? options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // Serialization finishes before PdfAtomicFile.Write is called, so a failure here does not
        // reach the file.
        byte[] data = ToArray(options);
        PdfAtomicFile.Write(path, stream => stream.Write(data));
    }

    /// <summary>
    /// Produces the file bytes; every ToArray and Save overload ends here.
    /// </summary>
    byte[] SerializeDocument()
    {
        // Checked first, before any conformance or merge check.
        if (pages.Count == 0) throw new InvalidOperationException("A PDF needs at least one page.");
        // Conformance may read and parse the source XMP to detect the level when none was set.
        PdfConformance conformance = Conformance;
        EnsureConformanceCompatible(conformance);
        EnsureMergeSupported();
        // Finish every ordinary canvas before the page tree is emitted, so operators
        // recorded after earlier saves can never be omitted or attached to another page.
        foreach (PdfPage page in pages) { page.Canvas.ValidateComplete(); page.Underlay.ValidateComplete(); }
        // Distinct source documents in order of first use, with the original appended if no page
        // came from it.
        ImportedPdfDocument[] sources = Sources();
        // Page-only output keeps no document-wide structures; otherwise the original
        // or the single source provides them.
        ImportedPdfDocument? primary = pagesOnly ? null : original ?? (sources.Length == 1 ? sources[0] : null);
        PdfObjects objects = new();
        // The catalog, page tree, Info and page numbers are reserved up front so annotations,
        // outlines and copied references can point to them before they are written.
        int catalogId = objects.Reserve();
        int pagesId = objects.Reserve();
        int infoId = objects.Reserve();
        // ids[i] is the object number of pages[i].
        int[] ids = pages.Select(_ => objects.Reserve()).ToArray();
        // The transfer enforces the read limit on the number of objects copied.
        PdfImportContext transfer = new(objects, readOptions.MaxObjectCount);
        foreach (ImportedPdfDocument source in sources)
        {
            // Source pages are first seeded with 0 and tree nodes and catalogs with the new tree
            // and catalog numbers, so copied references to them map onto these numbers rather than
            // onto fresh copies; selected pages are re-seeded with their own numbers below.
            foreach (ImportedPdfPage page in source.Pages) transfer.Seed(source.Reader, page.Reference, 0);
            foreach (PdfReference node in source.PageTreeNodes) transfer.Seed(source.Reader, node, pagesId);
            if (source.Reader.Trailer.Entries["Root"] is PdfReference root) transfer.Seed(source.Reader, root, catalogId);
            // A page imported more than once maps to the first output position; for example with
            // copies at positions 2 and 5, references to that page go to the object of position 2.
            foreach (var selected in pages.Select((p, i) => (Page: p, Id: ids[i]))
                .Where(p => p.Page.Imported?.Document == source).GroupBy(p => p.Page.Imported!.Reference))
                transfer.Seed(source.Reader, selected.Key, selected.First().Id);
        }
        // The form lock needs rewrites registered before any copying, and only applies when
        // primary is the opened original.
        if (formFieldsLocked && primary is not null && primary == original)
            RegisterFormLock(primary, transfer);

        // Interpolation is allowed only when no PDF/A level is targeted.
        PdfResources resources = new(objects, FindResourcePrefix())
        {
            Import = transfer,
            AllowInterpolation = conformance == PdfConformance.None,
            MissingGlyphs = MissingGlyphPolicy,
        };
        // Shared across pages so one appearance stream used by widgets on several pages is copied
        // once.
        Dictionary<(PdfFileReader Reader, PdfReference Widget), int> widgetCopies = new();
        for (int index = 0; index < pages.Count; index++)
        {
            PdfPage page = pages[index];
            ImportedPdfPage? imported = page.Imported;
            PdfContent canvas = new(resources) { Visible = page.CanvasArea };
            // Pages without underlay content allocate no separate buffer for it.
            PdfContent? underlay = page.Underlay.HasContent ? new(resources)
            { Visible = page.CanvasArea } : null;
            // The underlay is wrapped in its own save/restore pair with the canvas matrix and then
            // adopted by the canvas content.
            if (underlay is not null)
            {
                underlay.Append("q\n" + page.CanvasMatrix());
                page.Underlay.Write(underlay);
                underlay.Append("Q\n");
                canvas.Adopt(underlay);
            }
            // User operators follow the preserved page layers.
            canvas.Append("q\n" + page.CanvasMatrix());
            // The canvas operators are recorded after the underlay, so ResourceValues below covers
            // both layers.
            page.Canvas.Write(canvas);
            canvas.Append("Q\n");
            PdfDictionary pageResources = canvas.ResourceValues();
            // Widgets are flattened only for imported pages in pages-only output; otherwise the
            // result is an empty operator string and no XObjects.
            var widgets = pagesOnly && imported is not null
                ? FlattenWidgets(imported, transfer, resources.Prefix, widgetCopies)
                : ("", new Dictionary<string, PdfValue>());
            // The flattened appearances become XObjects in the page resources under prefixed
            // names.
            if (widgets.Item2.Count > 0)
                pageResources = WithXObjects(pageResources, widgets.Item2);
            // Entries rebuilt below are excluded; in pages-only mode StructParents, B and AF are
            // dropped as well.
            var merged = imported?.Dictionary.Entries
                .Where(e => e.Key is not ("Type" or "Parent" or "Resources" or "Contents" or "MediaBox" or "CropBox" or "Rotate" or "Annots"))
                .Where(e => !pagesOnly || !PagesOnlyDropsPageEntry(e.Key))
                .ToDictionary(e => e.Key, e => transfer.Copy(imported.Document.Reader, e.Value), StringComparer.Ordinal)
                ?? new Dictionary<string, PdfValue>(StringComparer.Ordinal);
            merged["Type"] = new PdfName("Page");
            merged["Parent"] = new PdfReference(pagesId);
            merged["MediaBox"] = RectangleValue(page.MediaBox);
            // CropBox is written when it differs from MediaBox or when the source page had one.
            if (page.CropBox != page.MediaBox || imported?.Dictionary.Entries.ContainsKey("CropBox") == true)
                merged["CropBox"] = RectangleValue(page.CropBox);
            merged["Rotate"] = new PdfNumber(page.Rotation);
            // Source resources are merged with the new ones; MergeResources throws on a name
            // collision.
            merged["Resources"] = MergeResources(imported, pageResources, transfer);
            List<PdfValue> contents = [];
            // For an imported page the stream order is: underlay, a save if the canvas has
            // content, a save if widgets were flattened, the source streams, a restore plus widget
            // drawing, a restore, then the canvas stream added below.
            if (imported is not null)
            {
                // A separate compressed stream holds the underlay so it draws beneath the
                // preserved source content.
                if (underlay is not null)
                    contents.Add(new PdfReference(objects.AddStream(
                        "/Filter /FlateDecode",
                        PdfSyntax.Compress(PdfSyntax.Ascii(underlay.ToString())))));
                if (page.Canvas.HasContent)
                    contents.Add(new PdfReference(objects.AddStream("", PdfSyntax.Ascii("q\n"))));
                // Preserved annotation appearances can change the graphics state without
                // a balanced restore. Reset it before any later app-generated content.
                if (widgets.Item1.Length > 0)
                    contents.Add(new PdfReference(objects.AddStream("", PdfSyntax.Ascii("q\n"))));
                if (imported.Dictionary.Entries.TryGetValue("Contents", out PdfValue? content))
                {
                    // Contents may be a single stream or an array of them; a null value adds
                    // nothing.
                    PdfValue resolved = imported.Document.Reader.Resolve(content);
                    if (resolved is PdfArray array) foreach (PdfValue item in array.Items) AppendContent(item);
                    else if (resolved is not PdfNull) AppendContent(content);
                }
                // Restore the graphics state around the existing operations to prevent
                // unbalanced saves, transforms, clips, opacity and overprint changes.
                if (widgets.Item1.Length > 0)
                    contents.Add(new PdfReference(objects.AddStream("", PdfSyntax.Ascii("\nQ\n" + widgets.Item1))));
                if (page.Canvas.HasContent)
                    contents.Add(new PdfReference(objects.AddStream("", PdfSyntax.Ascii("\nQ\n"))));
                // A page marked with AnnotationsRemoved gets none, and an empty result leaves
                // Annots out.
                PdfArray copiedAnnotations = page.AnnotationsRemoved ? new PdfArray([])
                    : CopyAnnotations(imported, ids[index], transfer, objects, pagesOnly);
                if (copiedAnnotations.Items.Count > 0) merged["Annots"] = copiedAnnotations;
            }
            // New pages get one stream holding underlay and canvas together; imported pages add
            // the canvas stream only when it has content, because their underlay is already a
            // separate stream.
            if (imported is null || page.Canvas.HasContent)
                contents.Add(new PdfReference(objects.AddStream("/Filter /FlateDecode",
                    PdfSyntax.Compress(PdfSyntax.Ascii((imported is null
                        ? underlay?.ToString() : null) + canvas.ToString())))));
            if (contents.Count > 0) merged["Contents"] = new PdfArray(contents);
            // The page dictionary is written to the number reserved for this position.
            objects.SetRaw(ids[index], PdfValueWriter.Serialize(new PdfDictionary(merged)));

            // Copies one imported content stream and adds it as an indirect object.
            void AppendContent(PdfValue value)
            {
                // Every entry must be a stream, otherwise the save fails with FormatException.
                if (imported.Document.Reader.Resolve(value) is not PdfStream)
                    throw new FormatException("Page Contents must contain stream objects.");
                PdfValue copied = transfer.Copy(imported.Document.Reader, value);
                // Direct copies are turned into indirect objects, since Contents here lists
                // references.
                contents.Add(copied is PdfReference ? copied
                    : new PdfReference(transfer.Add(copied)));
            }
        }
        // Runs after all pages have recorded their resource use.
        resources.Complete();

        bool attachmentsChanged = attachments?.Modified ?? false;
        // Entries rebuilt below are skipped; AF is skipped only when attachments were edited,
        // since WriteAttachments then rebuilds it.
        Dictionary<string, PdfValue> catalog = primary is null ? new(StringComparer.Ordinal) :
            primary.Reader.Catalog.Entries.Where(e => e.Key is not ("Type" or "Pages" or "Outlines" or "Names" or "Dests") && (!attachmentsChanged || e.Key != "AF"))
                .ToDictionary(e => e.Key, e => transfer.Copy(primary.Reader, e.Value), StringComparer.Ordinal);
        catalog["Type"] = new PdfName("Catalog");
        catalog["Pages"] = new PdfReference(pagesId);
        // Without a primary the field is authoritative; with one, Lang is touched only after an
        // explicit Language assignment.
        if (languageChanged || primary is null)
        {
            if (language is null) catalog.Remove("Lang");
            else catalog["Lang"] = new PdfString(Encoding.ASCII.GetBytes(language));
        }
        // A direct AcroForm is locked here; a referenced one was registered for rewriting earlier.
        if (formFieldsLocked && primary is not null && primary == original)
            LockDirectAcroForm(primary, transfer, catalog);
        // Retain all document-wide destination and JavaScript name trees. The new
        // /Dests dictionary below overrides a same-named stale copied legacy table.
        if (primary is not null)
        {
            if (primary.Reader.Catalog.Entries.TryGetValue("Names", out PdfValue? names))
            {
                PdfValue resolved = primary.Reader.Resolve(names);
                if (resolved is PdfDictionary nameDictionary)
                    catalog["Names"] = PdfNamedDestinationTransfer.CopyNames(primary.Reader,
                        attachmentsChanged ? new(nameDictionary.Entries.Where(e => e.Key != "EmbeddedFiles")
                            .ToDictionary(StringComparer.Ordinal)) : nameDictionary, value => transfer.Copy(primary.Reader, value));
                else if (resolved is not PdfNull) throw new FormatException("Catalog Names must be a dictionary.");
            }
            if (primary.Reader.Catalog.Entries.TryGetValue("Dests", out PdfValue? legacyDests))
            {
                PdfValue resolved = primary.Reader.Resolve(legacyDests);
                if (resolved is PdfDictionary legacy)
                    catalog["Dests"] = PdfNamedDestinationTransfer.CopyLegacy(primary.Reader, legacy,
                        value => transfer.Copy(primary.Reader, value));
                else if (resolved is not PdfNull) throw new FormatException("Catalog Dests must be a dictionary.");
            }
        }
        // Edited outlines supersede an outline map of untouched imported input. Preserving
        // an explicit empty list keeps bookmark removal effective across save/open cycles.
        int outlinesId = outlineItems is not null
            ? PdfOutlineWriter.Write(objects, outlineItems, ids, pages)
            : PdfOutlineTransfer.Write(objects, OutlineSources(sources), transfer.Copy);
        // A result of 0 means no outline was written, and the catalog gets no Outlines entry.
        if (outlinesId != 0) catalog["Outlines"] = new PdfReference(outlinesId);
        if (primary is not null && primary.Reader.Catalog.Entries.TryGetValue("OpenAction", out PdfValue? action))
        {
            // Null local mapping: only the global transfer mappings apply.
            PdfValue copied = CopyDestinationOrAction(primary.Reader, action, transfer, null);
            // A destination that cannot be shown in the output removes OpenAction.
            if (copied is PdfNull) catalog.Remove("OpenAction");
            else catalog["OpenAction"] = copied;
        }
        // Info is built first because WriteMetadata needs both its values and the set of changed
        // keys.
        Dictionary<string, PdfValue> information = WriteInformation(primary, transfer,
            out HashSet<string> changedInfo);
        WriteMetadata(primary, transfer, objects, catalog, information, changedInfo, conformance);
        WriteOutputIntent(objects, catalog, conformance);
        WriteAttachments(transfer, catalog, conformance);
        // The catalog is serialized only after metadata, output intent and attachments have
        // finished editing it.
        objects.SetRaw(infoId, PdfValueWriter.Serialize(new PdfDictionary(information)));
        objects.SetRaw(catalogId, PdfValueWriter.Serialize(new PdfDictionary(catalog)));
        // The page tree is a single flat node listing every page object in order.
        objects.SetRaw(pagesId, PdfValueWriter.Serialize(new PdfDictionary(new(StringComparer.Ordinal)
        { ["Type"] = new PdfName("Pages"), ["Count"] = new PdfNumber(pages.Count),
          ["Kids"] = new PdfArray(ids.Select(id => (PdfValue)new PdfReference(id)).ToList()) })));
        byte[]? permanent = PermanentIdentifier(primary);
        // Runs after every step that copies through or registers rewrites with the transfer.
        transfer.Complete();
        // PDF/A does not allow interpolation. Re-encoded images are already compliant,
        // so only preserved image streams require a single bounded raw-data scan.
        if (conformance != PdfConformance.None) objects.Rewrite(PdfImageInterpolation.Remove);
        // PDF/A output and inputs up to PDF 1.7 are written as 1.7; only PDF 2.0 input keeps 2.0.
        string version = conformance != PdfConformance.None || !sources.Any(s => s.Reader.Version == "2.0") ? "1.7" : "2.0";
        // The version goes in the file header, and the permanent identifier is reused in the
        // output ID.
        return PdfFileIdentifier.Apply(objects.Finish(catalogId, infoId, version, PdfFileIdentifier.TrailerEntry(permanent)), permanent);
    }

    /// <summary>
    /// Chooses a name prefix for added resources that no name in the imported pages' resource
    /// categories starts with.
    /// </summary>
    string FindResourcePrefix()
    {
        // New pages have private unreferenced resources, so the default namespace cannot shadow anything.
        if (pages.All(p => p.Imported is null)) return "";
        // Only Font, XObject, ExtGState, Shading and Pattern names are collected, and only from
        // direct or resolvable dictionaries.
        HashSet<string> names = new(StringComparer.Ordinal);
        foreach (ImportedPdfPage page in pages.Select(p => p.Imported).OfType<ImportedPdfPage>())
            foreach (string category in new[] { "Font", "XObject", "ExtGState", "Shading", "Pattern" })
                if (page.Resources.Entries.TryGetValue(category, out PdfValue? value) &&
                    page.Document.Reader.Resolve(value) is PdfDictionary dictionary)
                    names.UnionWith(dictionary.Entries.Keys);
        string prefix = "OO_";
        // Tries "OO_", then "OO1_", "OO2_", and so on; for example a page with a font named
        // "OO_F1" leads to "OO1_".
        for (int counter = 0; names.Any(n => n.StartsWith(prefix, StringComparison.Ordinal)); ) prefix = $"OO{++counter}_";
        return prefix;
    }

    /// <summary>
    /// Returns new resources with extra XObjects; the input dictionary is not changed.
    /// </summary>
    static PdfDictionary WithXObjects(PdfDictionary resources, Dictionary<string, PdfValue> xobjects)
    {
        Dictionary<string, PdfValue> entries = new(resources.Entries, StringComparer.Ordinal);
        // An existing XObject entry is kept only when it is a direct dictionary; any other value
        // is replaced.
        Dictionary<string, PdfValue> newXObjects = entries.TryGetValue("XObject", out PdfValue? value) &&
            value is PdfDictionary existing ? new(existing.Entries, StringComparer.Ordinal) : new(StringComparer.Ordinal);
        // Add throws on a duplicate name.
        foreach ((string name, PdfValue resource) in xobjects) newXObjects.Add(name, resource);
        entries["XObject"] = new PdfDictionary(newXObjects);
        return new(entries);
    }

    /// <summary>
    /// Writes the box as [X Y Right Top], the lower-left and upper-right corners.
    /// </summary>
    static PdfArray RectangleValue(PdfRectangle box) => new([
        new PdfNumber(box.X), new PdfNumber(box.Y), new PdfNumber(box.Right), new PdfNumber(box.Top)]);

    /// <summary>
    /// Copies the source page's resources and joins each category of additions with the same source
    /// category.
    /// </summary>
    static PdfDictionary MergeResources(ImportedPdfPage? source, PdfDictionary additions, PdfImportContext transfer)
    {
        Dictionary<string, PdfValue> merged = source is null ? new(StringComparer.Ordinal) :
            source.Resources.Entries.ToDictionary(e => e.Key, e => transfer.Copy(
                source.Document.Reader, e.Value), StringComparer.Ordinal);
        // Categories only the source has keep their copied value unchanged, references included.
        foreach ((string category, PdfValue valueObject) in additions.Entries)
        {
            // Each added category is combined with the source page's category of the same name.
            Dictionary<string, PdfValue> dictionary = new(StringComparer.Ordinal);
            if (source is not null && source.Resources.Entries.TryGetValue(category, out PdfValue? value))
            {
                // A category that does not resolve to a dictionary fails the save.
                if (source.Document.Reader.Resolve(value) is not PdfDictionary transferred)
                    throw new FormatException("Invalid PDF resource category.");
                foreach (KeyValuePair<string, PdfValue> entry in transferred.Entries)
                    dictionary[entry.Key] = transfer.Copy(source.Document.Reader, entry.Value);
            }
            // Added writer resources must not collide with the source names.
            foreach (KeyValuePair<string, PdfValue> entry in ((PdfDictionary)valueObject).Entries)
                dictionary.Add(entry.Key, entry.Value);
            // The joined category is always written as a direct dictionary.
            merged[category] = new PdfDictionary(dictionary);
        }
        return new PdfDictionary(merged);
    }

    /// <summary>
    /// Copies one imported page's annotations as new objects owned by pageId and returns the array
    /// of those that can be shown.
    /// </summary>
    static PdfArray CopyAnnotations(ImportedPdfPage page, int pageId, PdfImportContext transfer,
        PdfObjects objects, bool pagesOnly = false)
    {
        var reader = page.Document.Reader;
        List<PdfValue> output = [];
        // A missing or null Annots entry yields an empty array.
        if (!page.Dictionary.Entries.TryGetValue("Annots", out PdfValue? value)
            || reader.Resolve(value) is PdfNull) return new PdfArray(output);
        if (reader.Resolve(value) is not PdfArray annotations)
            throw new FormatException("Page Annots must be an array.");
        // Local mappings send references to this source page, and to the page's annotations added
        // below, to the new numbers, even when the page appears more than once in the output.
        Dictionary<PdfReference, int> local = new() { [page.Reference] = pageId };
        List<(PdfDictionary Dictionary, int Id)> work = [];
        foreach (PdfValue item in annotations.Items)
        {
            // Referenced annotations are read through transfer.Read, and direct ones are resolved
            // as they are.
            PdfValue resolved = item is PdfReference raw ? reader.Resolve(transfer.Read(reader, raw)) : reader.Resolve(item);
            if (resolved is PdfNull) continue;
            if (resolved is not PdfDictionary annotation) throw new FormatException("Annotation must be a dictionary.");
            // Form widgets are skipped in pages-only mode, where FlattenWidgets draws them into
            // the content instead.
            if (pagesOnly && IsFormAnnotation(reader, annotation)) continue;
            int id = objects.Reserve();
            work.Add((annotation, id));
            if (item is PdfReference rawReference)
            {
                // TryAdd keeps the first number when one annotation is listed twice.
                local.TryAdd(rawReference, id);
                // Only the first page copy claims the global mapping; later duplicates rely on the
                // local table.
                if (!transfer.HasMapping(reader, rawReference)) transfer.Seed(reader, rawReference, id);
            }
        }
        // Second pass, after every annotation has a number, so Popup and Parent links between
        // annotations resolve to the new copies.
        foreach ((PdfDictionary source, int id) in work)
        {
            // Parent pages, destinations and actions are reconstructed in the new document.
            IEnumerable<KeyValuePair<string, PdfValue>> entries = source.Entries
                .Where(e => e.Key is not ("P" or "Dest" or "A"))
                .Where(e => !pagesOnly || e.Key is not "StructParent");
            Dictionary<string, PdfValue> copied = entries.ToDictionary(e => e.Key,
                e => transfer.Copy(reader, e.Value, local), StringComparer.Ordinal);
            // P always names the new page, whatever the source said.
            copied["P"] = new PdfReference(pageId);
            // An unpublished annotation is still written as null so its reserved number is filled,
            // but it is left out of Annots.
            bool published = true;
            // Named/page destinations become a concrete page array instead of a name-tree lookup.
            if (source.Entries.TryGetValue("Dest", out PdfValue? dest))
            {
                PdfValue resolvedDestination = PdfDestinationResolver.Resolve(reader, dest);
                PdfValue destinationCopy = transfer.Copy(reader, resolvedDestination, local);
                // A destination that copies to an empty array or to one whose first item is null
                // cannot be shown, so the whole annotation is withheld.
                if (destinationCopy is PdfArray { Items.Count: > 0 } && destinationCopy is not PdfArray { Items: [PdfNull, ..] })
                    copied["Dest"] = destinationCopy;
                else published = false;
            }
            if (source.Entries.TryGetValue("A", out PdfValue? actionValue))
            {
                PdfValue copiedAction = CopyDestinationOrAction(reader, actionValue, transfer, local);
                // A null action result also withholds the annotation.
                if (copiedAction is PdfNull) published = false;
                else copied["A"] = copiedAction;
            }
            objects.SetRaw(id, PdfValueWriter.Serialize(published ? new PdfDictionary(copied) : PdfNull.Instance));
            if (published) output.Add(new PdfReference(id));
        }
        return new PdfArray(output);
    }

    /// <summary>
    /// Copies an action dictionary, or resolves a destination into an explicit page array; returns
    /// PdfNull when the destination cannot be shown.
    /// </summary>
    static PdfValue CopyDestinationOrAction(PdfFileReader reader, PdfValue value, PdfImportContext transfer,
        Dictionary<PdfReference, int>? local)
    {
        // Action dictionaries are copied with their references mapped through the local table.
        if (reader.Resolve(value) is PdfDictionary)
            return PdfActionTransfer.Copy(reader, value, item => transfer.Copy(reader, item, local));
        // Destinations, named ones too, become explicit page arrays.
        PdfValue destination = transfer.Copy(reader, PdfDestinationResolver.Resolve(reader, value), local);
        // The same empty-array or null-page test as CopyAnnotations applies.
        return destination is PdfArray { Items.Count: > 0 } && destination is not PdfArray { Items: [PdfNull, ..] }
            ? destination : PdfNull.Instance;
    }

    /// <summary>The number of direct fields in a preserved AcroForm.</summary>
    public int FormFieldCount => !pagesOnly && original is not null
        ? TopLevelFields(original).Count : 0;

    /// <summary>
    /// Marks all fields and both directly referenced and page-embedded widgets read-only,
    /// while clearing AcroForm's viewer regeneration flag.
    /// </summary>
    public int LockFormFields()
    {
        // Locking only takes effect at save time, and only when the original has at least one
        // field.
        int count = FormFieldCount;
        if (count > 0) formFieldsLocked = true;
        return count;
    }

    /// <summary>
    /// Lists the AcroForm Fields items that resolve to dictionaries; any missing or malformed link
    /// yields an empty list.
    /// </summary>
    static List<PdfValue> TopLevelFields(ImportedPdfDocument source)
    {
        PdfFileReader reader = source.Reader;
        if (!reader.Catalog.Entries.TryGetValue("AcroForm", out PdfValue? acroValue) ||
            reader.Resolve(acroValue) is not PdfDictionary acroForm ||
            !acroForm.Entries.TryGetValue("Fields", out PdfValue? fieldsValue) ||
            reader.Resolve(fieldsValue) is not PdfArray fields)
            return [];
        return fields.Items.Where(item => reader.Resolve(item) is PdfDictionary).ToList();
    }

    // Registers read-only rewrites for the AcroForm and its field tree, depth-first within the read limits.
    void RegisterFormLock(ImportedPdfDocument source, PdfImportContext transfer)
    {
        // Works on source objects, registering rewrites that the transfer applies when it copies
        // them.
        PdfFileReader reader = source.Reader;
        if (!reader.Catalog.Entries.TryGetValue("AcroForm", out PdfValue? acroValue) ||
            reader.Resolve(acroValue) is not PdfDictionary) return;
        // Only a referenced AcroForm can be rewritten here; a direct one is handled by
        // LockDirectAcroForm while the catalog is built.
        if (acroValue is PdfReference acroReference)
            transfer.Rewrite(reader, acroReference, WithoutNeedAppearances);
        // Explicit stack instead of recursion; depth and item count are bounded below.
        Stack<(PdfValue Value, int Depth, bool RootField)> work = new();
        foreach (PdfValue field in TopLevelFields(source)) work.Push((field, 0, true));
        HashSet<PdfReference> seen = [];
        int count = 0;
        while (work.TryPop(out var item))
        {
            readOptions.CancellationToken.ThrowIfCancellationRequested();
            // More than 128 levels, or more popped items than MaxObjectCount, fails with
            // FormatException.
            if (item.Depth > 128 ||
                ++count > readOptions.MaxObjectCount)
                throw new FormatException("Form field tree exceeds PDF limits.");
            // Direct kids are not visited; the seen set stops cycles and repeated references.
            if (item.Value is not PdfReference reference || !seen.Add(reference) ||
                reader.Resolve(reference) is not PdfDictionary dictionary) continue;
            // Register widgets and top-level fields. Kids/T-only nonterminal fields may share a referenced widget.
            if (item.RootField || dictionary.Entries.ContainsKey("T") ||
                dictionary.Entries.ContainsKey("FT") || dictionary.Entries.ContainsKey("Kids"))
                transfer.Rewrite(reader, reference, value => ReadOnlyField(reader, value));
            // Kids are pushed one level deeper and are never root fields.
            if (dictionary.Entries.TryGetValue("Kids", out PdfValue? kidsValue) &&
                reader.Resolve(kidsValue) is PdfArray kids)
                foreach (PdfValue kid in kids.Items) work.Push((kid, item.Depth + 1, false));
        }
    }

    static void LockDirectAcroForm(ImportedPdfDocument source, PdfImportContext transfer,
        Dictionary<string, PdfValue> catalogEntries)
    {
        PdfFileReader reader = source.Reader;
        // Only a direct AcroForm dictionary is replaced; a reference is left to RegisterFormLock.
        if (reader.Catalog.Entries.TryGetValue("AcroForm", out PdfValue? value) &&
            value is PdfDictionary)
            catalogEntries["AcroForm"] = transfer.Copy(reader, WithoutNeedAppearances(value));
    }

    /// <summary>
    /// NeedAppearances is set to false rather than removed; any other entry is kept.
    /// </summary>
    static PdfValue WithoutNeedAppearances(PdfValue value) => value is not PdfDictionary dictionary ? value :
        new PdfDictionary(new(dictionary.Entries, StringComparer.Ordinal)
        {
            ["NeedAppearances"] = new PdfBoolean(false),
        });

    /// <summary>
    /// Sets bit 1 of Ff, the read-only field flag in the PDF standard, keeping the other bits.
    /// </summary>
    static PdfValue ReadOnlyField(PdfFileReader reader, PdfValue value)
    {
        if (value is not PdfDictionary dictionary) return value;
        // Accepted values are finite and within 0 to 4294967295, the unsigned 32-bit range;
        // anything else counts as 0. For example Ff 4096 becomes 4097, and Ff -1 becomes 1.
        long flags = dictionary.Entries.TryGetValue("Ff", out PdfValue? current) &&
            reader.Resolve(current) is PdfNumber flagNumber && double.IsFinite(flagNumber.Value) &&
            flagNumber.Value is >= 0 and <= 4294967295 ? (long)flagNumber.Value : 0L;
        return new PdfDictionary(new(dictionary.Entries, StringComparer.Ordinal)
        {
            ["Ff"] = new PdfNumber(flags | 1),
        });
    }

    // Page-only output keeps no structure tree, article threads or associated files,
    // so the page entries pointing into them are dropped.
    static bool PagesOnlyDropsPageEntry(string key) =>
        key is "StructParents" or "B" or "AF";

    /// <summary>
    /// Treats an annotation as form-related when its Subtype is Widget or when it carries a field
    /// type.
    /// </summary>
    static bool IsFormAnnotation(PdfFileReader reader, PdfDictionary annotation)
    {
        if (annotation.Entries.TryGetValue("Subtype", out PdfValue? subtype) &&
            reader.Resolve(subtype) is PdfName { Value: "Widget" })
            return true;
        // FT without a Widget subtype also counts, covering field dictionaries merged with their
        // widget.
        return annotation.Entries.ContainsKey("FT");
    }

    // Draws the normal appearance of each visible form widget as a Form XObject fitted
    // to the widget rectangle. Hidden and no-view widgets are skipped.
    static ValueTuple<string, Dictionary<string, PdfValue>> FlattenWidgets(ImportedPdfPage page,
        PdfImportContext transfer, string prefix, Dictionary<(PdfFileReader Reader, PdfReference Widget), int> copies)
    {
        // Returns the drawing operators and the XObjects they name; the caller adds both to the
        // page.
        PdfFileReader reader = page.Document.Reader;
        PdfValue? annotationsValue = page.Dictionary.Entries.TryGetValue("Annots", out PdfValue? value) ? value : null;
        // No Annots or a non-array value gives empty results.
        if (annotationsValue is null || reader.Resolve(annotationsValue) is not PdfArray annotations)
            return ("", new Dictionary<string, PdfValue>());
        StringBuilder content = new();
        Dictionary<string, PdfValue> xobjects = new(StringComparer.Ordinal);
        foreach (PdfValue item in annotations.Items)
        {
            if (reader.Resolve(item) is not PdfDictionary annotation || !IsFormAnnotation(reader, annotation)) continue;
            // The flag number is truncated to long and tested against mask 34, the hidden and
            // no-view bits.
            if (annotation.Entries.TryGetValue("F", out PdfValue? flags) &&
                reader.Resolve(flags) is PdfNumber flagNumber && ((long)flagNumber.Value & 34) != 0) continue;
            if (!annotation.Entries.TryGetValue("AP", out PdfValue? appearance) ||
                reader.Resolve(appearance) is not PdfDictionary apDictionary ||
                !apDictionary.Entries.TryGetValue("N", out PdfValue? normal))
                continue;
            // A dictionary of states is narrowed to the entry named by AS; without a matching
            // state nothing is drawn.
            if (reader.Resolve(normal) is PdfDictionary states)
            {
                if (!annotation.Entries.TryGetValue("AS", out PdfValue? stateName) ||
                    reader.Resolve(stateName) is not PdfName state || !states.Entries.TryGetValue(state.Value, out PdfValue? selected))
                    continue;
                normal = selected;
            }
            if (reader.Resolve(normal) is not PdfStream appearanceStream) continue;
            // Rect and BBox need exactly four finite numbers, and Matrix six; a missing Matrix
            // means identity.
            double[]? rect = ReadNumbers(reader, annotation, "Rect", 4);
            if (rect is null) continue;
            double[]? bbox = ReadNumbers(reader, appearanceStream.Dictionary, "BBox", 4);
            if (bbox is null) continue;
            double[] matrix = ReadNumbers(reader, appearanceStream.Dictionary, "Matrix", 6) ??
                new double[] { 1, 0, 0, 1, 0, 0 };
            (double X, double Y)[] points = [(bbox[0], bbox[1]), (bbox[2], bbox[1]),
                (bbox[0], bbox[3]), (bbox[2], bbox[3])];
            (double X, double Y)[] transformed = points.Select(p => (
                matrix[0] * p.X + matrix[2] * p.Y + matrix[4], matrix[1] * p.X + matrix[3] * p.Y + matrix[5])).ToArray();
            double x0 = transformed.Min(p => p.X), x1 = transformed.Max(p => p.X);
            double y0 = transformed.Min(p => p.Y), y1 = transformed.Max(p => p.Y);
            // Rect is normalized, so reversed corner order still gives a positive box.
            double rx0 = Math.Min(rect[0], rect[2]), rx1 = Math.Max(rect[0], rect[2]);
            double ry0 = Math.Min(rect[1], rect[3]), ry1 = Math.Max(rect[1], rect[3]);
            // Zero or negative extents are skipped, which also keeps the scale division below from
            // dividing by zero.
            if (x1 - x0 <= 0 || y1 - y0 <= 0 || rx1 - rx0 <= 0 || ry1 - ry0 <= 0) continue;
            // Referenced appearances are copied once per reader and reference across all pages;
            // direct streams are copied each time.
            if (normal is not PdfReference appearanceReference ||
                !copies.TryGetValue((reader, appearanceReference), out int copiedFormId))
            {
                var copied = (PdfStream)transfer.Copy(reader, appearanceStream);
                // The copied appearance stream is registered as a Form XObject.
                Dictionary<string, PdfValue> formDictionary = new(copied.Dictionary.Entries, StringComparer.Ordinal)
                { ["Type"] = new PdfName("XObject"), ["Subtype"] = new PdfName("Form") };
                // The copy is forced to Type XObject and Subtype Form so Do can draw it.
                copiedFormId = transfer.Add(new PdfStream(new(formDictionary), copied.Data));
                if (normal is PdfReference streamReference)
                    copies[(reader, streamReference)] = copiedFormId;
            }
            // Names run prefix, "Wg", then 1, 2, and so on within this page.
            string name = $"{prefix}Wg{xobjects.Count + 1}";
            xobjects[name] = new PdfReference(copiedFormId);
            // Maps the covered area onto Rect: for BBox [0 0 100 20], identity Matrix and Rect [50
            // 700 250 740], sx = 200/100 = 2 and sy = 40/20 = 2, giving "q 2 0 0 2 50 700 cm
            // /OO_Wg1 Do Q" with prefix "OO_".
            double sx = (rx1 - rx0) / (x1 - x0), sy = (ry1 - ry0) / (y1 - y0);
            content.Append($"q {PdfSyntax.Number(sx)} 0 0 {PdfSyntax.Number(sy)} {PdfSyntax.Number(rx0 - sx * x0)} " +
                $"{PdfSyntax.Number(ry0 - sy * y0)} cm /{name} Do Q\n");
        }
        return (content.ToString(), xobjects);

        // Returns null unless the entry is an array of exactly count items, each resolving to a
        // finite number.
        static double[]? ReadNumbers(PdfFileReader reader, PdfDictionary dictionary, string key, int count)
        {
            if (!dictionary.Entries.TryGetValue(key, out PdfValue? value) ||
                reader.Resolve(value) is not PdfArray array || array.Items.Count != count) return null;
            double[] result = new double[count];
            for (int i = 0; i < count; i++)
                if (reader.Resolve(array.Items[i]) is not PdfNumber number || !double.IsFinite(number.Value)) return null;
                else result[i] = number.Value;
            return result;
        }
    }

    // Copies the document-wide state; sources are shared, mutable parts are cloned.
    PdfDocument CopyDocumentState() => new()
    {
        original = original,
        readOptions = readOptions,
        pagesOnly = pagesOnly,
        keepOutlines = keepOutlines,
        info = info.Clone(),
        infoBaseline = infoBaseline,
        language = language,
        languageChanged = languageChanged,
        conformance = conformance,
        detectedConformance = detectedConformance,
        xmpReplaced = xmpReplaced,
        xmpMetadata = xmpMetadata,
        xmpExtensions = xmpExtensions.ToList(),
        attachments = attachments?.Clone(),
        Security = Security,
        formFieldsLocked = formFieldsLocked,
    };
    /// <summary>
    /// The PDF/A conformance level. Saving a non-<see cref="PdfConformance.None"/> value
    /// adds a broadly accepted sRGB OutputIntent and requires an unencrypted document.
    /// When unset, the level declared in the source's XMP metadata is used.
    /// <para>
    /// PDF/A-2B admits only embedded <c>application/pdf</c> file attachments;
    /// PDF/A-3B admits any MIME type.
    /// </para>
    /// </summary>
    public PdfConformance Conformance
    {
        // An explicit value wins; otherwise the level is detected from the source XMP and cached.
        get => conformance ?? DetectedConformance();
        // Only defined enum members are accepted; assigning None differs from leaving the level
        // unset in WriteMetadata.
        set => conformance = Enum.IsDefined(value)
            ? value : throw new ArgumentOutOfRangeException(nameof(value));
    }

    /// <summary>
    /// Replaces the complete XMP packet at save time. Caller-supplied extension schemas
    /// are not registered in <c>pdfaExtension</c> and can produce an incomplete
    /// conformance declaration.
    /// </summary>
    public string? XmpMetadata
    {
        // Before any replacement, this returns the original's packet decoded, or null when it has
        // none.
        get => xmpReplaced ? xmpMetadata : SourceXmp() is { } source ? Decode(source) : null;
        set
        {
            if (value is not null)
            {
                // The packet is checked when assigned, so malformed XML fails here rather than at
                // save.
                try { PdfXmpWriter.Parse(Encoding.UTF8.GetBytes(value)); }
                catch (FormatException exception)
                {
                    throw new ArgumentException(
                        "The XMP packet must be well-formed XML with an rdf:RDF element.",
                        nameof(value), exception);
                }
            }

            // Null is stored too and means the packet is removed at save.
            xmpMetadata = value;
            xmpReplaced = true;
        }
    }
    /// <summary>
    /// xmpReplaced marks an assigned XmpMetadata, null included; formFieldsLocked is set by
    /// LockFormFields.
    /// </summary>
    bool xmpReplaced, formFieldsLocked;
    string? xmpMetadata;
    /// <summary>Raw, trusted XMP descriptions merged into a generated packet (for example domain schemas).</summary>
    List<(XElement Namespaces, XElement Schemas)> xmpExtensions = [];

    /// <summary>
    /// Info keys mirrored into XMP: all of them for a new packet, and only changed ones for a
    /// preserved packet.
    /// </summary>
    static readonly string[] XmpInfoKeys =
        ["Title", "Author", "Subject", "Keywords", "Creator", "Producer", "CreationDate", "ModDate"];

    /// <summary>
    /// Registers trusted domain metadata for every generated XMP packet. Put schemas
    /// in <c>rdf:Description</c>; put matching <c>pdfaExtension:schema</c> declarations
    /// in <paramref name="pdfaSchemaXml"/> so PDF/A validators can accept the custom properties.
    /// </summary>
    public void AddXmpExtension(string rdfDescriptionXml, string? pdfaSchemaXml = null)
    {
        var xmp = PdfXmpWriter.ParseExtension(rdfDescriptionXml, pdfaSchemaXml);
        // The namespaces of the new description's child elements identify the schemas it defines.
        HashSet<XNamespace> namespaces = xmp.Description.Elements().Select(e => e.Name.Namespace).ToHashSet();
        // Earlier registrations defining any of those namespaces are removed, so registering a
        // schema again replaces it.
        xmpExtensions.RemoveAll(e => e.Namespaces.Elements().Any(p => namespaces.Contains(p.Name.Namespace)));
        xmpExtensions.Add(xmp);
    }

    /// <summary>
    /// Writes the XMP packet and points the catalog's /Metadata at it. A replaced packet goes out
    /// as given, and a replacement with null removes it. Otherwise the source's packet keeps its
    /// content and takes the Info values changed here; a new packet takes every Info value. Both
    /// then get the PDF/A identification and the registered extensions.
    /// </summary>
    void WriteMetadata(ImportedPdfDocument? primary, PdfImportContext transfer, PdfObjects objects,
        Dictionary<string, PdfValue> catalog, Dictionary<string, PdfValue> information,
        HashSet<string> changedInfo, PdfConformance target)
    {
        byte[] packet;
        if (xmpReplaced)
        {
            // A null replacement drops the Metadata entry and writes no stream.
            if (xmpMetadata is null) { catalog.Remove("Metadata"); return; }
            packet = Encoding.UTF8.GetBytes(xmpMetadata);
        }
        else
        {
            XDocument? xmp = null;
            // The source packet comes from primary, which may differ from original when a single
            // source was merged.
            if (primary is not null && primary.Reader.Catalog.Entries.TryGetValue("Metadata", out PdfValue? value) &&
                primary.Reader.Resolve(value) is PdfStream source)
            {
                // An unreadable source packet is replaced by a new one.
                try { xmp = PdfXmpWriter.Parse(primary.Reader.DecodeStream(source)); }
                catch (Exception exception) when (exception is FormatException or NotSupportedException) { }
            }
            // A preserved packet takes only the changed Info keys; a new one takes all of them.
            IEnumerable<string> keys = xmp is null ? XmpInfoKeys : XmpInfoKeys.Where(changedInfo.Contains);
            xmp ??= PdfXmpWriter.Empty();
            // XmpValue may return null for a key with no usable value.
            foreach (string key in keys) PdfXmpWriter.SetInfo(xmp, key, XmpValue(key));
            // An explicit None drops a declaration the source made; an unset level keeps it.
            if (target != PdfConformance.None)
                PdfXmpWriter.SetIdentification(xmp, target == PdfConformance.PdfA2B ? 2 : 3, "B");
            else if (conformance is not null) PdfXmpWriter.SetIdentification(xmp, null, "");
            foreach ((XElement description, XElement schema) in xmpExtensions)
                PdfXmpWriter.AddExtension(xmp, description, schema);
            packet = PdfXmpWriter.Serialize(xmp);
        }
        // Metadata stays uncompressed, so tools that do not parse PDF can still find it.
        PdfStream stream = new(new PdfDictionary(new(StringComparer.Ordinal)
        {
            ["Type"] = new PdfName("Metadata"), ["Subtype"] = new PdfName("XML"),
        }), packet);
        // The copied catalog already names the number the source packet is copied to; that number
        // takes the new packet, so the old one is not written beside it.
        if (primary?.Reader.Catalog.Entries.GetValueOrDefault("Metadata") is PdfReference sourcePacket &&
            catalog.GetValueOrDefault("Metadata") is PdfReference)
            transfer.Rewrite(primary.Reader, sourcePacket, _ => stream);
        else catalog["Metadata"] = new PdfReference(transfer.Add(stream));

        // Returns the Info value as XMP text, with dates reformatted; null when the key has no
        // text value.
        string? XmpValue(string key)
        {
            PdfValue? value = information.GetValueOrDefault(key);
            // A value copied from the source may have become a reference; its text is read there.
            if (value is not null and not PdfString && primary is not null &&
                primary.Info().Entries.TryGetValue(key, out PdfValue? sourceValue))
                value = primary.Reader.Resolve(sourceValue);
            if (value is not PdfString text) return null;
            string decoded = PdfTextEncoding.Decode(text);
            if (key is not ("CreationDate" or "ModDate")) return decoded;
            // Dates are reformatted as yyyy-MM-ddTHH:mm:ss with a ±hh:mm offset; text that PdfDate
            // cannot parse yields null.
            return PdfDate.Parse(decoded)?.ToString("yyyy-MM-dd'T'HH:mm:sszzz", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    static string Decode(byte[] bytes)
    {
        // UTF-8 is the default, but a byte order mark switches the encoding.
        using var reader = new StreamReader(new MemoryStream(bytes, false), Encoding.UTF8, true);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Only the opened original is consulted, so merged or fresh documents report no source packet.
    /// </summary>
    byte[]? SourceXmp()
    {
        if (original is null || !original.Reader.Catalog.Entries.TryGetValue("Metadata", out PdfValue? value) ||
            original.Reader.Resolve(value) is not PdfStream metadata) return null;
        return original.Reader.DecodeStream(metadata);
    }

    /// <summary>
    /// conformance is the explicit setting; detectedConformance caches the value read from XMP.
    /// </summary>
    PdfConformance? conformance, detectedConformance;

    PdfConformance DetectedConformance()
    {
        // Every result, None included, is cached, so the source XMP is parsed at most once.
        if (detectedConformance is { } cached) return cached;
        PdfConformance result = PdfConformance.None;
        try
        {
            // Only level B counts, compared case-insensitively, with part "2" or "3"; any other
            // part gives None.
            if (SourceXmp() is { } bytes &&
                PdfXmpWriter.ReadIdentification(PdfXmpWriter.Parse(bytes)) is var (part, level) &&
                level.Equals("B", StringComparison.OrdinalIgnoreCase))
                result = part switch
                {
                    "2" => PdfConformance.PdfA2B, "3" => PdfConformance.PdfA3B, _ => PdfConformance.None,
                };
        }
        catch (Exception exception) when (exception is FormatException or NotSupportedException) { }
        // A parse failure leaves the result at None.
        return (detectedConformance = result).Value;
    }
    void EnsureConformanceCompatible(PdfConformance target)
    {
        if (target == PdfConformance.None) return;
        // Any PDF/A target with Security set fails the save before anything is written.
        if (Security != null) throw new NotSupportedException("PDF/A forbids encryption; remove Security or set Conformance to None.");
    }

    /// <summary>
    /// Adds the PDF/A sRGB output intent unless the catalog already has one.
    /// </summary>
    static void WriteOutputIntent(PdfObjects objects, Dictionary<string, PdfValue> catalog,
        PdfConformance target)
    {
        if (target == PdfConformance.None) return;
        // PDF/A output is written as PDF 1.7, so a newer catalog /Version is dropped.
        if (catalog.TryGetValue("Version", out PdfValue? version) &&
            version is PdfName versionName && string.CompareOrdinal(versionName.Value, "1.7") > 0)
            catalog.Remove("Version");
        // An existing OutputIntents entry is kept as copied, and no profile is added.
        if (catalog.ContainsKey("OutputIntents")) return;
        // The sRGB ICC profile is embedded as a compressed stream.
        int profileId = objects.AddStream("/N 3 /Filter /FlateDecode",
            PdfSyntax.Compress(SrgbIccProfile.Create()));
        PdfValue Ascii(string text) => new PdfString(Encoding.ASCII.GetBytes(text));
        catalog["OutputIntents"] = new PdfArray([new PdfDictionary(new(StringComparer.Ordinal)
        {
            ["Type"] = new PdfName("OutputIntent"),
            ["S"] = new PdfName("GTS_PDFA1"),
            ["OutputConditionIdentifier"] = Ascii("sRGB IEC61966-2.1"),
            ["Info"] = Ascii("sRGB IEC61966-2.1"),
            ["RegistryName"] = Ascii("http://www.color.org"),
            ["DestOutputProfile"] = new PdfReference(profileId),
        })]);
    }
    /// <summary>
    /// Null until Outlines is assigned; after that it supersedes the source outlines.
    /// </summary>
    IReadOnlyList<PdfOutlineItem>? outlineItems;

    /// <summary>The document outline; read from the source documents unless replaced.</summary>
    public IReadOnlyList<PdfOutlineItem> Outlines
    {
        get
        {
            if (outlineItems is not null) return outlineItems;
            // Rebuilt from the sources on each read, with page positions taken from the current
            // page list.
            return PdfOutlineReader.Read(OutlineSources(Sources()), PageIndex);
        }
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            if (value.Any(item => item is null)) throw new ArgumentException(
                "Outline items must not be null.", nameof(value));
            // A snapshot of the items, so later changes to the caller's collection do not reach
            // the document.
            outlineItems = Array.AsReadOnly(value.ToArray());
        }
    }

    /// <summary>
    /// Pages-only documents without keepOutlines contribute no outline; otherwise each source with
    /// an Outlines entry does.
    /// </summary>
    IEnumerable<(PdfFileReader Reader, PdfValue Outline)> OutlineSources(
        IEnumerable<ImportedPdfDocument> sources) =>
        pagesOnly && !keepOutlines ? [] : sources.Where(s => s.Reader.Catalog.Entries.ContainsKey("Outlines"))
            .Select(s => (s.Reader, s.Reader.Catalog.Entries["Outlines"]));

    /// <summary>
    /// Returns the first position holding that source page, or -1 when it is not in the output.
    /// </summary>
    int PageIndex(PdfFileReader reader, PdfReference reference) => pages.FindIndex(p =>
        p.Imported is { } imported && imported.Document.Reader == reader && imported.Reference == reference);

    /// <summary>The pages of this document.</summary>
    public IReadOnlyList<PdfPage> Pages => pages.AsReadOnly();

    /// <summary>Whether an opened source document contains a form signature.</summary>
    public bool IsSigned => !pagesOnly && (original?.IsSigned == true ||
        pages.Any(page => page.Imported?.Document.IsSigned == true));

    /// <summary>Loads a PDF fully for page transfer and explicit inspection surfaces.</summary>
    public static PdfDocument Open(ReadOnlySpan<byte> bytes, PdfReadOptions? options = null)
    {
        options ??= new();
        options.Validate();
        // Checked before parsing; the bytes are copied so the document keeps its own buffer.
        if (bytes.Length > options.MaxFileBytes) throw new FormatException("PDF file size limit exceeded.");
        ImportedPdfDocument document = new(bytes.ToArray(), options);
        PdfDocument result = new() { original = document, readOptions = options, info = PdfDocumentInfo.Read(document),
            language = ReadLanguage(document) };
        // The baseline is a separate clone, so later edits to info show up as differences.
        result.infoBaseline = result.info.Clone();
        result.pages.AddRange(document.Pages.Select(p => new PdfPage(p)));
        return result;
    }

    /// <inheritdoc cref="Open(ReadOnlySpan{byte},PdfReadOptions?)"/>
    /// <remarks>The data is loaded and retained fully.</remarks>
    public static PdfDocument Open(Stream stream, PdfReadOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(stream);
        options ??= new();
        options.Validate();
        if (!stream.CanRead) throw new ArgumentException("The PDF source must be readable.", nameof(stream));
        // The remaining length is known only for seekable streams; non-seekable ones start with an
        // empty buffer and grow.
        long remaining = stream.CanSeek ? Math.Max(0L, stream.Length - stream.Position) : 0L;
        if (remaining > options.MaxFileBytes) throw new FormatException("PDF file size limit exceeded.");
        using MemoryStream buffer = new((int)remaining);
        byte[] bytes = new byte[64 * 1024];
        int read;
        // Reads in 64 KiB chunks, checking cancellation and the size limit after each read.
        while ((read = stream.Read(bytes)) > 0)
        {
            options.CancellationToken.ThrowIfCancellationRequested();
            if (buffer.Length + read > options.MaxFileBytes) throw new FormatException("PDF file size limit exceeded.");
            buffer.Write(bytes, 0, read);
        }
        // GetBuffer avoids a copy here; the span overload copies the bytes into the document.
        return Open(buffer.GetBuffer().AsSpan(0, checked((int)buffer.Length)), options);
    }

    /// <inheritdoc cref="Open(Stream,PdfReadOptions?)"/>
    public static PdfDocument Open(string path, PdfReadOptions? options = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        using FileStream stream = File.OpenRead(path);
        return Open(stream, options);
    }

    /// <summary>Adds an independent deep copy to the end. Parsed imported pages remain referenced and lazily copied during serialization.</summary>
    public PdfPage AddPage(PdfPage page) => InsertPage(pages.Count, page);

    /// <summary>Inserts an independent deep copy. Imported pages remain lazily transferable until writing.</summary>
    public PdfPage InsertPage(int index, PdfPage page)
    {
        ArgumentNullException.ThrowIfNull(page);
        // index may equal Count, which appends.
        if ((uint)index > (uint)pages.Count) throw new ArgumentOutOfRangeException(nameof(index));
        EnsureTopologyChangeAllowed();
        // The caller's page is left untouched; the inserted copy is returned so it can be edited.
        PdfPage copy = page.Copy();
        pages.Insert(index, copy);
        return copy;
    }

    /// <summary>Removes a page from the output tree.</summary>
    public void RemovePage(int index)
    {
        // The index is checked before the topology rule, so a bad index always reports
        // out-of-range.
        if ((uint)index >= (uint)pages.Count) throw new ArgumentOutOfRangeException(nameof(index));
        EnsureTopologyChangeAllowed();
        pages.RemoveAt(index);
    }

    /// <summary>Moves a page to another position.</summary>
    public void MovePage(int fromIndex, int toIndex)
    {
        if ((uint)fromIndex >= (uint)pages.Count || (uint)toIndex >= (uint)pages.Count)
            throw new ArgumentOutOfRangeException(nameof(fromIndex));
        EnsureTopologyChangeAllowed();
        PdfPage page = pages[fromIndex];
        // toIndex counts in the list after removal; for example pages A B C with MovePage(0, 2)
        // become B C A.
        pages.RemoveAt(fromIndex);
        pages.Insert(toIndex, page);
    }

    /// <summary>Creates a new document containing copies of the selected source pages in the requested order.</summary>
    public PdfDocument ExtractPages(
        IEnumerable<int> indices,
        PdfMergeOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(indices);
        // Pages-only extraction skips the topology check because it keeps no document-wide
        // structures.
        bool pagesOnly = options?.PagesOnly == true;
        if (!pagesOnly) EnsureTopologyChangeAllowed();
        // Repeated indices are allowed and each one becomes its own copy.
        int[] selection = indices.ToArray();
        if (selection.Length == 0) throw new ArgumentException("At least one page must be selected.", nameof(indices));
        if (selection.Any(index => (uint)index >= (uint)pages.Count))
            throw new ArgumentOutOfRangeException(nameof(indices));
        // Pages-only output starts with no original, so Info, catalog entries and XMP are not
        // carried over; options is not null on this branch.
        PdfDocument result = pagesOnly
            ? new()
            {
                readOptions = readOptions,
                pagesOnly = true,
                keepOutlines = options!.KeepOutlines,
            }
            : CopyDocumentState();
        result.pages.AddRange(selection.Select(i => pages[i].Copy()));
        return result;
    }

    /// <summary>Merges the page trees of already opened documents into a new document.</summary>
    public static PdfDocument Merge(IEnumerable<PdfDocument> documents, PdfMergeOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(documents);
        PdfDocument[] array = documents.ToArray();
        foreach (PdfDocument document in array) ArgumentNullException.ThrowIfNull(document);
        // Pages-only applies when the options request it or when every input is pages-only; an
        // empty input list gives false.
        bool pagesOnly = options?.PagesOnly == true ||
            (array.Length > 0 && array.All(d => d.pagesOnly));
        // The result has no original, so the catalog comes from a source only when exactly one
        // source remains.
        PdfDocument result = new()
        {
            pagesOnly = pagesOnly,
            keepOutlines = options?.PagesOnly == true
                ? options.KeepOutlines : pagesOnly && array.All(d => d.keepOutlines),
        };
        foreach (PdfDocument document in array)
            foreach (PdfPage page in document.pages) result.pages.Add(page.Copy());
        // Checked after copying, so documents without pages do not count.
        if (result.pages.Count == 0) throw new ArgumentException("At least one nonempty document is required.", nameof(documents));
        if (!result.pagesOnly) result.EnsureMergeSupported();
        return result;
    }

    /// <summary>
    /// Documents appear in order of first page use, with the original last if none of its pages
    /// remain; Distinct keeps the first occurrence.
    /// </summary>
    ImportedPdfDocument[] Sources() => pages.Select(p => p.Imported?.Document)
        .OfType<ImportedPdfDocument>()
        .Concat(original is null ? Array.Empty<ImportedPdfDocument>() : new[] { original })
        .Distinct().ToArray();

    /// <summary>
    /// Guards any change to page order or count.
    /// </summary>
    void EnsureTopologyChangeAllowed()
    {
        if (pagesOnly) return;
        if (IsSigned)
            throw new NotSupportedException(
                "Signed PDFs cannot be rewritten without invalidating their signatures.");
        if (Sources().Any(s => s.HasTopologyConstraints))
            throw new NotSupportedException(
                "Page topology changes for forms, tagged structures, page labels or article threads require a dedicated migration and are not yet supported.");
    }

    /// <summary>
    /// Runs at save and after Merge; pages-only output skips these checks.
    /// </summary>
    void EnsureMergeSupported()
    {
        if (pagesOnly) return;
        if (IsSigned)
            throw new NotSupportedException(
                "Signed PDFs cannot be rewritten without invalidating their signatures.");
        ImportedPdfDocument[] sources = Sources();
        // Several sources are allowed only when none has a complex catalog.
        if (sources.Length > 1 && sources.Any(s => s.HasComplexCatalog))
            throw new NotSupportedException(
                "Merging document-wide forms, layers, attachments, named destinations or archival profiles from different files is not yet supported.");
        foreach (ImportedPdfDocument source in sources.Where(s => s.HasTopologyConstraints))
        {
            // A constrained source must supply the whole page list in its own order; for example
            // keeping all three pages of a three-page form passes, while dropping or repeating one
            // fails.
            if (pages.Count != source.Pages.Count || pages
                .Where((p, i) => p.Imported?.Reference != source.Pages[i].Reference || p.Imported.Document != source)
                .Any()) throw new NotSupportedException(
                "Page selection or duplication would invalidate document-wide form or structure references.");
        }
    }

    /// <summary>Whether a loaded source document contains standard password encryption.</summary>
    public bool IsEncrypted => original?.Reader.Security is not null;

    /// <summary>Permissions recorded by a loaded encrypted document; all permissions for unencrypted input.</summary>
    public PdfPermissions Permissions => original?.Reader.Security?.Permissions ?? PdfPermissions.All;

    /// <summary>Optional encryption applied while serializing newly written output. Source objects are decrypted first and never copied as ciphertext.</summary>
    public PdfSecurityOptions? Security { get; set; }

    /// <summary>
    /// Replaced by Open with the caller's options; its object limit and cancellation token apply
    /// during save as well.
    /// </summary>
    PdfReadOptions readOptions = new();

    PdfMissingGlyphPolicy missingGlyphPolicy;
    /// <summary>Behavior for missing and uncoverable glyph fallback.</summary>
    public PdfMissingGlyphPolicy MissingGlyphPolicy
    {
        get => missingGlyphPolicy;
        // Only defined enum members are accepted.
        set => missingGlyphPolicy = Enum.IsDefined(value) ? value :
            throw new ArgumentOutOfRangeException(nameof(value));
    }
}
