using System.Text;
using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine.Internals;

internal sealed class PdfContent
{
    private PdfResources resources;
    private readonly StringBuilder commands = new();
    private readonly Dictionary<string, int> fonts = new();
    private readonly Dictionary<string, int> images = new();
    private readonly Dictionary<string, int> states = new();
    private readonly Dictionary<string, Dictionary<string, int>> categories =
        new(StringComparer.Ordinal);

    internal void Text(
        string text,
        PdfFont font,
        double size,
        double x,
        double y,
        PdfColor color,
        PdfTextStyle style)
    {
        List<TextGlyph> glyphs = [];
        List<TextCluster> clusters = [];
        foreach (ShapedGlyph shaped in PdfTextShaper.Shape(text, font, resources.MissingGlyphs))
        {
            bool tabStop = shaped.Text == "\t";
            clusters.Add(new TextCluster(glyphs.Count, 1, shaped.Text));
            glyphs.Add(new TextGlyph(
                shaped.Font,
                shaped.Glyph,
                tabStop ? shaped.Advance * size / shaped.Font.UnitsPerEm : double.NaN,
                0,
                0,
                shaped.SimulateBold));
        }

        // Nothing is written, not even the save and restore, when shaping yields no glyphs.
        if (glyphs.Count == 0) return;
        Glyphs(font, glyphs, clusters, size, x, y, color, style);
    }

    // Writes positioned glyphs.  A glyph carries its own measured advance rather than
    // an implied character width, and the text matrix moves only when explicitly asked,
    // so combining marks, ligatures and right-to-left runs can be placed by their shaping
    // offsets instead of being stacked at the pen position.
    internal void Glyphs(
        PdfFont font,
        IReadOnlyList<TextGlyph> glyphs,
        IReadOnlyList<TextCluster> clusters,
        double size,
        double x,
        double y,
        PdfColor color,
        PdfTextStyle? style)
    {
        style ??= PdfTextStyle.Normal;
        bool invisible = style.Invisible;
        // Bold is simulated by the fill-and-stroke render mode, so the stroke colour is set equal
        // to the fill.
        bool needsBold = !invisible && (style.SimulateBold ||
            glyphs.Any(static glyph => glyph.SimulateBold));
        // The state saved here restores the colour, line width, opacity and text state at Q, so
        // none of them leak into later drawing.
        Append("q\n");
        if (!invisible)
        {
            Paint(color, needsBold ? color : null);
        }

        // Simulated bold strokes the glyph outline with a width proportional to the
        // point size, since the font has no bold face of its own.
        if (needsBold)
        {
            // At 12 points this gives a line width of 0.4.
            Append(PdfSyntax.Number(size / 30) + " w\n");
        }

        Append("BT\n");
        if (invisible)
        {
            // Text render mode 3 draws nothing, which optical recognition needs for its
            // transparent layer: the words are placed under the scanned picture without
            // being printed again on top of it.
            Append("3 Tr\n");
        }

        if (style.CharacterSpacing != 0)
        {
            Append(PdfSyntax.Number(style.CharacterSpacing) + " Tc\n");
        }

        if (style.HorizontalScaling != 100)
        {
            Append(PdfSyntax.Number(style.HorizontalScaling) + " Tz\n");
        }

        // A shear in the matrix slants regular letterforms rather than boldening them.
        Append($"1 0 {(style.SimulateItalic ? "0.2" : "0")} -1 " +
               $"{PdfSyntax.Number(x)} {PdfSyntax.Number(y)} Tm\n");

        GlyphWriter writer = new(this, size);
        double width = 0;
        foreach (TextCluster cluster in clusters)
        {
            // A character whose fonts all keep their own codes passes its text along with
            // the codes; otherwise its mapping is installed, or the run is wrapped in its
            // explicit text.
            bool preserveFonts = true;
            foreach (TextGlyph glyph in glyphs.Skip(cluster.Start).Take(cluster.Count))
            {
                if (glyph.Glyph >= 0 && !resources.Font(glyph.Font).HasOwnCodes)
                {
                    preserveFonts = false;
                }
            }

            // When the text is null, MapNatural always returns false, so a span is only opened
            // when the text is non-null; this is what makes the null-forgiving use below hold.
            bool spanned = !preserveFonts && (cluster.Text != null
                ? !Extracts(glyphs, cluster, cluster.Text)
                : MapNatural(glyphs, cluster));
            if (spanned)
            {
                writer.Close();
                Append("/Span <</ActualText " + PdfSyntax.UnicodeString(cluster.Text!) + ">> BDC\n");
            }

            bool first = true;
            foreach (TextGlyph item in glyphs.Skip(cluster.Start).Take(cluster.Count))
            {
                // The character is attributed to its first drawn glyph; any further
                // glyphs pass empty text, which keeps extraction from repeating it.
                string? text = null;
                // Text is only passed along with a code when every drawn font of the cluster keeps
                // its own codes.
                if (preserveFonts && cluster.Text != null && item.Glyph >= 0)
                {
                    text = first ? cluster.Text : "";
                    first = false;
                }
                // When the text is invisible the bold flag is always false, so Show never writes a
                // render mode and the 3 Tr set above stays in force.
                writer.Show(item, !invisible && (style.SimulateBold || item.SimulateBold), text);
                double advance = double.IsNaN(item.Advance)
                    ? item.Font.GetAdvanceWidth((ushort)item.Glyph) * size / item.Font.UnitsPerEm
                    : item.Advance;
                // Character spacing is applied only to glyphs that are drawn, so a glyph without a
                // code adds its advance alone.
                width += advance + (item.Glyph < 0 ? 0 : style.CharacterSpacing);
            }

            if (spanned)
            {
                writer.Close();
                Append("EMC\n");
            }
        }

        writer.Close();
        Append("ET\n");
        // Horizontal scaling also stretches the measured width; at 80 the bar is 0.8 of the summed
        // advances.
        width *= style.HorizontalScaling / 100;
        double scale = size / font.UnitsPerEm;
        // A bar drawn over the displacement, so underline and strikeout keep following a
        // shifted or rotated run.
        void Bar(int top, int thickness)
        {
            if (width <= 0) return;
            // The positions are in font units. With 1000 units per em and size 12 the scale is
            // 0.012, so a position of −100 shifts the bar by 1.2.
            Append($"{PdfSyntax.Number(x)} {PdfSyntax.Number(y - top * scale)} " +
                   $"{PdfSyntax.Number(width)} {PdfSyntax.Number(thickness * scale)} re f\n");
        }

        if (style.Underline && !invisible) Bar(font.UnderlinePosition, font.UnderlineThickness);
        if (style.Strikeout && !invisible) Bar(font.StrikeoutPosition, font.StrikeoutThickness);
        Append("Q\n");
    }

