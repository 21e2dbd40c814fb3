/*
 * Rewrites an already serialized PDF into a new file. It reads every object back through
 * PdfFileReader and can Flate-compress unfiltered streams, apply the standard security handler,
 * and pack non-stream objects into object streams. Write drives the whole pass. WriteObject
 * records each object's byte offset in a shared dictionary, and the xref writers read that
 * dictionary afterwards. Because of this, every object must be written before the cross-reference
 * table or stream.
 */
namespace BribeRio.Pdf.Engine.Internals;

using System.IO.Compression;
using System.Security.Cryptography;
using Reading;
using Security;

internal static class PdfObjectStreamWriter
{
    private const int ObjectsPerStream = 100;
    /// <summary>
    /// Every size limit is raised to its type maximum, so reading the input never stops on a cap,
    /// while the input is held to a single xref section.
    /// </summary>
    private static readonly PdfReadOptions OwnOutput = new()
    {
        MaxFileBytes = int.MaxValue,
        MaxDecodedStreamBytes = int.MaxValue,
        MaxObjectCount = int.MaxValue,
        MaxPageCount = int.MaxValue,
        MaxTotalDecodedBytes = long.MaxValue,
        MaxXrefSections = 1
    };

    /// <summary>
    /// options may be null here, in which case the result depends only on whether security is
    /// given.
    /// </summary>
    internal static bool IsNeeded(PdfSaveOptions options, PdfSecurityOptions? security) =>
        security is not null || options?.UseObjectStreams == true || options?.CompressUncompressedStreams == true;

    internal static byte[] Write(byte[] classic, PdfSaveOptions options, PdfSecurityOptions? security)
    {
        var reader = new PdfFileReader(classic, OwnOutput);
        // Bytes 5 to 7 of a header such as "%PDF-1.4" give "1.4". Object streams need 1.5, so an
        // ordinally smaller version is raised, while "2.0" is kept.
        var version = System.Text.Encoding.ASCII.GetString(classic, 5, 3);
        if (options.UseObjectStreams && string.CompareOrdinal(version, "1.5") < 0)
        {
            version = "1.5";
        }

        // Objects 1 to Size-1 are read at generation 0. Slot 0 stays null because it is the head
        // of the free list.
        var size = (int)((PdfNumber)reader.Trailer.Entries["Size"]).Value;
        var values = new PdfValue[size];
        for (var n = 1; n < size; n++)
        {
            values[n] = reader.ReadObject(new PdfReference(n, 0));
        }

        // Size, Prev, XRefStm and Encrypt are dropped because the output gets a single fresh xref,
        // and Size and Encrypt are set again later.
        var trailer = reader.Trailer.Entries.Where(e => e.Key is not ("Size" or "Prev" or "XRefStm" or "Encrypt")).ToDictionary(e => e.Key, e => e.Value, StringComparer.Ordinal);
        if (options.CompressUncompressedStreams)
        {
            for (var n = 1; n < size; n++)
            {
                if (values[n] is not PdfStream stream || !Compressible(stream))
                {
                    continue;
                }

                // The deflated data replaces the original only when it is smaller, and the old
                // Filter and DecodeParms entries are removed so they don't conflict with
                // FlateDecode.
                var deflated = PdfSyntax.Compress(stream.Data);
                if (deflated.Length < stream.Data.Length)
                {
                    var entries = stream.Dictionary.Entries.Where(e => e.Key is not ("Filter" or "DecodeParms")).ToDictionary(e => e.Key, e => e.Value, StringComparer.Ordinal);
                    entries["Filter"] = new PdfName("FlateDecode");
                    values[n] = new PdfStream(new PdfDictionary(entries), deflated);
                }
            }
        }

        PdfStandardSecurityHandler? handler = null;
        PdfDictionary? encryptDictionary = null;
        if (security is not null)
        {
            PdfArray pair;
            // An existing two-string ID is reused with indirect items resolved; otherwise the MD5
            // of the input fills both halves. The first string feeds key derivation in Create.
            if (trailer.TryGetValue("ID", out var id) && reader.Resolve(id) is PdfArray { Items.Count: 2 } existing && existing.Items.All(item => reader.Resolve(item) is PdfString))
            {
                pair = new PdfArray(existing.Items.Select(reader.Resolve).ToList());
            }
            else
            {
                var original = MD5.HashData(classic);
                pair = new PdfArray([new PdfString(original), new PdfString(original)]);
            }
            trailer["ID"] = pair;

            (handler, encryptDictionary) = PdfStandardSecurityHandler.Create(security, ((PdfString)pair.Items[0]).Bytes);
            // AES-256 in a file not headed 2.0 is declared through the catalog's ADBE extension
            // entry.
            if (security.Algorithm == PdfEncryptionAlgorithm.Aes256 && version != "2.0")
            {
                DeclareAes256Extension(values, trailer);
            }
        }

        using var output = new MemoryStream();
        Ascii(output, "%PDF-" + version + "\n");
        // Fixed second line written right after the header and before any offset is recorded.
        output.Write([0x25, 0xE2, 0xE3, 0xCF, 0xD3, 0x0A]);
        var offsets = new Dictionary<int, long>();
        var compressed = new Dictionary<int, (int Stream, int Index)>();
        var root = (trailer.GetValueOrDefault("Root") as PdfReference)?.ObjectNumber ?? 0;
        // Streams can't go inside object streams, and the catalog is kept out as well. A missing
        // Root reference gives 0, which excludes nothing.
        var streamable = options.UseObjectStreams ? Enumerable.Range(1, size - 1).Where(n => n != root && values[n] is not PdfStream).ToArray() : [];
        var inCompressedStream = streamable.ToHashSet();
        for (var n = 1; n < size; n++)
        {
            if (!inCompressedStream.Contains(n))
            {
                // Each top-level object is encrypted with its own number and generation 0. Objects
                // that go into object streams are not encrypted one by one; their whole container
                // is encrypted instead.
                WriteObject(output, offsets, n, handler is not null ? handler.Encrypt(values[n], new PdfReference(n, 0)) : values[n]);
            }
        }

        // New numbers follow the existing ones. With Size 250 and 150 streamable objects, chunks
        // of 100 and 50 become streams 250 and 251, the encrypt dictionary becomes 252, and the
        // xref stream becomes 253.
        var next = size;
        foreach (var group in streamable.Chunk(ObjectsPerStream))
        {
            var streamNumber = next++;
            var header = new System.Text.StringBuilder();
            using var body = new MemoryStream();
            for (var index = 0; index < group.Length; index++)
            {
                // The header lists pairs of object number and offset, with offsets counted from
                // the start of the body; First holds the header length so readers can add it.
                header.Append(group[index].ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(' ').Append(body.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(' ');
                body.Write(Reading.PdfValueWriter.Serialize(values[group[index]]));
                body.WriteByte(10);
                // These (stream, index) pairs become the type-2 entries of the xref stream.
                compressed[group[index]] = (streamNumber, index);
            }

            var prefix = PdfSyntax.Ascii(header.ToString().TrimEnd() + "\n");
            var dictionary = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal)
            {
                ["Type"] = new PdfName("ObjStm"), ["N"] = new PdfNumber(group.Length), ["First"] = new PdfNumber(prefix.Length),
                ["Filter"] = new PdfName("FlateDecode")
            });
            PdfValue objectStream = new PdfStream(dictionary, PdfSyntax.Compress(prefix.Concat(body.ToArray()).ToArray()));
            WriteObject(output, offsets, streamNumber, handler is null ? objectStream : handler.Encrypt(objectStream, new PdfReference(streamNumber, 0)));
        }

        if (encryptDictionary is not null)
        {
            // The encrypt dictionary is written in the clear and takes the next free number.
            var encryptNumber = next++;
            WriteObject(output, offsets, encryptNumber, encryptDictionary);
            trailer["Encrypt"] = new PdfReference(encryptNumber, 0);
        }

        if (options.UseObjectStreams)
        {
            WriteXrefStream(output, offsets, compressed, next, trailer);
        }
        else
        {
            WriteXrefTable(output, offsets, next, trailer);
        }

        return output.ToArray();
    }

