/*
 * Builds the document's attachment list from the catalog's EmbeddedFiles name tree and its AF
 * array. The tree is walked first into a flat list of key, raw value and resolved file
 * specification. Each specification with a non-empty EF dictionary becomes an entry, with
 * duplicates removed by reference identity, and AF specifications not yet present are appended
 * after them. Each entry pairs a decoded PdfAttachment with the raw values it came from. The
 * result also carries tree items that have no usable EF data and the full AF list.
 */
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine.Reading;

static class PdfAttachmentReader
{
    const int MaximumDepth = 64;
    internal static PdfAttachmentCollection Read(ImportedPdfDocument? document)
    {
        // A null document gives an empty collection with no Reader set.
        if (document is null) return new(new List<PdfAttachmentCollection.Entry>());
        var reader = document.Reader;
        // MaxObjectCount caps the number of tree nodes, the number of tree pairs, and how many AF
        // items are read.
        var limit = document.Options.MaxObjectCount;
        var tree = new List<(PdfString? Key, PdfValue Value, PdfDictionary)>();
        var visited = new HashSet<PdfDictionary>(ReferenceEqualityComparer.Instance);
        if (reader.Catalog.Entries.TryGetValue("Names", out var namesValue) && reader.Resolve(namesValue) is PdfDictionary names &&
            names.Entries.TryGetValue("EmbeddedFiles", out var root)) Walk(root, 0);
        var foreign = new List<(PdfValue Value, PdfDictionary?)>();
        if (reader.Catalog.Entries.TryGetValue("AF", out var afValue) && reader.Resolve(afValue) is PdfArray afArray)
            foreach (var item in afArray.Items.Take(limit)) foreign.Add((item, reader.Resolve(item) as PdfDictionary));

        var entries = new List<PdfAttachmentCollection.Entry>();
        var represented = new HashSet<PdfDictionary>(ReferenceEqualityComparer.Instance);
        var foreignTreeEntries = new List<(PdfString Key, PdfValue Specification)>();
        foreach (var (key, reference, specification) in tree)
        {
            // Tree items without usable EF data are kept by key and raw value instead of being
            // discarded.
            if (!IsSupported(specification)) { foreignTreeEntries.Add((key, reference)); continue; }
            if (!represented.Add(specification)) continue;
            // The last constructor flag is set when AF also lists this specification. The flag
            // before it is true for tree entries and false for entries that come only from AF.
            var preferred = foreign.Any(f => ReferenceEquals(f.Item2, specification));
            // The zero-based position is used for the fallback name.
            var index = entries.Count;
            entries.Add(new(BuildAttachment(specification, key, index), new(reader, reference, specification, key, true, preferred)));
        }
        foreach (var (original, dictionary) in foreign)
            if (dictionary is not null && IsSupported(dictionary) && represented.Add(dictionary))
            {
                var index = entries.Count;
                entries.Add(new(BuildAttachment(dictionary, null, index), new(reader, original, dictionary, null, false, true)));
            }
        return new(entries) { Reader = reader, ForeignTreeEntries = foreignTreeEntries, ForeignAssociatedFiles = foreign };

        void Walk(PdfValue value, int depth)
        {
            if (depth > MaximumDepth) throw new FormatException("Embedded file name tree exceeds the nesting limit.");
            value = reader.Resolve(value);
            if (value is PdfNull) return;
            if (value is not PdfDictionary node) throw new FormatException("Embedded file name tree node must be a dictionary.");
            // A node reached twice throws, even when it is reached through two different parents.
            // Going over limit distinct nodes also throws.
            if (!visited.Add(node) || visited.Count > limit) throw new FormatException("Cyclic or excessive embedded file name tree.");
            if (node.Entries.TryGetValue("Names", out var leaf))
            {
                if (reader.Resolve(leaf) is not PdfArray items || items.Items.Count % 2 != 0) throw new FormatException("Invalid embedded file name tree entries.");
                for (var i = 0; i < items.Items.Count; i += 2)
                {
                    if (reader.Resolve(items.Items[i]) is not PdfString key) throw new FormatException("Embedded file name tree key must be a string.");
                    // The count check runs for every pair before its value is known to be a
                    // dictionary. Values that resolve to anything else are skipped silently.
                    if (tree.Count >= limit) throw new FormatException("Embedded file count exceeds the object limit.");
                    if (reader.Resolve(items.Items[i + 1]) is PdfDictionary dictionary) tree.Add((key, items.Items[i + 1], dictionary));
                }
            }
            // A node may hold both Names and Kids, and both are processed.
            if (node.Entries.TryGetValue("Kids", out var kids))
            {
                if (reader.Resolve(kids) is not PdfArray items) throw new FormatException("Embedded file name tree Kids must be an array.");
                foreach (var child in items.Items) Walk(child, depth + 1);
            }
        }

        bool IsSupported(PdfDictionary specification) =>
            specification.Entries.TryGetValue("EF", out var ef) && reader.Resolve(ef) is PdfDictionary stream && stream.Entries.Count > 0;
        PdfAttachment BuildAttachment(PdfDictionary specification, PdfString? key, int index)
        {
            var name = Text(specification, "UF") ?? Text(specification, "F") ?? (key is null ? null : PdfTextEncoding.Decode(key)) ?? "";
            // Control characters become underscores before trimming, so a tab stays as _ while
            // outer spaces are removed. An empty name at index 0 becomes attachment-1.
            name = new string(name.Select(c => char.IsControl(c) ? '_' : c).ToArray()).Trim();
            if (name.Length == 0) name = $"attachment-{index + 1}";
            var ef = (PdfDictionary)reader.Resolve(specification.Entries["EF"]);
            // The UF stream comes first, then F, then any entry, and IsSupported guarantees that
            // at least one entry exists.
            var streamValue = ef.Entries.TryGetValue("UF", out var unicode) ? unicode : ef.Entries.TryGetValue("F", out var plain) ? plain : ef.Entries.Values.First();
            if (reader.Resolve(streamValue) is not PdfStream stream) throw new FormatException("An embedded file must be a stream.");
            var bytes = reader.DecodeStream(stream);
            // Subtype is kept only when it is longer than two characters, has a slash after the
            // first position, does not end in a slash, and is all printable ASCII. For example,
            // text/plain passes, while text/ falls back to application/octet-stream.
            var media = stream.Dictionary.Entries.TryGetValue("Subtype", out var subtype) && reader.Resolve(subtype) is PdfName subtypeName && subtypeName.Value.Length > 2 && subtypeName.Value.IndexOf('/') > 0 && !subtypeName.Value.EndsWith('/') && subtypeName.Value.All(c => c is >= ' ' and <= '~') ? subtypeName.Value : "application/octet-stream";
            // Parsing is case-sensitive. IsDefined rejects combined or undefined values, and the
            // int check rejects numeric names such as 2, which Enum.TryParse would otherwise
            // accept.
            var relationshipValue = specification.Entries.TryGetValue("AFRelationship", out var relationship) && reader.Resolve(relationship) is PdfName relation && Enum.TryParse<PdfAttachmentRelationship>(relation.Value, false, out var parsed) && Enum.IsDefined(parsed) && !int.TryParse(relation.Value, out _) ? parsed : PdfAttachmentRelationship.Unspecified;
            var parameters = stream.Dictionary.Entries.TryGetValue("Params", out var parametersValue) ? reader.Resolve(parametersValue) as PdfDictionary : null;
            return new(name, bytes, media, Text(specification, "Desc"),
                relationshipValue,
                Date(parameters, "CreationDate"), Date(parameters, "ModDate"));
        }
        // Empty decoded text counts as absent, so the name fallbacks move on to the next source.
        string? Text(PdfDictionary dictionary, string name) =>
            dictionary.Entries.TryGetValue(name, out var value) && reader.Resolve(value) is PdfString text && PdfTextEncoding.Decode(text) is { Length: > 0 } decoded ? decoded : null;
        DateTimeOffset? Date(PdfDictionary? parameters, string entry) =>
            parameters is not null && Text(parameters, entry) is { } text ? PdfDate.Parse(text) : null;
    }
}