    // Installs the extraction mapping for a glyph by whatever means reproduces its text.
    // A character of more than one code point, or one not reachable from the code its
    // glyph occupies, must carry the text explicitly:  a wrapped table cell, for example,
    // re-shapes its text at the narrower width and drops a ligature the source drew.
    // Returns whether the mapping reproduces the text; if not, the caller wraps the run
    // in it.
    private bool Extracts(IReadOnlyList<TextGlyph> glyphs, TextCluster cluster, string text)
    {
        if (cluster.Count == 0) return true;
        // The whole character carried one glyph:  the mapping names it exactly.  A
        // character tiling several glyphs, a ligature among them, must instead agree
        // when its mappings are concatenated in order; otherwise the correspondence no
        // longer holds and the run is wrapped in its explicit text instead.
        if (cluster.Count == 1)
        {
            TextGlyph item = glyphs[cluster.Start];
            return resources.Font(item.Font).Map((ushort)item.Glyph, text);
        }

        StringBuilder assembled = new();
        for (int i = 0; i < cluster.Count; i++)
        {
            TextGlyph item = glyphs[cluster.Start + i];
            PdfFontResource font = resources.Font(item.Font);
            // Map's result is ignored here; only the concatenated mappings read back decide the
            // outcome. The whole text goes on the first glyph and the rest get empty text.
            font.Map((ushort)item.Glyph, i == 0 ? text : "");
            assembled.Append(font.MappedText((ushort)item.Glyph));
        }

        return assembled.ToString() == text;
    }

    // Maps each glyph of a cluster without text of its own to the natural text its font
    // gives it.  No span is needed for such a cluster.
    private bool MapNatural(IReadOnlyList<TextGlyph> glyphs, TextCluster cluster)
    {
        for (int i = cluster.Start; i < cluster.Start + cluster.Count; i++)
        {
            string? natural = glyphs[i].Font.GetNaturalText((ushort)glyphs[i].Glyph);
            if (natural != null)
            {
                resources.Font(glyphs[i].Font).Map((ushort)glyphs[i].Glyph, natural);
            }
        }

        return false;
    }

