/*
 * Recognises PDF action dictionaries by their S type, and copies an action plus every action
 * reachable through Next into one flat chain. Copy walks the source depth first and passes each
 * entry through the caller's callback. It rewrites GoTo destinations through
 * PdfDestinationResolver, then links the results as a head action whose Next array lists the rest
 * in visit order.
 */
namespace BribeRio.Pdf.Engine.Reading;

internal static class PdfActionTransfer
{
    static readonly HashSet<string> kinds = new(StringComparer.Ordinal)
    {
        "GoTo", "GoToR", "GoToE", "Launch", "Thread", "URI", "Sound", "Movie", "Hide", "Named",
        "SubmitForm", "ResetForm", "ImportData", "JavaScript", "SetOCGState", "Rendition", "Trans", "GoTo3DView"
    };

    /// <summary>
    /// A missing S, an S that is not a name, or a type outside kinds gives false.
    /// </summary>
    internal static bool IsAction(PdfFileReader reader, PdfDictionary dictionary) =>
        dictionary.Entries.TryGetValue("S", out var type) && reader.Resolve(type) is PdfName name && kinds.Contains(name.Value);

    internal static PdfValue Copy(PdfFileReader reader, PdfValue value, Func<PdfValue, PdfValue> copy)
    {
        var actions = new List<PdfDictionary>();
        // This holds only the objects on the current recursion path, and finally removes them. An
        // action reached through two branches is therefore copied twice, while a true loop throws.
        var path = new HashSet<PdfValue>(ReferenceEqualityComparer.Instance);
        var count = 0;
        void Walk(PdfValue source, int depth)
        {
            if (depth > 128 || ++count > 200000) throw new FormatException("PDF action chain exceeds limits.");
            var resolved = reader.Resolve(source);
            if (resolved is PdfNull) return;
            if (!path.Add(resolved)) throw new FormatException("Cyclic PDF action chain.");
            try
            {
            if (resolved is PdfArray array) { foreach (PdfValue item in array.Items) Walk(item, depth + 1); return; }
            if (resolved is not PdfDictionary dictionary || !dictionary.Entries.TryGetValue("S", out PdfValue kindValue) || reader.Resolve(kindValue) is not PdfName kind) throw new FormatException("An action must contain an action type.");
            // Next is dropped because the chain is rebuilt below, and a GoTo D is replaced by its
            // resolved form.
            var transferred = dictionary.Entries.Where(e => e.Key != "Next" && !(kind.Value == "GoTo" && e.Key == "D")).ToDictionary(e => e.Key, e => copy(e.Value), StringComparer.Ordinal);
            var storeAction = true;
            if (kind.Value == "GoTo")
            {
                if (!dictionary.Entries.TryGetValue("D", out PdfValue destination)) throw new FormatException("GoTo action has no destination.");
                var resolvedDestination = copy(PdfDestinationResolver.Resolve(reader, destination));
                // A GoTo is left out unless its destination resolves to a non-empty array with a
                // non-null first item. Its Next actions are still walked.
                storeAction = resolvedDestination is PdfArray { Items.Count: > 0 } destinationArray && destinationArray.Items[0] is not PdfNull;
                if (storeAction) transferred["D"] = resolvedDestination;
            }
            if (storeAction) actions.Add(new PdfDictionary(transferred));
            if (dictionary.Entries.TryGetValue("Next", out PdfValue next)) Walk(next, depth + 1);
            }
            finally { path.Remove(resolved); }
        }
        Walk(value, 0);
        if (actions.Count == 0) return PdfNull.Instance;
        var first = actions[0];
        // Nested chains flatten in pre-order. For example, A with Next [B, C], where B has Next D,
        // gives A with Next [B, D, C].
        if (actions.Count > 1) first.Entries["Next"] = new PdfArray(actions.Skip(1).Cast<PdfValue>().ToList());
        return first;
    }
}
