/*
 * Parses a PDF held entirely in memory: the constructor checks the header, finds the last
 * startxref, and walks the chain of classic xref tables, hybrid XRefStm streams and XRef streams,
 * merging every entry into one object table and one trailer. Objects are then loaded on demand
 * through ReadObject and Resolve, which cache each result, guard against cycles under one lock,
 * and decrypt through the security handler when the trailer names an Encrypt dictionary.
 * Compressed objects are cut out of object streams, and each parsed object stream is cached.
 * Limits from the options bound file size, object numbers, xref sections, reference depth and
 * decoded bytes; most failures surface as FormatException.
 */
using BribeRio.Pdf.Engine.Security;

namespace BribeRio.Pdf.Engine.Reading;

internal sealed class PdfFileReader
{
    /// <summary>
    /// Caps both a single Resolve chain and the number of objects being read at once in nested
    /// ReadObject calls.
    /// </summary>
    private const int MaximumReferenceDepth = 128;
    private const int MaximumWhiteSpaceBeforeHeader = 64;
    private readonly byte[] data;
    private readonly PdfReadOptions options;
    /// <summary>
    /// Object number to xref entry, merged across all sections; the first entry seen for a number
    /// wins.
    /// </summary>
    private readonly Dictionary<int, XrefEntry> entries = [];
    /// <summary>
    /// Cache of finished objects, stored after decryption, so each object is parsed and decrypted
    /// at most once.
    /// </summary>
    private readonly Dictionary<PdfReference, PdfValue> objects = [];
    /// <summary>
    /// References currently being parsed; a reference met again while still in this set means an
    /// object depends on itself, such as a stream whose Length points back to it.
    /// </summary>
    private readonly HashSet<PdfReference> reading = [];
    /// <summary>
    /// Offsets of xref sections already read; a repeat offset means the Prev or XRefStm chain
    /// loops.
    /// </summary>
    private readonly HashSet<int> sections = [];
    /// <summary>
    /// Parsed object streams keyed by the object number of the containing stream, so one stream is
    /// decoded once however many objects it holds.
    /// </summary>
    private readonly Dictionary<int, ObjectStreamData> objectStreams = [];
    /// <summary>
    /// Guards the caches and decodedBytes; Monitor locks are re-entrant, so nested reads on the
    /// same thread do not deadlock.
    /// </summary>
    private readonly object sync = new();
    /// <summary>
    /// Running total of decoded stream bytes, charged against MaxTotalDecodedBytes.
    /// </summary>
    private long decodedBytes;
    /// <summary>
    /// Reference of the encryption dictionary, which ReadObject must not pass to the decryptor.
    /// </summary>
    private readonly PdfReference? encryptReference;

    // Validates framing, follows the xref chain, opens the standard security handler when the
    // file is encrypted, and checks the document catalog.
    internal PdfFileReader(byte[] data, PdfReadOptions options)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(options);
        options.Validate();
        // The size check uses the caller's array, so a leading byte order mark still counts toward
        // the limit.
        if (data.Length > options.MaxFileBytes)
            throw Error("PDF file exceeds the configured size limit.");
        // A UTF-8 byte order mark may precede the PDF header; treat it as a prefix rather than
        // rewriting every absolute xref offset in the file.
        if (data.Length > 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF &&
            data.AsSpan(3).StartsWith("%PDF-"u8))
        {
            data = data[3..];
        }

