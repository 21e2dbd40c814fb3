/*
 * Turns a string into glyphs with advances for one font. The text is first cleaned of lone
 * surrogates and NFC-normalised, then each rune becomes a glyph or is dropped. Tabs become one
 * glyph four spaces wide. Control characters, soft hyphens and unmapped default-ignorable
 * characters disappear. Any other missing glyph follows the policy: throw, borrow from a system
 * fallback font, or draw glyph 0.
 */
using System.Text;

namespace BribeRio.Pdf.Engine;

/// <summary>
/// Glyph is -1 for a tab in a font with no space glyph, and 0 for the missing-glyph box. Advance
/// uses the same units as UnitsPerEm.
/// </summary>
readonly record struct ShapedGlyph(PdfFont Font, int Glyph, int Advance, string Text, bool SimulateBold);

static class PdfTextShaper
{
    internal static List<ShapedGlyph> Shape(string text, PdfFont font, PdfMissingGlyphPolicy policy)
    {
        var glyphs = new List<ShapedGlyph>(text.Length);
        foreach (var rune in Prepare(text).EnumerateRunes())
        {
            var scalar = rune.Value;
            // This must come before the control check, which would otherwise drop the tab. With no
            // space glyph the width is UnitsPerEm, for example 4 × 1000/4 = 1000; otherwise it is
            // four space advances, for example 4 × 250.
            if (scalar == '\t')
            {
                var space = font.GetGlyphId(32);
                glyphs.Add(new(font, space == 0 ? -1 : space, 4 * (space == 0 ? font.UnitsPerEm / 4 : font.GetAdvanceWidth(space)), "\t", false));
                continue;
            }
            if (Rune.IsControl(rune) || scalar == 0x00AD)
            {
                continue;
            }
            var glyph = font.GetGlyphId(scalar);
            if (glyph != 0)
            {
                glyphs.Add(new(font, glyph, font.GetAdvanceWidth(glyph), rune.ToString(), false));
                continue;
            }
            // Only characters the font does not map are dropped, so a font that draws these keeps
            // them.
            if (IsDefaultIgnorable(scalar))
            {
                continue;
            }
            if (policy == PdfMissingGlyphPolicy.Throw)
            {
                throw new InvalidOperationException($"The font '{font.Name}' has no glyph for U+{scalar:X4}.");
            }
            if (policy == PdfMissingGlyphPolicy.Fallback)
            {
                // Use the fallback only for the affected run.
                var fallback = PdfSystemFonts.FindFallbackMatch(scalar, font);
                // If no fallback font maps the scalar, control falls through to glyph 0 below.
                if (fallback is not null)
                {
                    var fallbackGlyph = fallback.Font.GetGlyphId(scalar);
                    glyphs.Add(new(fallback.Font, fallbackGlyph, fallback.Font.GetAdvanceWidth(fallbackGlyph), rune.ToString(), fallback.SimulateBold));
                    continue;
                }
            }
            // Reached for any other policy, or when the fallback search finds nothing.
            glyphs.Add(new(font, 0, font.GetAdvanceWidth(0), rune.ToString(), false));
        }
        return glyphs;
    }

    /// <summary>
    /// At the first lone surrogate the whole string is rebuilt, since EnumerateRunes yields U+FFFD
    /// for each ill-formed unit. NFC then composes sequences such as e plus U+0301 into é, which a
    /// font is more likely to map.
    /// </summary>
    internal static string Prepare(string text)
    {
        // Replace unpaired surrogates with U+FFFD.
        for (var i = 0; i < text.Length; i++)
        {
            if (char.IsSurrogate(text[i]))
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    i++;
                    continue;
                }
                var builder = new System.Text.StringBuilder(text.Length);
                foreach (var item in text.EnumerateRunes())
                {
                    builder.Append(item.ToString());
                }
                text = builder.ToString();
                break;
            }
        }
        try
        {
            return text.IsNormalized(System.Text.NormalizationForm.FormC) ? text : text.Normalize(System.Text.NormalizationForm.FormC);
        }
        catch (PlatformNotSupportedException)
        {
            // Some platforms do not ship ICU data; keep the original text rather than crashing on odd input.
            return text;
        }
    }

    /// <summary>
    /// Covers variation selectors, zero-width and bidirectional format marks, tag characters and
    /// similar invisible code points.
    /// </summary>
    static bool IsDefaultIgnorable(int scalar) => scalar is 0x034F or 0x061C or 0x115F or 0x1160
        or 0x17B4 or 0x17B5 or 0x3164 or 0xFEFF or 0xFFA0
        or >= 0x180B and <= 0x180F or >= 0x200B and <= 0x200F
        or >= 0x202A and <= 0x202E or >= 0x2060 and <= 0x206F
        or >= 0xFE00 and <= 0xFE0F or >= 0xFFF0 and <= 0xFFF8
        or >= 0x1BCA0 and <= 0x1BCA3 or >= 0x1D173 and <= 0x1D17A
        or >= 0xE0000 and <= 0xE0FFF;
}
