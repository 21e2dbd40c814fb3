/*
 * Validates a shaped glyph run and records it as one deferred text command that pairs glyphs with
 * clusters of the source text. Values checks and copies the optional per-glyph arrays. Clusters
 * turns the cluster map into glyph ranges with their text and falls back to one cluster covering
 * everything when the map cannot be used.
 */
using System.Linq;
using BribeRio.Pdf.Engine.Internals;

namespace BribeRio.Pdf.Engine;

public sealed partial class PdfCanvas
{
    public void DrawGlyphs(
        PdfFont font, double size, double x, double baselineY,
        ReadOnlySpan<ushort> glyphIds, ReadOnlySpan<double> advances,
        ReadOnlySpan<double> offsetsX, ReadOnlySpan<double> offsetsY,
        string? text, ReadOnlySpan<ushort> clusterMap,
        PdfColor color, PdfTextStyle? style = null)
    {
        ArgumentNullException.ThrowIfNull(font);
        PdfSyntax.Positive(size, nameof(size));
        PdfSyntax.Finite(x, nameof(x));
        PdfSyntax.Finite(baselineY, nameof(baselineY));
        style?.Validate();
        var count = glyphIds.Length;
        // Each glyph id must be below the font's glyph count.
        foreach (var glyph in glyphIds) if (glyph >= font.GlyphCount)
            throw new ArgumentOutOfRangeException(nameof(glyphIds), $"Glyph {glyph} lies outside the font.");
        var advance = Values(advances, count, nameof(advances));
        var dx = Values(offsetsX, count, nameof(offsetsX));
        var dy = Values(offsetsY, count, nameof(offsetsY));
        // A cluster map is only accepted together with text of exactly its length.
        if (!clusterMap.IsEmpty && (text is null || clusterMap.Length != text.Length))
            throw new ArgumentException("The cluster map needs one entry per UTF-16 unit of the text.", nameof(clusterMap));
        // An empty run is validated but records nothing.
        if (count == 0) return;
        var clusters = Clusters(text, clusterMap, count);
        var glyphs = new PdfContent.TextGlyph[count];
        for (var i = 0; i < count; i++) glyphs[i] = new PdfContent.TextGlyph(font, glyphIds[i],
            advance is null ? double.NaN : advance[i], dx is null ? 0 : dx[i], dy is null ? 0 : dy[i], false);
        commands.Add(content => content.Glyphs(font, glyphs, clusters, size, x, baselineY, color, style));
    }

    /// <summary>
    /// An empty span means the values were not given and yields null; otherwise it needs one finite
    /// value per glyph and is copied, because the deferred command outlives the span.
    /// </summary>
    private static double[]? Values(ReadOnlySpan<double> values, int count, string name)
    {
        if (values.IsEmpty) return null;
        if (values.Length != count) throw new ArgumentException("Expected one value per glyph.", name);
        foreach (var value in values) PdfSyntax.Finite(value, name);
        return values.ToArray();
    }

    private static PdfContent.TextCluster[] Clusters(string? text, ReadOnlySpan<ushort> map, int glyphs)
    {
        // Without text, each glyph forms its own cluster with no text.
        if (text is null)
            return Enumerable.Range(0, glyphs).Select(i => new PdfContent.TextCluster(i, 1, null)).ToArray();
        if (map.IsEmpty)
        {
            // Without a map, one rune per glyph is assumed; if the counts differ, all the text
            // goes to a single cluster.
            var runes = text.EnumerateRunes().Select(r => r.ToString()).ToArray();
            if (runes.Length != glyphs) return Fallback(text, glyphs);
            return runes.Select((rune, i) => new PdfContent.TextCluster(i, 1, rune)).ToArray();
        }
        // The map must start at 0, never decrease and stay below the glyph count, or Fallback is
        // used.
        var ascending = map[0] == 0;
        for (var i = 1; i < map.Length && ascending; i++) ascending = map[i] >= map[i - 1] && map[i] < glyphs;
        if (!ascending) return Fallback(text, glyphs);
        var result = new List<PdfContent.TextCluster>();
        var start = 0;
        // Groups runs of equal map entries. For text "abc", map [0,0,2] and 3 glyphs, this gives
        // (0, 2, "ab") and then (2, 1, "c"), the last cluster running to the glyph count.
        for (var i = 1; i <= map.Length; i++)
            if (i >= map.Length || map[i] != map[start])
            {
                var finish = i < map.Length ? map[i] : glyphs;
                result.Add(new PdfContent.TextCluster(map[start], finish - map[start], text[start..i]));
                start = i;
            }
        return result.ToArray();
    }

    private static PdfContent.TextCluster[] Fallback(string text, int glyphs)
        => [new PdfContent.TextCluster(0, glyphs, text)];
}