        // Eight bytes guarantee that the three version characters read next exist.
        if (data.Length < 8 || !data.AsSpan(0, 5).SequenceEqual("%PDF-"u8))
            throw Error("Missing PDF header.");
        // The header must name the version in exactly three characters, for example "%PDF-1.7".
        Version = ParseVersion(System.Text.Encoding.ASCII.GetString(data, 5, 3));
        this.data = data;
        this.options = options;
        Trailer = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal));
        // Xref sections are read before anything is resolved, because ReadObject only finds
        // objects listed in entries.
        int? offset = FindStartxref();
        while (offset.HasValue)
            offset = ReadSection(offset.Value);

        if (Trailer.Entries.TryGetValue("Encrypt", out PdfValue? encrypt) &&
            encrypt is not PdfNull)
        {
            // At this point Security is still null, so the Encrypt dictionary is read as stored.
            if (Resolve(encrypt) is not PdfDictionary encryptDictionary)
                throw Error("PDF trailer Encrypt does not reference a dictionary.");
            // The encryption dictionary itself must be exempt from object/stream decryption.
            encryptReference = encrypt as PdfReference;
            // Assigned only after every xref section is merged, so no object read during xref
            // parsing is decrypted.
            Security = PdfStandardSecurityHandler.Open(
                encryptDictionary,
                Resolve,
                FileIdentifier(),
                options.Password);
        }

        // The trailer Root must reference a Catalog dictionary.
        if (Trailer.Entries.TryGetValue("Root", out PdfValue? root) &&
            Resolve(root) is PdfDictionary catalog)
        {
            // Type may itself be an indirect reference, hence the Resolve.
            if (catalog.Entries.TryGetValue("Type", out PdfValue? t) &&
                Resolve(t) is PdfName type &&
                type.Value == "Catalog")
            {
                Catalog = catalog;
                if (catalog.Entries.TryGetValue("Version", out PdfValue? catalogVersion))
                {
                    // A catalog Version can only raise the header version; for example, header 1.4
                    // with catalog /1.7 yields 1.7, while catalog /1.3 leaves 1.4.
                    if (Resolve(catalogVersion) is not PdfName catalogVersionName)
                        throw Error("Catalog Version must be a PDF version name.");
                    string overrideVersion = ParseVersion(catalogVersionName.Value);
                    if (string.CompareOrdinal(overrideVersion, Version) > 0)
                        Version = overrideVersion;
                }
            }
            else
                throw Error("PDF Root is not a Catalog.");
        }
        else
            throw Error("PDF trailer Root does not reference a catalog dictionary.");
    }

    internal string Version { get; }
    internal PdfDictionary Trailer { get; }
    internal PdfDictionary Catalog { get; }
    internal PdfStandardSecurityHandler? Security { get; }

    /// <summary>
    /// Follows a chain of references until it reaches a direct value; at most min(128,
    /// MaxObjectCount) distinct references may be visited, and a repeat throws.
    /// </summary>
    internal PdfValue Resolve(PdfValue value)
    {
        HashSet<PdfReference> seen = [];
        while (value is PdfReference reference)
        {
            if (!seen.Add(reference) ||
                seen.Count > Math.Min(MaximumReferenceDepth, options.MaxObjectCount))
                throw Error("Cyclic or excessive indirect reference chain.");
            value = ReadObject(reference);
        }

        return value;
    }

    /// <summary>
    /// Returns the cached or freshly parsed value of one indirect object, loading uncompressed
    /// objects from their file offset and compressed ones from their object stream.
    /// </summary>
    internal PdfValue ReadObject(PdfReference reference)
    {
        options.CancellationToken.ThrowIfCancellationRequested();
        // Absent or non-matching references resolve to null.
        if (reference.ObjectNumber <= 0 ||
            !entries.TryGetValue(reference.ObjectNumber, out XrefEntry entry) ||
            entry.Kind == 0 ||
            (entry.Kind == 1 ? entry.Field3 : 0) != reference.Generation)
        {
            // Free entries, unknown numbers and generation mismatches all resolve to null; a
            // compressed entry only matches generation 0, so with an entry of kind 2 for object
            // 12, "12 0 R" is read but "12 1 R" is null.
            return PdfNull.Instance;
        }

        lock (sync)
        {
            if (objects.TryGetValue(reference, out PdfValue? cached))
                return cached;
            // The depth check bounds recursion through stream Length lookups and object stream
            // containers.
            if (reading.Count >= MaximumReferenceDepth || !reading.Add(reference))
                throw Error("Cyclic or excessive object dependency.");
            try
            {
                // Kind 1 entries hold a file offset in Field2; everything else reaching here is
                // kind 2.
                PdfValue value = entry.Kind == 1
                    ? ReadIndirect(entry.Field2, reference, bootstrap: false).Value
                    : ReadCompressed(reference, entry);
                // Strings and streams are encrypted in indirect uncompressed objects; object
                // streams and the encryption dictionary itself remain unchanged.
                if (entry.Kind == 1 && Security is not null && reference != encryptReference)
                    value = Security.Decrypt(value, reference);
                // Only successful reads are cached; an exception leaves the object uncached and it
                // is retried on the next request.
                objects.Add(reference, value);
                return value;
            }
            finally
            {
                // Removed even on failure so a later read of the same object is not mistaken for a
                // cycle.
                reading.Remove(reference);
            }
        }
    }

    /// <summary>
    /// Decodes a stream with full reference resolution, charging the result to the document budget.
    /// </summary>
    internal byte[] DecodeStream(PdfStream stream) => Decode(stream, Resolve);

    private byte[] Decode(PdfStream stream, Func<PdfValue, PdfValue> resolve)
    {
        options.CancellationToken.ThrowIfCancellationRequested();
        lock (sync)
        {
            // With a total budget of 100 MB, 95 MB already decoded and a per-stream limit of 10
            // MB, remaining is 5 MB and the stream limit becomes 5 MB.
            long remaining = options.MaxTotalDecodedBytes - decodedBytes;
            if (remaining <= 0)
                throw Error("The PDF exceeds the configured total decoded byte budget.");
            // The filter pipeline enforces its own per-step limit, capped by what remains of the
            // document's total decoded byte budget.
            int limit = (int)Math.Min(options.MaxDecodedStreamBytes, remaining);
            byte[] result;
            try
            {
                result = PdfStreamDecoder.Decode(stream, resolve, limit);
            }
            catch (InvalidDataException ex)
            {
                // If the stream exceeds only the remaining aggregate document budget, call that
                // limit out instead of reporting generic stream corruption.
                throw new FormatException(
                    limit < options.MaxDecodedStreamBytes
                        ? "Invalid PDF stream, or the configured total decoded byte budget is exhausted."
                        : "Invalid or excessive encoded PDF stream.",
                    ex);
            }

            // Only successfully decoded output is charged.
            decodedBytes += result.Length;
            return result;
        }
    }

    /// <summary>
    /// Finds the last %%EOF, then the last startxref ending before it, and reads the offset between
    /// them; only white space and comments may follow that number up to %%EOF.
    /// </summary>
    private int FindStartxref()
    {
        int eof = LastIndexOf("%%EOF"u8, data.Length);
        if (eof < 0)
            throw Error("Missing PDF end-of-file marker.");
        int start = LastIndexOf("startxref"u8, eof);
        if (start < 0)
            throw Error("Missing startxref.");
        // Nine is the length of the startxref keyword, so parsing starts right after it and stops
        // at %%EOF.
        PdfTokenReader parser = new(data, start + 9, eof);
        int offset = FileOffset(parser.ReadInteger());
        parser.SkipWhiteSpaceAndComments();
        if (parser.Position != eof)
            throw Error("Unexpected data after startxref offset.");
        return offset;
    }

    /// <summary>
    /// Scans backwards for the last occurrence of token that ends at or before the index before;
    /// returns -1 when none exists.
    /// </summary>
    private int LastIndexOf(ReadOnlySpan<byte> token, int before)
    {
        for (int i = before - token.Length; i >= 0; i--)
        {
            if (data.AsSpan(i, token.Length).SequenceEqual(token))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Reads one xref section at offset, merges its entries and trailer keys into the reader's, and
    /// returns the Prev offset or null to end the chain.
    /// </summary>
    private int? ReadSection(int offset)
    {
        options.CancellationToken.ThrowIfCancellationRequested();
        // Registered before parsing, so a Prev pointing back to any earlier section is rejected as
        // a cycle.
        AddSection(offset);
        offset = SkipWhiteSpaceBeforeHeader(offset);
        // A classic table starts with 'x' and an XRef stream starts with its object number, so
        // anything else means the offset is wrong.
        if (data[offset] != (byte)'x')
        {
            byte b = data[offset];
            if (b is not (>= (byte)'0' and <= (byte)'9'))
                throw Error("Xref offset does not point exactly at a section or indirect object header.");
        }

        PdfTokenReader parser = new(data, offset);
        PdfDictionary trailer;
        if (parser.TryKeyword("xref"))
        {
            Dictionary<int, XrefEntry> section = [];
            while (!parser.TryKeyword("trailer"))
            {
                // Each subsection header is a first object number and a count; object 0 is allowed
                // here because tables begin with the free-list head.
                int start = ObjectNumber(parser.ReadInteger(), allowZero: true);
                int count = Count(parser.ReadInteger());
                if ((long)start + count > options.MaxObjectCount)
                    throw Error("Xref object range exceeds the configured limit.");
                for (int i = 0; i < count; i++)
                {
                    long field = parser.ReadInteger();
                    int generation = Generation(parser.ReadInteger());
                    string kind = parser.ReadKeyword();
                    // The first field is a byte offset for "n" entries and the next free object
                    // number for "f" entries, so only "n" fields are checked against the file
                    // length.
                    if (field is < 0 or > int.MaxValue || (kind != "n" && kind != "f"))
                        throw Error("Invalid xref entry.");
                    if (kind == "n")
                        FileOffset(field);
                    // Duplicate object numbers within one section are rejected rather than
                    // silently overwritten.
                    if (!section.TryAdd(start + i, new XrefEntry(kind == "n" ? 1 : 0, (int)field, generation)))
                        throw Error("Overlapping xref subsections.");
                }
            }

            trailer = parser.ReadValue() as PdfDictionary ?? throw Error("Expected xref trailer dictionary.");
            ValidateSize(trailer);
            // In a hybrid file the XRefStm stream supplies entries, typically compressed ones,
            // that the classic table cannot express.
            if (trailer.Entries.TryGetValue("XRefStm", out PdfValue? hybrid))
            {
                int hybridOffset = FileOffset(Integer(hybrid));
                AddSection(hybridOffset);
                var hybridSection = ReadXrefStream(hybridOffset);
                // Keep the classic section authoritative when both tables disagree.
                foreach (KeyValuePair<int, XrefEntry> pair in hybridSection.Entries)
                {
                    if (!section.TryGetValue(pair.Key, out XrefEntry existing) || existing.Kind == 0)
                        section[pair.Key] = pair.Value;
                }
            }
            // Because the chain is walked from the startxref section through Prev, sections
            // reached earlier take precedence; TryAdd keeps their entries over those of older
            // sections.
            foreach (KeyValuePair<int, XrefEntry> pair in section)
                entries.TryAdd(pair.Key, pair.Value);
        }
        else
        {
            var streamSection = ReadXrefStream(offset);
            trailer = streamSection.Trailer;
            foreach (KeyValuePair<int, XrefEntry> entry in streamSection.Entries)
                entries.TryAdd(entry.Key, entry.Value);
        }

        // Trailer keys follow the same first-wins rule, so the trailer found first supplies Root,
        // Encrypt and ID when several define them.
        foreach (KeyValuePair<string, PdfValue> pair in trailer.Entries)
            Trailer.Entries.TryAdd(pair.Key, pair.Value);
        // A Prev value is itself validated as a file offset before the next section is read.
        return trailer.Entries.TryGetValue("Prev", out PdfValue? previous)
            ? FileOffset(Integer(previous)) : null;
    }

    /// <summary>
    /// Skips at most 64 PDF white-space bytes (NUL, tab, LF, FF, CR, space) and never passes the
    /// last byte, so the caller may index the result.
    /// </summary>
    private int SkipWhiteSpaceBeforeHeader(int offset)
    {
        int start = offset;
        // Stopping at Length - 1 keeps data[offset] in range for the caller's header check.
        while (offset < data.Length - 1 &&
            offset - start < MaximumWhiteSpaceBeforeHeader &&
            data[offset] is (byte)'\0' or (byte)'\t' or (byte)'\n' or
                (byte)'\f' or (byte)'\r' or (byte)' ')
        {
            offset++;
        }

        return offset;
    }

    // The first element of the trailer ID array feeds the Standard Security Handler. Missing or
    // malformed IDs yield an empty value.
    private byte[] FileIdentifier()
    {
        if (Trailer.Entries.TryGetValue("ID", out PdfValue? identifier) &&
            Resolve(identifier) is PdfArray { Items.Count: > 0 } identifiers &&
            Resolve(identifiers.Items[0]) is PdfString value)
        {
            return value.Bytes;
        }
        return [];
    }

    /// <summary>
    /// Records an xref section offset, rejecting a revisit and counting sections against
    /// min(MaxXrefSections, MaxObjectCount).
    /// </summary>
    private void AddSection(int offset)
    {
        if (!sections.Add(offset))
            throw Error("Cyclic xref chain.");
        if (sections.Count > Math.Min(options.MaxXrefSections, options.MaxObjectCount))
            throw Error("The PDF has more xref sections than the configured limit.");
    }

    /// <summary>
    /// Parses "number generation obj value [stream ... endstream] endobj" at offset; when bootstrap
    /// is true the stream Length must be direct because the object table may not be ready yet.
    /// </summary>
    private (PdfValue Value, PdfReference Reference) ReadIndirect(
        int offset,
        PdfReference? expected,
        bool bootstrap)
    {
        FileOffset(offset);
        offset = SkipWhiteSpaceBeforeHeader(offset);
        if (data[offset] is not (>= (byte)'0' and <= (byte)'9'))
            throw Error("Object offset does not point exactly at an indirect object header.");
        PdfTokenReader parser = new(data, offset);
        PdfReference reference = new(
            ObjectNumber(parser.ReadInteger()),
            Generation(parser.ReadInteger()));
        // A null expected is used for XRef streams, whose number is not yet known from any table.
        if (expected is not null && reference != expected)
            throw Error("Xref offset does not match the indirect object header.");
        Require(parser, "obj");
        PdfValue value = parser.ReadValue();

        // Only a dictionary immediately followed by the stream keyword becomes a stream; other
        // values go straight to endobj.
        if (value is PdfDictionary dictionary && parser.TryKeyword("stream"))
        {
            int start = parser.Position;
            if (start >= data.Length)
                throw Error("Truncated stream header.");
            // PDF stream data starts after the keyword EOL; a lone carriage return is valid.
            if (data[start] == (byte)'\r')
            {
                start++;
                if (start < data.Length && data[start] == (byte)'\n')
                    start++;
            }
            else if (data[start] == (byte)'\n')
                start++;
            else
                throw Error("Stream keyword must be followed by an end-of-line marker.");
            if (!dictionary.Entries.TryGetValue("Length", out PdfValue? lengthValue))
                throw Error("Stream is missing Length.");
            if (bootstrap && lengthValue is PdfReference)
                throw new NotSupportedException("An xref stream must have a direct Length for bootstrap parsing.");
            // Outside bootstrap, Length may be an indirect reference, resolved through the normal
            // object table.
            long length = Integer(bootstrap ? lengthValue : Resolve(lengthValue));
            // Length may not run past the end of the file or exceed MaxFileBytes.
            if (length is < 0 || length > options.MaxFileBytes || length > data.Length - start)
                throw Error("Stream Length is invalid or exceeds the configured limit.");
            // The payload is copied, so the returned stream does not share the file buffer.
            byte[] payload = data.AsSpan(start, (int)length).ToArray();
            int end = start + (int)length;
            // After the payload, one optional CR, CRLF or LF is skipped; the next byte must begin
            // endstream, so a Length shorter than the real data is rejected here.
            if (end < data.Length && data[end] == (byte)'\r')
            {
                end++;
                if (end < data.Length && data[end] == (byte)'\n')
                    end++;
            }
            else if (end < data.Length && data[end] == (byte)'\n')
                end++;
            if (end >= data.Length || data[end] != (byte)'e')
                throw Error("Stream contains bytes outside its declared Length.");
            parser.Position = end;
            Require(parser, "endstream");
            value = new PdfStream(dictionary, payload);
        }

        Require(parser, "endobj");
        return (value, reference);
    }

    /// <summary>
    /// Reads an XRef stream at offset and returns its dictionary as trailer together with the
    /// entries it defines.
    /// </summary>
    private (PdfDictionary Trailer, Dictionary<int, XrefEntry> Entries) ReadXrefStream(int offset)
    {
        // The XRef stream is read before its table is installed, so its Type, W and Index
        // entries must be direct.
        if (ReadIndirect(offset, expected: null, bootstrap: true).Value is not PdfStream stream ||
            !stream.Dictionary.Entries.TryGetValue("Type", out PdfValue? type) ||
            type is not PdfName { Value: "XRef" })
        {
            throw Error("startxref does not point to an xref section or XRef stream.");
        }
        PdfDictionary dictionary = stream.Dictionary;
        // Size bounds every Index range below.
        int size = ValidateSize(dictionary);
        if (!dictionary.Entries.TryGetValue("W", out PdfValue? widthsValue) ||
            widthsValue is not PdfArray { Items.Count: 3 } widths)
        {
            throw Error("Xref stream W must contain three direct integers.");
        }

        // Integer rejects references and non-integers, so W must hold three direct numbers.
        long[] widthValues = [.. widths.Items.Select(Integer)];
        // Each field is at most eight bytes so it fits a 64-bit value, and at least one field must
        // have a width.
        if (widthValues.Any(static width => width is < 0 or > 8) || widthValues.Sum() == 0)
            throw Error("Invalid xref stream field widths.");

        // Index is a flat list of (first object, count) pairs; each range must end within Size.
        List<(int Start, int Count)> ranges = [];
        if (dictionary.Entries.TryGetValue("Index", out PdfValue? indexValue))
        {
            if (indexValue is not PdfArray index || index.Items.Count % 2 != 0)
                throw Error("Invalid xref stream Index.");
            for (int i = 0; i < index.Items.Count; i += 2)
            {
                int start = ObjectNumber(Integer(index.Items[i]), allowZero: true);
                int count = Count(Integer(index.Items[i + 1]));
                if ((long)start + count > size)
                    throw Error("Xref stream Index exceeds Size.");
                ranges.Add((start, count));
            }
        }
        else
            ranges.Add((0, size));

        // Summed as long so many large counts cannot overflow before the limit check.
        long total = ranges.Sum(static range => (long)range.Count);
        if (total > options.MaxObjectCount)
            throw Error("Xref stream exceeds the configured object limit.");
        // The resolver throws on any reference in the filter entries, because the object table is
        // not yet complete.
        byte[] bytes = Decode(stream, static value => value is PdfReference
            ? throw new NotSupportedException("Indirect xref stream filter metadata is not supported during bootstrap.")
            : value);
        // With W [1 2 1] and Index [0 3], each entry is 4 bytes and the decoded data must be
        // exactly 12 bytes.
        if (total * widthValues.Sum() != bytes.Length)
            throw Error("Xref stream length does not match its Index and W fields.");

        Dictionary<int, XrefEntry> result = [];
        int position = 0;
        foreach ((int start, int count) in ranges)
        {
            for (int i = 0; i < count; i++)
            {
                // W[0] defaults to type 1 when its width is zero.
                ulong entryType = widthValues[0] == 0 ? 1 : ReadField(bytes, ref position, (int)widthValues[0]);
                ulong second = ReadField(bytes, ref position, (int)widthValues[1]);
                ulong third = ReadField(bytes, ref position, (int)widthValues[2]);
                XrefEntry entry;
                // Type 1 is an uncompressed object at a byte offset; type 2 names the containing
                // object stream and the index inside it; type 0 is free; any other type becomes a
                // default entry of kind 0 and so reads as null.
                if (entryType == 1)
                {
                    if (second > int.MaxValue || third > ushort.MaxValue)
                        throw Error("Invalid in-use xref stream entry.");
                    entry = new XrefEntry(1, FileOffset((long)second), (int)third);
                }
                else if (entryType == 2)
                {
                    // Both the object stream number and the index are bounded by the object limit.
                    if (second >= (ulong)options.MaxObjectCount ||
                        third >= (ulong)options.MaxObjectCount)
                        throw Error("Compressed xref stream entry exceeds the configured object limit.");
                    entry = new XrefEntry(2, ObjectNumber((long)second), (int)third);
                }
                else if (entryType == 0)
                {
                    if (second > int.MaxValue || third > ushort.MaxValue)
                        throw Error("Invalid free xref stream entry.");
                    entry = new XrefEntry(0, (int)second, (int)third);
                }
                else
                    entry = default;
                // Overlapping Index ranges would assign the same object number twice.
                if (!result.TryAdd(start + i, entry))
                    throw Error("Overlapping xref stream Index ranges.");
            }
        }

        return (dictionary, result);
    }

    /// <summary>
    /// Reads a compressed object by parsing its object stream once, then extracting the value at
    /// the index held in Field3.
    /// </summary>
    private PdfValue ReadCompressed(PdfReference reference, XrefEntry entry)
    {
        // The local data here is the parsed object stream, not the file buffer.
        if (!objectStreams.TryGetValue(entry.Field2, out ObjectStreamData? data))
        {
            // The containing stream must itself be an uncompressed indirect object.
            if (!entries.TryGetValue(entry.Field2, out XrefEntry container) ||
                container.Kind != 1)
                throw Error("An object stream must be an uncompressed indirect stream.");
            // Reading the container through ReadObject applies decryption to the whole stream, so
            // the objects inside are used as decrypted.
            if (ReadObject(new PdfReference(entry.Field2, container.Field3)) is not PdfStream stream ||
                !stream.Dictionary.Entries.TryGetValue("Type", out PdfValue? type) ||
                Resolve(type) is not PdfName { Value: "ObjStm" })
            {
                throw Error("Compressed object points to a non-ObjStm stream.");
            }
            PdfDictionary dictionary = stream.Dictionary;
            if (!dictionary.Entries.TryGetValue("N", out PdfValue? countValue) ||
                !dictionary.Entries.TryGetValue("First", out PdfValue? firstValue))
                throw Error("Object stream is missing N or First.");
            // N and First may be indirect, so both are resolved.
            int count = Count(Integer(Resolve(countValue)));
            byte[] decoded = DecodeStream(stream);
            long headerLength = Integer(Resolve(firstValue));
            // An object stream holding zero objects, or a First outside the decoded data, is
            // rejected.
            if (count == 0 || headerLength < 0 || headerLength > decoded.Length)
                throw Error("Invalid object stream N or First.");
            // The header parser is bounded at First, so the pairs cannot be read from the
            // object-value section.
            PdfTokenReader headerParser = new(decoded, 0, (int)headerLength);
            int[] numbers = new int[count];
            int[] offsets = new int[count];
            HashSet<int> seenNumbers = [];
            for (int i = 0; i < count; i++)
            {
                numbers[i] = ObjectNumber(headerParser.ReadInteger());
                long objectOffset = headerParser.ReadInteger();
                // Object numbers must be unique, and offsets, measured from First, must strictly
                // increase and lie inside the value section.
                if (!seenNumbers.Add(numbers[i]) ||
                    objectOffset is < 0 || objectOffset >= decoded.Length - headerLength ||
                    (i > 0 && objectOffset <= offsets[i - 1]))
                    throw Error("Invalid object stream header or object boundaries.");
                offsets[i] = (int)objectOffset;
            }
            // First declares exactly where the object-value section begins; after the header pairs,
            // no non-white-space header data may be ignored.
            headerParser.SkipWhiteSpaceAndComments();
            if (headerParser.Position != headerLength)
                throw Error("Object stream First does not follow its complete object header.");
            data = new ObjectStreamData(
                decoded,
                (int)headerLength,
                numbers,
                offsets);
            objectStreams.Add(entry.Field2, data);
        }

        // The index from the xref entry must point to a header slot listing the same object
        // number.
        if (entry.Field3 >= data.Numbers.Length || data.Numbers[entry.Field3] != reference.ObjectNumber)
            throw Error("Compressed object index does not match the object stream header.");
        // Each value spans from its own offset to the next object's offset; with First 20 and
        // offsets [0, 15], index 1 covers bytes 35 to the end of the decoded data.
        int start = data.First + data.Offsets[entry.Field3];
        int end = entry.Field3 + 1 < data.Offsets.Length
            ? data.First + data.Offsets[entry.Field3 + 1]
            : data.Data.Length;
        PdfTokenReader parser = new(data.Data, start, end);
        PdfValue value = parser.ReadValue();
        parser.SkipWhiteSpaceAndComments();
        // The slice must hold exactly one value plus white space or comments.
        if (parser.Position != end)
            throw Error("Object stream value exceeds its declared boundaries.");
        return value;
    }

    /// <summary>
    /// Reads a big-endian unsigned field of width bytes and advances position; a width of zero
    /// yields 0 without consuming bytes.
    /// </summary>
    private static ulong ReadField(byte[] bytes, ref int position, int width)
    {
        ulong value = 0;
        for (int i = 0; i < width; i++)
            value = checked((value << 8) | bytes[position++]);
        return value;
    }

    /// <summary>
    /// Size must be between 1 and MaxObjectCount.
    /// </summary>
    private int ValidateSize(PdfDictionary dictionary)
    {
        if (!dictionary.Entries.TryGetValue("Size", out PdfValue? sizeValue))
            throw Error("Xref trailer is missing Size.");
        int size = Count(Integer(sizeValue));
        if (size < 1)
            throw Error("Xref Size must be positive.");
        return size;
    }

    /// <summary>
    /// Accepts counts from 0 to MaxObjectCount inclusive.
    /// </summary>
    private int Count(long value)
    {
        if (value < 0 || value > options.MaxObjectCount)
            throw Error("PDF object count exceeds the configured limit.");
        return (int)value;
    }
    /// <summary>
    /// Object numbers must be below MaxObjectCount; zero is allowed only where the caller passes
    /// allowZero.
    /// </summary>
    private int ObjectNumber(long value, bool allowZero = false)
    {
        if (value < (allowZero ? 0 : 1) || value >= options.MaxObjectCount)
            throw Error("Invalid PDF object number or configured object limit exceeded.");
        return (int)value;
    }
    /// <summary>
    /// Accepts positions from 0 to Length - 1 of the loaded data, which starts at the header after
    /// any byte order mark is dropped.
    /// </summary>
    private int FileOffset(long value)
    {
        if (value is < 0 || value >= data.Length)
            throw Error("Xref offset is outside the PDF file.");
        return (int)value;
    }

    /// <summary>
    /// Only 1.0 through 1.7 and 2.0 are accepted; anything else, including a malformed header,
    /// raises NotSupportedException rather than FormatException.
    /// </summary>
    private static string ParseVersion(string version)
    {
        if (version is not ("1.0" or "2.0" or "1.1" or "1.2" or "1.3" or "1.4" or "1.5" or "1.6" or "1.7"))
            throw new NotSupportedException("PDF version " + version + " is not supported.");
        return version;
    }

    /// <summary>
    /// Generation numbers range from 0 to 65535.
    /// </summary>
    private static int Generation(long value)
    {
        if (value is < 0 or > ushort.MaxValue)
            throw Error("Invalid PDF generation number.");
        return (int)value;
    }

    /// <summary>
    /// Converts a direct PdfNumber holding a finite whole value to long; references and other types
    /// are rejected.
    /// </summary>
    private static long Integer(PdfValue value)
    {
        // The upper bound uses >= because long.MaxValue converts to the double 2^63, which is
        // already outside the long range.
        if (value is not PdfNumber { Value: var number } ||
            !double.IsFinite(number) ||
            number != Math.Truncate(number) ||
            number < long.MinValue ||
            number >= long.MaxValue)
        {
            throw Error("Expected an integer PDF value.");
        }
        return (long)number;
    }

    /// <summary>
    /// Consumes the keyword if present, otherwise throws a FormatException naming it.
    /// </summary>
    private static void Require(PdfTokenReader parser, string keyword)
    {
        if (!parser.TryKeyword(keyword))
            throw Error("Expected PDF keyword " + keyword + ".");
    }

    /// <summary>
    /// Returns rather than throws, so callers write "throw Error(...)" and the compiler sees every
    /// such path end.
    /// </summary>
    private static FormatException Error(string message) => new(message);

    /// <summary>
    /// Kind 0 is free, 1 is uncompressed (Field2 byte offset, Field3 generation), 2 is compressed
    /// (Field2 object stream number, Field3 index in it).
    /// </summary>
    private readonly record struct XrefEntry(int Kind, int Field2, int Field3);
    /// <summary>
    /// Decoded object stream bytes with First and parallel arrays of object numbers and their
    /// offsets from First.
    /// </summary>
    private sealed record ObjectStreamData(byte[] Data, int First, int[] Numbers, int[] Offsets);
}
