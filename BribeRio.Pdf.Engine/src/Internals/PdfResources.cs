using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine.Internals;

/// Deduplicated fonts, images and graphics states for one PDF part.
internal sealed class PdfResources(PdfObjects objects, string prefix = "")
{
    /// <summary>
    /// Fonts are matched by content, so two separate instances with equal content share one
    /// resource and one set of objects.
    /// </summary>
    private readonly Dictionary<PdfFont, PdfFontResource> fonts =
        new(PdfFontContentComparer.Instance);
    private readonly Dictionary<(PdfImage Image, bool Interpolate), Resource> images = [];
    /// <summary>
    /// Alphas are matched exactly, so values that differ only slightly still get separate states.
    /// </summary>
    private readonly Dictionary<(double, double), Resource> states = [];
    private readonly Dictionary<PdfGradientBrush, Resource> shadings = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<PdfGradientBrush, Resource> alphaShadings = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<PdfGradientBrush, Resource> patterns = new(ReferenceEqualityComparer.Instance);
    private int shadingCount;
    private int softMaskCount;
    private readonly Dictionary<PdfForm, Resource> userForms = new(ReferenceEqualityComparer.Instance);
    private readonly HashSet<PdfForm> formsInProgress = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<ImportedPageSource, Resource> pageForms = [];
    private int formCount;
    internal PdfObjects Objects => objects;
    internal string Prefix => prefix;
    internal PdfMissingGlyphPolicy MissingGlyphs { get; init; }

    internal PdfFontResource Font(PdfFont font)
    {
        if (!fonts.TryGetValue(font, out var value))
        {
            // Entries are never removed, so Count + 1 yields unique names. The prefix keeps names
            // apart between parts that share one object table.
            value = new PdfFontResource($"{prefix}F{fonts.Count + 1}", objects.Reserve(), font);
            fonts.Add(font, value);
        }
        return value;
    }

    private bool allowInterpolation = true;

    internal bool AllowInterpolation
    {
        get => allowInterpolation;
        set => allowInterpolation = value;
    }

    internal Resource Image(PdfImage image, bool interpolate = false)
    {
        // Both units in one file must share the caller's policy, so it's remembered
        // here rather than passed through every drawing method.
        interpolate &= AllowInterpolation;
        if (!images.TryGetValue((image, interpolate), out var value))
        {
            // PDF object numbers start at 1, so 0 safely marks an image without an alpha channel.
            int mask = image.AlphaData == null ? 0
                : objects.AddStream($"/Type /XObject /Subtype /Image /Width {image.Width} /Height {image.Height} /ColorSpace /DeviceGray /BitsPerComponent 8 /Filter /FlateDecode", image.AlphaData);
            string space = image.ColorComponents == 1 ? "/DeviceGray" : "/DeviceRGB";
            string extra = $"/Type /XObject /Subtype /Image /Width {image.Width} /Height {image.Height} /ColorSpace {space} /BitsPerComponent 8 /Filter /{image.FilterName}";
            if (mask != 0)
            {
                extra += $" /SMask {mask} 0 R";
            }
            // Interpolation asks a viewer to smooth between source pixels while
            // scaling. It's off by default so an image abutting a border line or
            // another same-coloured image stays crisp.
            if (interpolate)
            {
                extra += " /Interpolate true";
            }
            value = new Resource($"{prefix}Im{images.Count + 1}", objects.AddStream(extra, image.EncodedData));
            // The same image with and without interpolation becomes two image objects, since
            // /Interpolate belongs to the image stream itself.
            images.Add((image, interpolate), value);
        }
        return value;
    }

    /// A reusable ExtGState for one pair of fill/stroke alphas.
    internal Resource State(double fill, double stroke)
    {
        if (!states.TryGetValue((fill, stroke), out var value))
        {
            value = new Resource($"{prefix}GS{states.Count + 1}", objects.Add($"<< /Type /ExtGState /ca {PdfSyntax.Number(fill)} /CA {PdfSyntax.Number(stroke)} >>"));
            states.Add((fill, stroke), value);
        }
        return value;
    }

    /// Writes font program streams and every font dictionary.
    internal void Complete()
    {
        foreach (var font in fonts.Values)
        {
            font.Write(objects);
        }
    }

    internal PdfImportContext? Import { get; init; }