    private static bool Compressible(PdfStream stream)
    {
        var entries = stream.Dictionary.Entries;
        // A missing, null or empty-array Filter counts as unfiltered. Streams backed by an
        // external file (F), and metadata, xref and object streams, are left untouched.
        var unfiltered = entries.TryGetValue("Filter", out var filter) && filter is not PdfNull ? filter is PdfArray { Items.Count: 0 } : true;
        return unfiltered && !entries.ContainsKey("F") && !(entries.GetValueOrDefault("Type") is PdfName { Value: "Metadata" or "XRef" or "ObjStm" });
    }

    private static void DeclareAes256Extension(PdfValue[] values, Dictionary<string, PdfValue> trailer)
    {
        // References are resolved against the values array rather than the reader, so edits made
        // earlier are seen; out-of-range references come back unchanged.
        PdfValue Resolve(PdfValue value) => value is PdfReference reference && reference.ObjectNumber < values.Length ? values[reference.ObjectNumber] : value;
        if (trailer.GetValueOrDefault("Root") is not PdfReference root || root.ObjectNumber >= values.Length || values[root.ObjectNumber] is not PdfDictionary catalog)
        {
            return;
        }

        var extensions = catalog.Entries.TryGetValue("Extensions", out var value) && Resolve(value) is PdfDictionary declared
            ? new Dictionary<string, PdfValue>(declared.Entries, StringComparer.Ordinal)
            : new Dictionary<string, PdfValue>(StringComparer.Ordinal);
        // A declared ADBE extension level of 8 or more already covers AES-256, so the catalog is
        // left as it is.
        if (extensions.TryGetValue("ADBE", out var existing) && Resolve(existing) is PdfDictionary adobe && adobe.Entries.TryGetValue("ExtensionLevel", out var level) && Resolve(level) is PdfNumber { Value: >= 8 })
        {
            return;
        }

        extensions["ADBE"] = new PdfDictionary(new Dictionary<string, PdfValue>(StringComparer.Ordinal)
        {
            ["BaseVersion"] = new PdfName("1.7"), ["ExtensionLevel"] = new PdfNumber(8)
        });
        // A new catalog replaces the slot instead of being edited in place, and other extension
        // prefixes are copied over as well.
        values[root.ObjectNumber] = new PdfDictionary(new Dictionary<string, PdfValue>(catalog.Entries, StringComparer.Ordinal) { ["Extensions"] = new PdfDictionary(extensions) });
    }