    // Writes the runs of one text object, switching font and size only when needed.
    // Showing a run uses kerned positioning with every glyph's measured advance and
    // placement offset written into the array, so the source's letter spacing and
    // accent positioning survive instead of being recomputed from a substituted font.
    private sealed class GlyphWriter
    {
        private PdfContent owner;
        private readonly double size;
        private readonly StringBuilder array = new();
        private PdfFontResource? font;
        private bool bold;
        private bool hex;
        private double rise;
        private double pending;
        private double carry;

        public GlyphWriter(PdfContent content, double size)
        {
            owner = content;
            this.size = size;
        }

        internal void Show(TextGlyph glyph, bool simulateBold, string? text = null)
        {
            // A glyph the font could not draw takes its width from the intercharacter
            // adjustment alone, so the pen still advances under a substituted space.

            PdfFontResource fontResource = owner.Resources.Font(glyph.Font);
            // Every font shown is recorded among the page's resources under its name.
            owner.fonts[fontResource.Name] = fontResource.Id;
            if (!ReferenceEquals(fontResource, font))
            {
                Close();
                owner.Append($"/{fontResource.Name} {PdfSyntax.Number(size)} Tf\n");
                font = fontResource;
            }

            if (simulateBold != bold)
            {
                Close();
                owner.Append(simulateBold ? "2 Tr\n" : "0 Tr\n");
                bold = simulateBold;
            }

            // A placement offset is a text rise, which lifts a glyph without moving the
            // ones that follow it.
            if (glyph.OffsetY != rise)
            {
                Close();
                owner.Append(PdfSyntax.Number(glyph.OffsetY) + " Ts\n");
                rise = glyph.OffsetY;
            }

            // The offset is subtracted before the glyph and added back after it, so only this
            // glyph moves sideways. With size 10 and OffsetX 2, −200 is written before it and +200
            // is queued after it.
            pending -= glyph.OffsetX * 1000 / size;
            if (glyph.Glyph < 0)
            {
                // A glyph without a code shows nothing, so its whole advance becomes a rightward
                // adjustment for the glyph that follows.
                pending -= glyph.Advance * 1000 / size;
                return;
            }

            Adjust();
            if (!hex)
            {
                array.Append('<');
                hex = true;
            }

            fontResource.AppendCode(array, (ushort)glyph.Glyph, text);

            if (!double.IsNaN(glyph.Advance))
            {
                // Moves the pen back by the font's own width less the expected advance, in
                // thousandths of the size. With 1000 units per em, a width of 600, size 10 and an
                // advance of 5, this adds 600 − 500 = 100, pulling the pen back 1 so the glyph
                // occupies 5.
                pending += glyph.Font.GetAdvanceWidth((ushort)glyph.Glyph) * 1000 /
                           glyph.Font.UnitsPerEm - glyph.Advance * 1000 / size;
            }

            pending += glyph.OffsetX * 1000 / size;
        }

        internal void Close()
        {
            // Font, render mode and rise cannot change inside a TJ array, so each change closes
            // the run first; with nothing shown since the last close, nothing is written.
            if (array.Length == 0) return;
            if (hex) array.Append('>');
            owner.Append($"[{array}] TJ\n");
            array.Clear();
            hex = false;
        }

        // The accumulated adjustment is the width the shown characters actually have
        // against the width the placement expects, so fonts that disagree stay aligned.
        private void Adjust()
        {
            double exact = pending + carry;
            double rounded = Math.Round(exact, 2);
            // The total movement must match what the source drew, and a quantity that
            // rounds to nothing would displace what follows, so small remainders carry
            // into the next adjustment.
            carry = exact - rounded;
            pending = 0;
            if (rounded == 0) return;
            // A number cannot sit inside a hex string, so the open string is ended before the
            // adjustment is written.
            if (hex)
            {
                array.Append('>');
                hex = false;
            }

            if (array.Length != 0) array.Append(' ');
            array.Append(PdfSyntax.Number(rounded)).Append(' ');
        }
    }

// A glyph to draw and the width the placement expects from it.  An advance of NaN takes
// the font's own width, which is what a written line of text wants.
internal readonly record struct TextGlyph(PdfFont Font, int Glyph, double Advance, double OffsetX,
    double OffsetY, bool SimulateBold);

// A run of glyphs forming one character for text extraction.  A ligature is one cluster of
// several glyphs.
internal readonly record struct TextCluster(int Start, int Count, string? Text);