    /// One form stream per distinct imported page, keyed on the
    /// ImportedPageSource value rather than the page instance that
    /// requested it, so repeated placements share a single copy.
    internal Resource ImportedPage(ImportedPageSource source)
    {
        // Adding 0d turns a negative zero into positive zero, so the written array never holds
        // "-0".
        PdfValue Num(double value) => new PdfNumber(value + 0d);
        if (pageForms.TryGetValue(source, out var existing))
        {
            return existing;
        }
        var import = Import ?? throw new InvalidOperationException("Drawing an opened page needs the document's import context.");
        var page = source.Page;
        var reader = page.Document.Reader;
        // Reserve the mappings for every page node and the original catalog
        // before any generated annotation could adopt those source numbers.
        foreach (var node in page.Document.Pages.Select(p => p.Reference).Concat(page.Document.PageTreeNodes))
        {
            if (!import.HasMapping(reader, node))
            {
                import.Seed(reader, node, 0);
            }
        }
        if (reader.Trailer.Entries.TryGetValue("Root", out var catalog) && catalog is PdfReference catalogReference && !import.HasMapping(reader, catalogReference))
        {
            import.Seed(reader, catalogReference, 0);
        }
        using var ms = new MemoryStream();
        // Wrapping the copied content in q/Q undoes any state it leaves changed, such as an
        // unbalanced cm or colour, before the form ends.
        ms.Write(PdfSyntax.Ascii("q\n"));
        if (page.Dictionary.Entries.TryGetValue("Contents", out var contents))
        {
            var resolved = reader.Resolve(contents);
            // Contents may be an array, a single stream, or null. A single stream is kept as its
            // original reference because each item is resolved again below.
            var items = resolved switch
            {
                PdfArray array => array.Items,
                PdfNull => [],
                _ => new List<PdfValue> { contents }
            };
            foreach (var item in items)
            {
                // Any item that isn't a stream, including a null entry in the array, stops the
                // import.
                var stream = reader.Resolve(item) as PdfStream ?? throw new FormatException("Page Contents must contain stream objects.");
                ms.Write(reader.DecodeStream(stream));
                // Streams in a Contents array may end mid-token; the newline keeps the last token
                // of one from joining the first of the next.
                ms.Write(PdfSyntax.Ascii("\n"));
            }
        }
        ms.Write(PdfSyntax.Ascii("Q\n"));
        var box = source.Box;
        var matrix = source.Matrix;
        var entries = new Dictionary<string, PdfValue>(StringComparer.Ordinal)
        {
            ["Type"] = new PdfName("XObject"), ["Subtype"] = new PdfName("Form"),
            // The bounds and placement are the selected page's own, even
            // though the points belong to the file this unit shares.
            ["BBox"] = new PdfArray([Num(box.X), Num(box.Y), Num(box.Right), Num(box.Top)]),
            ["Matrix"] = new PdfArray([Num(matrix.A), Num(matrix.B), Num(matrix.C), Num(matrix.D), Num(matrix.E), Num(matrix.F)]),
            ["Resources"] = import.Copy(reader, page.Resources),
            ["Filter"] = new PdfName("FlateDecode")
        };
        // A Group entry is copied only when it resolves to a dictionary; any other value is
        // dropped.
        if (page.Dictionary.Entries.TryGetValue("Group", out var groupValue) && reader.Resolve(groupValue) is PdfDictionary)
        {
            entries["Group"] = import.Copy(reader, groupValue);
        }
        // Imported pages and drawn forms both take their Fm names from formCount, so the two kinds
        // can never share a name; counting pageForms instead would collide with names from
        // WriteForm.
        var value = new Resource($"{Prefix}Fm{++formCount}", import.Add(new PdfStream(new PdfDictionary(entries), PdfSyntax.Compress(ms.ToArray()))));
        pageForms.Add(source, value);
        return value;
    }

    internal class Resource(string name, int id)
    {
        internal string Name => name;
        internal int Id => id;
    }

    /// Finds or creates an axial or radial shading for a gradient.
    internal Resource Shading(PdfGradientBrush brush) => Shading(brush, shadings, false);

    /// A grayscale shading of a gradient's opacity, used by soft masks.
    internal Resource AlphaShading(PdfGradientBrush brush) => Shading(brush, alphaShadings, true);

    private Resource Shading(PdfGradientBrush brush, Dictionary<PdfGradientBrush, Resource> cache, bool alpha)
    {
        if (!cache.TryGetValue(brush, out var value))
        {
            string color = alpha ? "/DeviceGray" : "/DeviceRGB";
            string extend = $"[{(brush.ExtendStart ? "true" : "false")} {(brush.ExtendEnd ? "true" : "false")}]";
            int dictionary = Objects.Add($"<< {brush.ShadingEntries} /ColorSpace {color} /Function {Function(brush.Normalized(), alpha)} /Extend {extend} >>");
            // Colour and alpha shadings sit in separate caches but share one counter, so a brush
            // used both ways gets two distinct Sh names.
            value = new Resource($"{Prefix}Sh{++shadingCount}", dictionary);
            cache.Add(brush, value);
        }
        return value;
    }

    /// A shading pattern for fills whose path can't be clipped accurately
    /// enough by the shading operator alone (text, rotated shapes).
    internal Resource Pattern(PdfGradientBrush brush)
    {
        if (!patterns.TryGetValue(brush, out var value))
        {
            var shading = Shading(brush);
            // The brush transform goes on the pattern, leaving the shading itself in pattern
            // space.
            string matrix = brush.Transform.IsIdentity ? "" : " /Matrix [" + brush.Transform.Operands + "]";
            value = new Resource($"{Prefix}P{patterns.Count + 1}", Objects.Add($"<< /Type /Pattern /PatternType 2 /Shading {shading.Id} 0 R{matrix} >>"));
            patterns.Add(brush, value);
        }
        return value;
    }