    private static void WriteObject(MemoryStream output, Dictionary<int, long> offsets, int number, PdfValue value)
    {
        // Xref entries point at the start of the "N 0 obj" line.
        offsets[number] = output.Position;
        Ascii(output, number.ToString(System.Globalization.CultureInfo.InvariantCulture) + " 0 obj\n");
        output.Write(Reading.PdfValueWriter.Serialize(value));
        Ascii(output, "\nendobj\n");
    }

    private static void WriteXrefTable(MemoryStream output, Dictionary<int, long> offsets, int size, Dictionary<string, PdfValue> trailer)
    {
        var at = output.Position;
        // Every entry is 20 bytes: a 10-digit offset, a generation and a type letter, then " \n".
        // All numbers 1 to size-1 must have offsets, which holds because nothing is packed when
        // object streams are off.
        var text = new System.Text.StringBuilder($"xref\n0 {size}\n0000000000 65535 f \n");
        for (var n = 1; n < size; n++)
        {
            text.Append(offsets[n].ToString("D10", System.Globalization.CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        }

        text.Append("trailer\n");
        Ascii(output, text.ToString());
        output.Write(Reading.PdfValueWriter.Serialize(Trailer(size, trailer)));
        Ascii(output, "\nstartxref\n" + at.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n%%EOF\n");
    }

    private static void WriteXrefStream(MemoryStream output, Dictionary<int, long> offsets, Dictionary<int, (int Stream, int Index)> compressed, int number, Dictionary<string, PdfValue> trailer)
    {
        var size = number + 1;
        var at = output.Position;
        // The xref stream's own number and offset are registered first, so the width computation
        // covers them.
        offsets[number] = at;
        var maximum = Math.Max(offsets.Values.Max(), size);
        var width = 1;
        // The loop picks the fewest bytes, up to 8, that hold the largest offset or size. For
        // 70000, shifting by 8 and by 16 are both non-zero, while shifting by 24 gives 0, so the
        // width is 3.
        while (width < 8 && maximum >> (8 * width) != 0)
        {
            width++;
        }

        var data = new byte[size * (3 + width)];
        for (var n = 0; n < size; n++)
        {
            // Each record is a type byte, a big-endian field of width bytes and a two-byte index,
            // matching the W array [1 width 2].
            var record = data.AsSpan(n * (3 + width), 3 + width);
            int type;
            long field;
            int index;
            if (n == 0)
            {
                type = 0;
                field = 0;
                index = 65535;
            }
            else if (compressed.TryGetValue(n, out var location))
            {
                type = 2;
                field = location.Stream;
                index = location.Index;
            }
            else
            {
                type = 1;
                field = offsets[n];
                index = 0;
            }
            record[0] = (byte)type;
            for (var byteIndex = 0; byteIndex < width; byteIndex++)
            {
                record[1 + byteIndex] = (byte)(field >> (8 * (width - 1 - byteIndex)));
            }
            // The index is kept to two bytes: 65535 for the free head, and under ObjectsPerStream
            // inside object streams.
            record[1 + width] = (byte)((uint)index >> 8);
            record[2 + width] = (byte)index;
        }

        var dictionary = Trailer(size, trailer);
        dictionary.Entries["Type"] = new PdfName("XRef");
        dictionary.Entries["W"] = new PdfArray([new PdfNumber(1), new PdfNumber(width), new PdfNumber(2)]);
        dictionary.Entries["Filter"] = new PdfName("FlateDecode");
        // The xref stream is written as a plain object, and startxref points at its offset.
        WriteObject(output, offsets, number, new PdfStream(dictionary, PdfSyntax.Compress(data)));
        Ascii(output, "startxref\n" + at.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n%%EOF\n");
    }

    private static PdfDictionary Trailer(int size, Dictionary<string, PdfValue> trailer)
    {
        // Size goes in first; the copied entries can't override it because Size was filtered out
        // earlier.
        var result = new Dictionary<string, PdfValue>(StringComparer.Ordinal) { ["Size"] = new PdfNumber(size) };
        foreach (var entry in trailer)
        {
            result[entry.Key] = entry.Value;
        }

        return new PdfDictionary(result);
    }

    private static void Ascii(Stream output, string text) => output.Write(System.Text.Encoding.ASCII.GetBytes(text));
}
