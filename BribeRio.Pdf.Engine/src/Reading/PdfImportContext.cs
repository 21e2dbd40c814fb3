/*
 * Copies PDF values from one or more source readers into a shared PdfObjects store and renumbers
 * their indirect references. Copy maps each new (reader, reference) pair to a freshly reserved id
 * and queues it. Complete then drains the queue: it reads each source object, passing it through
 * any registered rewrite, copies it and serializes it into its reserved slot, which can queue
 * further objects. Seed and Rewrite take effect only for references that have not yet been mapped
 * or read.
 */
using BribeRio.Pdf.Engine.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRio.Pdf.Engine.Reading;
internal sealed class PdfImportContext(PdfObjects objects, int maximumObjects)
{
    /// <summary>
    /// The key includes the reader, so the same object number coming from two different files maps
    /// to two separate ids.
    /// </summary>
    private readonly Dictionary<(PdfFileReader Reader, PdfReference Reference), int> references = [];
    private readonly Queue<(PdfFileReader Reader, PdfReference Reference, int Id)> pending = [];
    private readonly Dictionary<(PdfFileReader Reader, PdfReference Reference), Func<PdfValue, PdfValue>> rewrites = [];
    internal void Rewrite(PdfFileReader reader, PdfReference reference, Func<PdfValue, PdfValue> rewrite) => this.rewrites[(reader, reference)] = rewrite;
    internal PdfValue Read(PdfFileReader reader, PdfReference reference) => this.rewrites.TryGetValue((reader, reference), out Func<PdfValue, PdfValue>? rewrite) ? rewrite(reader.ReadObject(reference)) : reader.ReadObject(reference);
    internal void Seed(PdfFileReader reader, PdfReference reference, int id) => this.references[(reader, reference)] = id;

    internal bool HasMapping(PdfFileReader reader, PdfReference reference) => this.references.ContainsKey((reader, reference));

    internal PdfValue Copy(PdfFileReader reader, PdfValue value) => this.Copy(reader, value, null);

    /// <summary>
    /// Depth counts nesting inside one object only, because references are returned without being
    /// followed and Complete restarts each queued object at depth 0.
    /// </summary>
    internal PdfValue Copy(PdfFileReader reader, PdfValue value, Dictionary<PdfReference, int>? local, int depth = 0)
    {
        if (depth > 128) throw new FormatException("Imported PDF values exceed nesting limit.");
        if(value is PdfReference reference)
        {
            // A local mapping wins over the shared map and is neither recorded nor queued.
            if(local is not null && local.TryGetValue(reference, out int localId)) return new PdfReference(localId);
            if(!this.references.TryGetValue((reader, reference), out int id)) {
                // The limit counts every mapping, seeded ones included, so Seed calls use up part
                // of maximumObjects.
                if(this.references.Count >= maximumObjects) throw new FormatException("Imported PDF object limit exceeded.");
                id=objects.Reserve(); this.references.Add((reader, reference), id); this.pending.Enqueue((reader, reference, id));
                return new PdfReference(id);
            }
            // A mapping to 0, which Seed can store, turns the reference into PdfNull instead of a
            // reference.
            return id == 0 ? PdfNull.Instance : new PdfReference(id);
        }
        // Action dictionaries are handed to PdfActionTransfer, and their nested values come back
        // through this same recursion at depth + 1.
        if(value is PdfDictionary action && PdfActionTransfer.IsAction(reader, action)) return PdfActionTransfer.Copy(reader, action, item => this.Copy(reader, item, local, depth + 1));
        return value switch
        {
            PdfArray src => new PdfArray(src.Items.Select(item=>this.Copy(reader, item, local, depth+1)).ToList()),
            PdfDictionary src => new PdfDictionary(src.Entries.ToDictionary(e=>e.Key, e=>this.Copy(reader, e.Value, local, depth+1), StringComparer.Ordinal)),
            PdfStream src => new PdfStream(new PdfDictionary(src.Dictionary.Entries.Where(e=>e.Key is not "Length").ToDictionary(e=>e.Key, e=>this.Copy(reader, e.Value, local, depth+1), StringComparer.Ordinal)), src.Data),
            _ => value
        };
    }

    /// <summary>
    /// The value is serialized as given, so any references inside it are written without remapping.
    /// </summary>
    internal int Add(PdfValue value)
    {
        int id = objects.Reserve();
        objects.SetRaw(id, PdfValueWriter.Serialize(value));
        return id;
    }

    internal void Complete()
    {
        // Copying an object can queue new references, so the loop runs until no unvisited object
        // remains; these copies use no local map.
        while(this.pending.TryDequeue(out (PdfFileReader Reader, PdfReference Reference, int Id) item))
            objects.SetRaw(item.Id, PdfValueWriter.Serialize(this.Copy(item.Reader, this.Read(item.Reader, item.Reference))));
    }
}