    /// A soft mask shading a group by a gradient's opacity profile.
    internal Resource SoftMask(PdfGradientBrush brush, PdfBounds bounds)
    {
        var alpha = AlphaShading(brush);
        // A luminosity mask over a DeviceGray group turns the alpha shading's grey level into
        // opacity. The mask form and its state are rebuilt on every call; only the shading is
        // reused.
        var group = AnonymousForm(bounds, "/Group << /Type /Group /S /Transparency /CS /DeviceGray >>", mask =>
        {
            if (!brush.Transform.IsIdentity)
            {
                mask.Append(brush.Transform.Operands + " cm\n");
            }
            // Registering the shading puts it in the mask form's own resources, which the sh
            // operator needs.
            mask.Use("Shading", alpha);
            mask.Append("/" + alpha.Name + " sh\n");
        });
        int graphicsState = Objects.Add($"<< /Type /ExtGState /SMask << /Type /Mask /S /Luminosity /G {group.Id} 0 R >> >>");
        return new Resource($"{Prefix}SM{++softMaskCount}", graphicsState);
    }

    private static string Function((double Ordinal, double R, double G, double B, double A)[] stops, bool alpha)
    {
        string ColorAt(int i) => alpha ? "[" + PdfSyntax.Number(stops[i].A) + "]" : $"[{PdfSyntax.Number(stops[i].R)} {PdfSyntax.Number(stops[i].G)} {PdfSyntax.Number(stops[i].B)}]";
        string Pair(int i) => $"<< /FunctionType 2 /Domain [0 1] /C0 {ColorAt(i)} /C1 {ColorAt(i + 1)} /N 1 >>";
        // A stop with the same position as its predecessor would make a
        // zero-width domain segment, which viewers reject; keeping just the
        // later stop loses nothing the renderer can show.
        int[] indices = Enumerable.Range(0, stops.Length - 1).Where(i => stops[i + 1].Ordinal > stops[i].Ordinal).ToArray();
        // A single segment needs no stitching function, so the plain exponential function is
        // returned.
        if (indices.Length == 1)
        {
            return Pair(indices[0]);
        }
        var builder = new System.Text.StringBuilder("<< /FunctionType 3 /Domain [0 1] /Functions [");
        builder.Append(string.Join(" ", indices.Select(Pair)));
        builder.Append("] /Bounds [").Append(string.Join(" ", indices.Skip(1).Select(i => PdfSyntax.Number(stops[i].Ordinal))));
        builder.Append("] /Encode [").Append(string.Join(" ", indices.Select(_ => "0 1"))).Append("] >>");
        return builder.ToString();
    }

    /// Writes a form in the page's own space and returns it.
    internal Resource AnonymousForm(PdfBounds bounds, string extraEntries, Action<PdfContent> draw, string matrix = "")
    {
        var content = new PdfContent(this) { Visible = bounds };
        draw(content);
        return WriteForm(bounds.Array, extraEntries + matrix, content);
    }

    /// A page-sized form carrying arbitrary drawing, referenced by the page
    /// like an embedded image.
    internal PdfResources.Resource Form(PdfForm form)
    {
        // A finished form is reused before the cycle check, so placing it again is not treated as
        // nesting.
        if (userForms.TryGetValue(form, out var existing))
        {
            return existing;
        }
        // A form can't contain itself - the file would never terminate - and
        // trusting the caller not to is how a cyclic Draw turns into a real
        // stack overflow that no try/catch (exporter or interop) can absorb.
        if (!formsInProgress.Add(form))
        {
            throw new InvalidOperationException("A form cannot contain itself.");
        }
        try
        {
            form.Canvas.ValidateComplete();
            var content = new PdfContent(this) { Visible = new PdfBounds(0, 0, form.Width, form.Height) };
            // Top-left origin, matching the pages this is embedded in.
            content.Append("1 0 0 -1 0 " + PdfSyntax.Number(form.Height) + " cm\n");
            form.Canvas.Write(content);
            var resource = WriteForm(new PdfBounds(0, 0, form.Width, form.Height).Array, "", content);
            userForms.Add(form, resource);
            return resource;
        }
        finally
        {
            // Removal in finally lets a form whose drawing threw be tried again; nothing is cached
            // for it.
            formsInProgress.Remove(form);
        }
    }

    private Resource WriteForm(string bbox, string extraEntries, PdfContent content)
    {
        // Surrounding whitespace is trimmed and a separating space is added only when there are
        // entries.
        string extra = extraEntries.Length == 0 ? "" : " " + extraEntries.Trim();
        // The resource dictionary is read after drawing has finished, so every resource the
        // content registered is included.
        int id = Objects.AddStream($"/Type /XObject /Subtype /Form /BBox {bbox}{extra} /Resources {content.ResourceDictionary()} /Filter /FlateDecode", PdfSyntax.Compress(PdfSyntax.Ascii(content.ToString())));
        return new Resource($"{Prefix}Fm{++formCount}", id);
    }
}