    public PdfContent(PdfResources resources)
    {
        this.resources = resources;
    }

    internal PdfResources Resources => resources;

    internal void Append(string command)
    {
        commands.Append(command);
    }

    internal void Image(
        PdfImage image,
        double x,
        double y,
        double width,
        double height,
        double opacity = 1,
        bool interpolate = false)
    {
        PdfResources.Resource resource = resources.Image(image, interpolate);
        images[resource.Name] = resource.Id;
        Append("q\n");
        // An opacity of exactly 1 needs no graphics state; any other value applies to both fill
        // and stroke.
        if (opacity != 1)
        {
            PdfResources.Resource state = resources.State(opacity, opacity);
            states[state.Name] = state.Id;
            Append($"/{state.Name} gs\n");
        }

        // The matrix maps the unit square onto the image box. The negative height with the origin
        // at y + height puts the image's top row at y.
        Append($"{PdfSyntax.Number(width)} 0 0 {PdfSyntax.Number(-height)} " +
               $"{PdfSyntax.Number(x)} {PdfSyntax.Number(y + height)} cm\n");
        Append($"/{resource.Name} Do\nQ\n");
    }

    internal void Paint(PdfColor? fill, PdfColor? stroke)
    {
        if (fill != null) Append(fill.Value.Rgb + " rg\n");
        if (stroke != null) Append(stroke.Value.Rgb + " RG\n");
        // A graphics state is only looked up when either opacity differs from 1.
        if ((fill?.Opacity ?? 1) != 1 || (stroke?.Opacity ?? 1) != 1)
        {
            PdfResources.Resource state = resources.State(
                fill?.Opacity ?? 1,
                stroke?.Opacity ?? 1);
            states[state.Name] = state.Id;
            Append($"/{state.Name} gs\n");
        }
    }

    internal PdfDictionary ResourceValues()
    {
        Dictionary<string, PdfValue> resources = [];
        foreach ((string type, Dictionary<string, int> entries) in Categories())
        {
            if (entries.Count > 0)
            {
                // Every entry becomes a reference with generation 0.
                resources[type] = new PdfDictionary(entries.ToDictionary(static
                    entry => entry.Key, static entry => (PdfValue)new PdfReference(entry.Value, 0)));
            }
        }

        return new PdfDictionary(resources);
    }

    internal string ResourceDictionary()
    {
        return "<<" + string.Concat(Categories().Select(static category =>
            FormatCategory(category.Name, category.Entries))) + " >>";
    }

    internal static string FormatCategory(string type, Dictionary<string, int> entries)
    {
        // An empty category is left out, so a page with no resources gives "<< >>".
        return entries.Count == 0
            ? ""
            : $" /{type} << {string.Join(" ", entries.Select(static entry =>
                $"/{entry.Key} {entry.Value} 0 R"))} >>";
    }

    public override string ToString()
    {
        return commands.ToString();
    }
    internal PdfBounds? Visible { get; init; }

    internal void Use(string category, PdfResources.Resource resource)
    {
        Category(category)[resource.Name] = resource.Id;
    }

    // Carries resources whose shared objects travel alongside a copied display command.
    internal void Adopt(PdfContent other)
    {
        foreach ((string category, Dictionary<string, int> entries) in other.Categories())
        {
            foreach (KeyValuePair<string, int> entry in entries)
            {
                // An entry with a name already present takes the incoming object number.
                Category(category)[entry.Key] = entry.Value;
            }
        }
    }

    private Dictionary<string, int> Category(string name)
    {
        // The three fixed names share the dictionaries that Text and Image fill, so Use and Adopt
        // merge into them. Any other name gets a dictionary on first use.
        return name switch
        {
            "Font" => fonts,
            "XObject" => images,
            "ExtGState" => states,
            _ => categories.TryGetValue(name, out Dictionary<string, int>? category) ? category :
                categories[name] = [],
        };
    }

    /// <summary>
    /// Font, XObject and ExtGState always come first, followed by the other categories in
    /// dictionary order.
    /// </summary>
    private IEnumerable<(string Name, Dictionary<string, int> Entries)> Categories() =>
        new (string, Dictionary<string, int>)[]
        {
            ("Font", fonts), ("XObject", images), ("ExtGState", states),
        }.Concat(categories.Select(static category => (category.Key, category.Value)));
}
