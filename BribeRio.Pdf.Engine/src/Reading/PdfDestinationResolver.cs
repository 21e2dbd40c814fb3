/*
 * Turns a PDF destination into a validated explicit destination array, or into PdfNull when it
 * cannot be resolved or is malformed. The input may be an explicit array, a dictionary with a D
 * entry, a name, or a string. Named destinations are looked up first in the catalog's Dests
 * dictionary and then in the Names Dests name tree. Each hit is resolved again, so chains of names
 * and wrappers are followed.
 */
using System.Text;

namespace BribeRio.Pdf.Engine.Reading;

internal static class PdfDestinationResolver
{
    private const int MaximumNodes = 200_000;

    internal static PdfValue Resolve(PdfFileReader reader, PdfValue destination)
    {
        ArgumentNullException.ThrowIfNull(reader);
        // One name set serves the whole call, so a name met twice along a chain throws as cyclic.
        return Resolve(destination, 0, new HashSet<string>(StringComparer.Ordinal));

        PdfValue Resolve(PdfValue value, int depth, HashSet<string> names)
        {
            if (depth > 128) throw new FormatException("PDF destination nesting exceeds the supported limit.");
            value = reader.Resolve(value);
            if (value is PdfArray array)
            {
                // PDF 32000-1: a destination array has a target page and a typed view with only the view operands allowed.
                if (array.Items.Count < 2 || array.Items[0] is not PdfReference pageReference || reader.Resolve(pageReference) is not PdfDictionary page || !page.Entries.TryGetValue("Type", out var pageKind) || reader.Resolve(pageKind) is not PdfName { Value: "Page" } || reader.Resolve(array.Items[1]) is not PdfName view) return PdfNull.Instance;
                // The counts include the page and the view name. An unknown view gives -1, which
                // no array length matches.
                var expected = view.Value switch { "Fit" or "FitB" => 2, "FitH" or "FitV" or "FitBH" or "FitBV" => 3, "XYZ" => 5, "FitR" => 6, _ => -1 };
                if (array.Items.Count != expected) return PdfNull.Instance;
                // For example, [page /XYZ 0 792 null] has five items and a null zoom, so it is
                // returned. In a FitR array any null operand gives PdfNull.
                for (var i = 2; i < array.Items.Count; i++)
                {
                    var operand = reader.Resolve(array.Items[i]);
                    if (operand is PdfNull && view.Value != "FitR") continue;
                    if (operand is not PdfNumber number || !double.IsFinite(number.Value)) return PdfNull.Instance;
                }
                return array;
            }
            if (value is PdfDictionary wrapper)
                return wrapper.Entries.TryGetValue("D", out var wrapped) ? Resolve(wrapped, depth + 1, names) : PdfNull.Instance;
            // String keys are mapped byte for byte through Latin-1, the same conversion FindInTree
            // uses on tree keys, so the two compare as plain strings.
            var name = value switch { PdfName n => n.Value, PdfString s => Encoding.Latin1.GetString(s.Bytes), _ => null! };
            if (name is null) return PdfNull.Instance;
            if (!names.Add(name)) throw new FormatException("Cyclic named PDF destination.");
            // A hit in the Dests dictionary wins, and the name tree is not consulted.
            if (reader.Catalog.Entries.TryGetValue("Dests", out var old) && reader.Resolve(old) is PdfDictionary oldTable && oldTable.Entries.TryGetValue(name, out var oldValue))
                return Resolve(oldValue, depth + 1, names);
            if (!reader.Catalog.Entries.TryGetValue("Names", out var namesValue) || reader.Resolve(namesValue) is not PdfDictionary namesDict || !namesDict.Entries.TryGetValue("Dests", out var tree)) return PdfNull.Instance;
            // Each tree lookup gets its own visited set, so the node cap applies per lookup.
            var visited = new HashSet<PdfDictionary>(ReferenceEqualityComparer.Instance);
            var found = FindInTree(tree, name, visited, 0);
            return found is PdfNull ? found : Resolve(found, depth + 1, names);
        }

        PdfValue FindInTree(PdfValue nodeValue, string key, HashSet<PdfDictionary> visited, int depth)
        {
            if (depth > 128 || visited.Count >= MaximumNodes) throw new FormatException("PDF destination name tree exceeds the supported limit.");
            var node = reader.Resolve(nodeValue);
            // A node that is not a dictionary counts as not found rather than as an error.
            if (node is not PdfDictionary dictionary) return PdfNull.Instance;
            if (!visited.Add(dictionary)) throw new FormatException("Cyclic PDF destination name tree.");
            if (dictionary.Entries.TryGetValue("Names", out var names))
            {
                if (reader.Resolve(names) is not PdfArray pairs || pairs.Items.Count % 2 != 0) throw new FormatException("Invalid PDF destination name tree entries.");
                for (var i = 0; i < pairs.Items.Count; i += 2)
                    if (reader.Resolve(pairs.Items[i]) is PdfString text && Encoding.Latin1.GetString(text.Bytes) == key) return pairs.Items[i + 1];
            }
            if (dictionary.Entries.TryGetValue("Kids", out var kids) && reader.Resolve(kids) is PdfArray kidArray)
                foreach (var kid in kidArray.Items)
                {
                    var result = FindInTree(kid, key, visited, depth + 1);
                    // Kids are searched depth first and in order, and the first non-null result
                    // wins. A value stored directly as null looks the same as a miss, so the
                    // search goes on.
                    if (result is not PdfNull) return result;
                }
            return PdfNull.Instance;
        }
    }
}
