/*
 * Parses PDF bytes and flattens the page tree into a list of pages with their inherited attributes
 * resolved, validating the tree along the way. The constructor walks recursively from the
 * catalog's Pages entry and records intermediate node references. For each leaf it records a
 * checked media box, crop box, rotation, resources and user unit. It then looks for signatures
 * under catalog Perms and in AcroForm fields. The remaining members read catalog keys and the
 * trailer's Info dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRio.Pdf.Engine.Reading;
/// <summary>
/// Rotation is normalized into 0–359, and Resources may come from an ancestor node, whereas
/// Dictionary is the page's own node.
/// </summary>
internal sealed record ImportedPdfPage(ImportedPdfDocument Document, PdfReference Reference, PdfDictionary Dictionary, PdfDictionary Resources, PdfRectangle MediaBox, PdfRectangle CropBox, int Rotation, double UserUnit);

internal sealed class ImportedPdfDocument
{
    internal PdfFileReader Reader { get; }
    internal PdfReadOptions Options { get; }
    internal bool IsSigned { get; }
    internal List<ImportedPdfPage> Pages { get; } = [];
    internal List<PdfReference> PageTreeNodes { get; } = [];
    /// <summary>
    /// A key counts as present only when it exists and does not resolve to null; the topology keys
    /// are a subset of the complex-catalog keys.
    /// </summary>
    internal bool HasComplexCatalog => new[]{"AcroForm","StructTreeRoot","OCProperties","Names","Dests","PageLabels","Threads","Collection","AF","OutputIntents","URI","Extensions"}.Any(this.HasCatalogEntry);
    internal bool HasTopologyConstraints => new[]{"AcroForm","StructTreeRoot","PageLabels","Threads"}.Any(this.HasCatalogEntry);

    internal ImportedPdfDocument(byte[] bytes, PdfReadOptions options)
    {
        this.Options = options;
        this.Reader = new PdfFileReader(bytes, options);
        // The discard expression exists only to throw when the catalog has no Pages entry.
        _ = this.Reader.Catalog.Entries.TryGetValue("Pages", out PdfValue? root) ? 0 : throw new FormatException("PDF catalog has no page tree.");
        this.Walk(root!, new Dictionary<string, PdfValue>(StringComparer.Ordinal), [], 0);
        if(this.Pages.Count==0) throw new FormatException("PDF page tree is empty.");
        this.IsSigned = this.HasPermissionSignature() || this.HasSignatureFields();
    }

    /// <summary>
    /// Each node gets its own copy of the inherited values, so siblings never see each other's
    /// overrides. The seen set is shared across the whole walk, so any node reached twice, whether
    /// through a cycle or a shared kid, is rejected.
    /// </summary>
    private void Walk(PdfValue value, Dictionary<string, PdfValue> inherited, HashSet<PdfReference> seen, int depth)
    {
        this.Options.CancellationToken.ThrowIfCancellationRequested();
        if(depth>128) throw new FormatException("PDF page tree exceeds nesting limit.");
        if(value is not PdfReference reference || !seen.Add(reference)) throw new FormatException("PDF page tree contains a direct node or cycle.");
        PdfDictionary node = this.Reader.Resolve(value) as PdfDictionary ?? throw new FormatException("PDF page tree node is not a dictionary.");
        var next = new Dictionary<string, PdfValue>(inherited, StringComparer.Ordinal);
        // Only non-null values override an ancestor's value, and they are stored unresolved.
        foreach(string key in new[]{"Resources","MediaBox","CropBox","Rotate"}) if(node.Entries.TryGetValue(key,out PdfValue? inheritedValue) && this.Reader.Resolve(inheritedValue) is not PdfNull) next[key]=inheritedValue;
        string? type = node.Entries.TryGetValue("Type", out PdfValue? t) ? (this.Reader.Resolve(t) as PdfName)?.Value : null;
        if(type=="Pages")
        {
            this.PageTreeNodes.Add(reference);
            if(!node.Entries.TryGetValue("Kids", out PdfValue? kids)||this.Reader.Resolve(kids) is not PdfArray kidsArray) throw new FormatException("Pages node has no Kids array.");
            // Pages found before descending are subtracted, so Count is checked against the leaves
            // under this node alone: a Count of 3 over two leaf kids throws.
            int count=this.Pages.Count;
            foreach(PdfValue child in kidsArray.Items) this.Walk(child,next,seen,depth+1);
            if(node.Entries.TryGetValue("Count",out PdfValue? presentedCount) && this.Number(presentedCount)!=this.Pages.Count-count) throw new FormatException("Page tree Count disagrees with its descendants.");
        } else if(type!="Page") throw new FormatException("Unknown page tree node type.");
        else
        {
            // The check runs before each page is added, so at most MaxPageCount pages are
            // accepted.
            if(this.Pages.Count>=this.Options.MaxPageCount) throw new FormatException("PDF page count limit exceeded.");
            if(!next.TryGetValue("MediaBox",out PdfValue? media)) throw new FormatException("PDF page has no MediaBox.");
            PdfRectangle mediaBox = this.Rectangle(media);
            PdfRectangle cropBox = next.TryGetValue("CropBox",out PdfValue? crop)?this.Rectangle(crop):mediaBox;
            double rotation=next.TryGetValue("Rotate",out PdfValue? r)?this.Number(r):0;
            // A rotation of -90 passes, while 45 or 90.5 throws; the range test keeps the later
            // int cast from overflowing.
            if(rotation!=Math.Truncate(rotation)||rotation%90!=0||rotation<int.MinValue||rotation>int.MaxValue) throw new FormatException("PDF page rotation must be a multiple of 90.");
            // A missing Resources entry yields an empty dictionary, but one that is present and
            // not a dictionary throws.
            PdfDictionary resources=next.TryGetValue("Resources",out PdfValue? resourceValue)?this.Reader.Resolve(resourceValue) as PdfDictionary ?? throw new FormatException("Invalid PDF page resources.") : new PdfDictionary(new Dictionary<string,PdfValue>());
            // UserUnit is read from the leaf only and is not inherited from ancestors.
            double userUnit=node.Entries.TryGetValue("UserUnit",out PdfValue? userUnitValue) && this.Reader.Resolve(userUnitValue) is not PdfNull?this.Number(userUnitValue):1;
            if(!double.IsFinite(userUnit) || userUnit<=0 || userUnit>75000) throw new FormatException("Invalid PDF page UserUnit.");
            // The two boxes must overlap with positive area on both axes: a MediaBox of 0 0 612
            // 792 with a CropBox starting at x 700 throws.
            if(Math.Min(mediaBox.Right,cropBox.Right)<=Math.Max(mediaBox.X,cropBox.X)||Math.Min(mediaBox.Top,cropBox.Top)<=Math.Max(mediaBox.Y,cropBox.Y)) throw new FormatException("PDF page CropBox has no visible intersection with MediaBox.");
            // For example, -90 becomes ((-90 % 360) + 360) % 360 = 270, and 450 becomes 90.
            this.Pages.Add(new ImportedPdfPage(this,reference,node,resources,mediaBox,cropBox,(int)(((rotation%360)+360)%360),userUnit));
        }
    }

    private PdfRectangle Rectangle(PdfValue value)
    {
        // A null Items list also fails, because null compares unequal to 4.
        if(this.Reader.Resolve(value) is not PdfArray array || array.Items?.Count!=4) throw new FormatException("A page rectangle must contain four numbers.");
        double[] v=array.Items.Select(this.Number).ToArray();
        // Corners must already be in lower-left, upper-right order, so [612 792 0 0] is rejected
        // rather than swapped. The result is an origin plus a width and height.
        if(v.Any(n=>!double.IsFinite(n) || Math.Abs(n)>1000000000) || v[2]<=v[0] || v[3]<=v[1] || v[2]-v[0]>1000000000 || v[3]-v[1]>1000000000) throw new FormatException("Invalid page rectangle.");
        return new PdfRectangle(v[0],v[1],v[2]-v[0],v[3]-v[1]);
    }

    private double Number(PdfValue value) => this.Reader.Resolve(value) is PdfNumber number ? number.Value : throw new FormatException("Expected a PDF number.");

    internal string InfoText(string key)
    {
        PdfDictionary info = this.Info();
        // A missing key or a value that is not a string returns an empty string.
        return info.Entries.TryGetValue(key, out PdfValue? v) && this.Reader.Resolve(v) is PdfString s ? PdfTextEncoding.Decode(s) : "";
    }

    internal PdfDictionary Info() => this.Reader.Trailer.Entries.TryGetValue("Info", out PdfValue? info) && this.Reader.Resolve(info) is PdfDictionary dictionary ? dictionary : new PdfDictionary(new Dictionary<string, PdfValue>());

    private bool HasCatalogEntry(string key) => this.Reader.Catalog.Entries.TryGetValue(key, out PdfValue? value) && this.Reader.Resolve(value) is not PdfNull;

    private bool HasPermissionSignature()
    {
        // An absent or null Perms entry means no signature, while a non-null Perms that is not a
        // dictionary throws.
        if(!this.Reader.Catalog.Entries.TryGetValue("Perms",out PdfValue? permissions) || this.Reader.Resolve(permissions) is PdfNull) return false;
        if(this.Reader.Resolve(permissions) is not PdfDictionary perms) throw new FormatException("Catalog Perms must be a dictionary.");
        // Any Perms entry with a ByteRange key or Type /Sig counts as a signature.
        foreach(PdfValue value in perms.Entries.Values) if(this.Reader.Resolve(value) is PdfDictionary entry && (entry.Entries.ContainsKey("ByteRange") || (entry.Entries.TryGetValue("Type",out PdfValue? t)&&this.Reader.Resolve(t) is PdfName{Value:"Sig"}))) return true; return false;
    }

    private bool HasSignatureFields()
    {
        if(!this.Reader.Catalog.Entries.TryGetValue("AcroForm",out PdfValue? form) || this.Reader.Resolve(form) is not PdfDictionary acro || !acro.Entries.TryGetValue("Fields",out PdfValue? fields)) return false;
        // The traversal is depth-first. Repeated references are skipped, but
        // every popped item, repeats included, counts toward MaxObjectCount.
        var stack=new Stack<(PdfValue Value,int Depth)>(); stack.Push((fields,0)); var seen=new HashSet<PdfReference>(); int work=0;
        // Children pop in reverse order, so the last element of each array is examined first.
        while(stack.TryPop(out (PdfValue Value, int Depth) item)) {
            this.Options.CancellationToken.ThrowIfCancellationRequested();
            if(item.Depth>128 || ++work>this.Options.MaxObjectCount) throw new FormatException("Form field tree exceeds PDF limits.");
            if(item.Value is PdfReference reference && !seen.Add(reference)) continue;
            PdfValue value=this.Reader.Resolve(item.Value);
            // A field's Kids entry is pushed as a single value and expanded here on a later pop
            // when it resolves to an array.
            if(value is PdfArray list) foreach(PdfValue child in list.Items) stack.Push((child,item.Depth+1));
            if(value is PdfDictionary field){
                // Detection stops at the first field whose value dictionary has ByteRange or Type
                // /Sig.
                if(field.Entries.TryGetValue("V",out PdfValue? v) && this.Reader.Resolve(v) is PdfDictionary sv && (sv.Entries.ContainsKey("ByteRange") || (sv.Entries.TryGetValue("Type",out PdfValue? type)&&this.Reader.Resolve(type) is PdfName{Value:"Sig"}))) return true;
                if(field.Entries.TryGetValue("Kids",out PdfValue? kids)) stack.Push((kids,item.Depth+1));
            }
        }
        // Reached only after every reachable field has been visited without finding a signature
        // value.
        return false;
    }
}
