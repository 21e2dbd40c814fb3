using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Layout;

namespace BribeRio.Pdf.Engine;

/// <summary>
/// Measures and breaks text for one PDF font and size.
/// </summary>
/// <remarks>
/// Forced line breaks are preserved. Blank paragraphs occupy a line, and a
/// paragraph with no explicit alignment is flush left. Horizontal tabs use
/// four spaces. The ordinary inter-word space expands when justified; other
/// whitespace is preserved as authored. Callers supply sizing. Clean, Break
/// are private helpers.
/// </remarks>
public sealed  class PdfTextLayout {
  const double Tolerance = 1e-9;
  double lineHeight;
  string ellipsis = "…";

  /// <summary>Initializes layout from explicit metrics.</summary>
  /// <param name="font">Font and its encoding metrics.</param>
  /// <param name="fontSize">Font size in points.</param>
  /// <remarks>Derived ascent, descent and default line height are fixed for the instance.</remarks>
  /// <exception cref="ArgumentNullException"><paramref name="font"/> is <see langword="null"/>.</exception>
  /// <exception cref="ArgumentOutOfRangeException"><paramref name="fontSize"/> is not positive and finite.</exception>
  public PdfTextLayout ( PdfFont font , double fontSize ) {
    ArgumentNullException.ThrowIfNull(font);
    PdfSyntax.Positive(fontSize, nameof(fontSize));
    Font = font;
    FontSize = fontSize;
    var metrics = PdfLineMetrics.Of(font);
    Ascent = metrics.Ascent * fontSize;
    Descent = metrics.Descent * fontSize;
    // The default line height includes the font's line gap. LineHeight may replace it later.
    lineHeight = ( metrics.Ascent + metrics.Descent + metrics.LineGap ) * fontSize;
  }

  /// <summary>Gets the measured font.</summary>
  /// <returns>The font.</returns>
  public PdfFont Font { get; }
  /// <summary>Gets the measured size.</summary>
  /// <returns>The size in points.</returns>
  public double FontSize { get; }
  /// <summary>Gets ascent above the baseline.</summary>
  /// <returns>The ascent in points.</returns>
  public double Ascent { get; }
  /// <summary>Gets descent below the baseline.</summary>
  /// <returns>The descent in points.</returns>
  public double Descent { get; }
  /// <summary>Gets lexical glyph height.</summary>
  /// <returns>Height in points.</returns>
  public double TextHeight => Ascent + Descent;
  /// <summary>
  /// Gets or sets vertical distance between baselines.
  /// </summary>
  /// <returns>The value.</returns>
  /// <exception cref="ArgumentOutOfRangeException">The value is not positive and finite.</exception>
  public double LineHeight { get => lineHeight; set { PdfSyntax.Positive(value, nameof(LineHeight)); lineHeight = value; } }
  /// <summary>
  /// Gets or sets horizontal placement within the width.
  /// </summary>
  /// <returns>The value.</returns>
  public PdfTextAlignment Alignment { get; set; }
  /// <summary>
  /// Gets or sets vertical placement within the height.
  /// </summary>
  /// <returns>The value.</returns>
  public PdfVerticalAlignment VerticalAlignment { get; set; }
  /// <summary>
  /// Gets or sets what happens when text cannot fit in the height.
  /// </summary>
  /// <returns>The value.</returns>
  public PdfTextOverflow Overflow { get; set; }
  /// <summary>
  /// Gets or sets the ellipsis used for one-line truncation.
  /// </summary>
  /// <returns>The text.</returns>
  /// <exception cref="ArgumentNullException">The value is <see langword="null"/>.</exception>
  public string Ellipsis { get => ellipsis; set { ArgumentNullException.ThrowIfNull(value); ellipsis = value; } }

  /// <summary>Measures the visible advance of one line of text.</summary>
  /// <param name="text">Text.</param>
  /// <returns>Width in points.</returns>
  /// <remarks>Carriage returns and line separators become spaces; tabs measure as four spaces.</remarks>
  public double MeasureWidth ( string text ) => Width(Clean(text));
  /// <summary>Measures text after the same wrapping and overflow rules as drawing.</summary>
  /// <param name="text">Text.</param>
  /// <param name="width">Wrap width in points.</param>
  /// <param name="height">Maximum height, or infinity for expanding overflow.</param>
  /// <returns>The laid-out result without drawing.</returns>
  /// <exception cref="ArgumentOutOfRangeException">The width is not positive or the height is NaN or not positive.</exception>
  public PdfTextLayoutResult Measure ( string text , double width , double height = double.PositiveInfinity ) => Arrange(text, 0d, 0d, width, height);

  /// <summary>Draws text at a baseline origin and preserves rendered glyphs and positions.</summary>
  /// <param name="canvas">Destination canvas.</param>
  /// <param name="text">Text.</param>
  /// <param name="x">Left position in points.</param>
  /// <param name="y">Baseline in points.</param>
  /// <param name="width">Wrap width in points.</param>
  /// <param name="height">Maximum height, or infinity for expanding overflow.</param>
  /// <param name="color">Fill color.</param>
  /// <returns>The laid-out result.</returns>
  /// <exception cref="ArgumentOutOfRangeException">The width or height is invalid.</exception>
  public PdfTextLayoutResult Draw ( PdfCanvas canvas , string text , double x , double y , double width , double height , PdfColor color ) {
    ArgumentNullException.ThrowIfNull(canvas);
    PdfSyntax.Finite(x, nameof(x));
    PdfSyntax.Finite(y, nameof(y));
    var result = Arrange(text, x, y, width, height, out var placed);
    // Justified lines are drawn word by word at their stretched positions. Empty lines are
    // skipped.
    foreach ( var part in placed ) {
      if ( part.Words is not null ) {
        foreach ( var (word, position) in part.Words )
          canvas.DrawText(word, Font, FontSize, position, part.Line.Baseline, color);
      }
      else if ( part.Line.Text.Length != 0 )
        canvas.DrawText(part.Line.Text, Font, FontSize, part.Line.X, part.Line.Baseline, color);
    }
    return result;
  }

  /// <summary>
  /// Draws one line from an anchor point.
  /// </summary>
  /// <param name="canvas">The value.</param>
  /// <param name="text">Text.</param>
  /// <param name="x">The value.</param>
  /// <param name="y">The value.</param>
  /// <param name="anchor">The value.</param>
  /// <param name="color">The value.</param>
  public void DrawString ( PdfCanvas canvas , string text , double x , double y , PdfTextAnchor anchor , PdfColor color ) => DrawString(canvas, text, x, y, 0d, 0d, anchor, color);
  /// <summary>
  /// Draws one line from an anchor point inside an optional rectangle.
  /// </summary>
  /// <param name="canvas">The value.</param>
  /// <param name="text">Text.</param>
  /// <param name="x">The value.</param>
  /// <param name="y">The value.</param>
  /// <param name="width">The value.</param>
  /// <param name="height">The value.</param>
  /// <param name="anchor">The value.</param>
  /// <param name="color">The value.</param>
  public void DrawString ( PdfCanvas canvas , string text , double x , double y , double width , double height , PdfTextAnchor anchor , PdfColor color ) {
    ArgumentNullException.ThrowIfNull(canvas);
    PdfSyntax.Finite(x, nameof(x));
    PdfSyntax.Finite(y, nameof(y));
    PdfSyntax.Finite(width, nameof(width));
    PdfSyntax.Finite(height, nameof(height));
    var line = Clean(text);
    // Empty text returns before the anchor is checked, so an undefined anchor is not reported
    // then.
    if ( line.Length == 0 ) return;
    var lineWidth = Width(line);
    if ( !Enum.IsDefined(anchor) )
      throw new ArgumentOutOfRangeException(nameof(anchor));
    // The anchor's numeric value is read as row * 3 + column. Columns are left, center and right.
    // Rows are top, middle and bottom, and any further row puts the baseline at y.
    int column = (int)anchor % 3;
    int row = (int)anchor / 3;
    double left = column switch {
      0 => x,
      1 => x + ( width - lineWidth ) / 2,
      _ => x + width - lineWidth,
    };
    // Top puts the glyph tops at y, Bottom puts the descenders at y + height, and the default row
    // uses y as the baseline.
    double baseline = row switch {
      0 => y + Ascent,
      1 => y + height / 2 + Ascent * 3 / 8,
      2 => y + height - Descent,
      _ => y,
    };
    canvas.DrawText(line, Font, FontSize, left, baseline, color);
  }

  /// <summary>Returns the longest unbroken text prefix with its ellipsis that fits in the width.</summary>
  /// <param name="text">Text.</param>
  /// <param name="maxWidth">Maximum visible width in points.</param>
  /// <returns>The joined text where it fits, the unchanged text where it fits in full, or an empty string where no ellipsis also fits.</returns>
  /// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/>.</exception>
  public string Truncate ( string text , double maxWidth ) {
    var line = Clean(text);
    // Null text still throws here, because Clean runs first.
    if ( !double.IsFinite(maxWidth) || maxWidth <= 0 ) return "";
    return Width(line) <= maxWidth + Tolerance ? line : Shorten(line, maxWidth);
  }

  PdfTextLayoutResult Arrange(string text,double x,double y,double width,double height) => Arrange(text, x, y, width, height, out _);
  PdfTextLayoutResult Arrange ( string text , double x , double y , double width , double height , out List<Placed> placed ) {
    PdfSyntax.Positive(width, nameof(width));
    if ( double.IsNaN(height) || height <= 0 )
      throw new ArgumentOutOfRangeException(nameof(height));
    // Middle and Bottom would place the block at infinity, so only Top accepts an unbounded
    // height.
    if ( double.IsPositiveInfinity(height) && VerticalAlignment != PdfVerticalAlignment.Top )
      throw new ArgumentException("Middle or bottom alignment needs a finite height.", nameof(height));
    var lines = Break(Clean(text, false), width);
    int count = lines.Count;
    // Drops lines from the end until the block fits, but never below one line. With LineHeight 14,
    // TextHeight 12 and height 40, three lines fit (2 * 14 + 12 = 40) and four (54) do not.
    if ( Overflow != PdfTextOverflow.Grow )
      while ( count > 1 && ( count - 1 ) * LineHeight + TextHeight > height + Tolerance )
        count--;
    bool truncated = count < lines.Count;
    if ( truncated )
      lines.RemoveRange(count, lines.Count - count);
    if ( truncated && Overflow == PdfTextOverflow.Ellipsis ) {
      // The ellipsis line has no word list and is marked as ending a paragraph, so justification
      // never stretches it.
      string shortened = Shorten(lines[^1].Text, width);
      lines[^1] = new Line(shortened, Width(shortened), null, true);
    }
    // Only the last line counts its glyph height; the others count a full line height.
    double blockHeight = ( count - 1 ) * LineHeight + TextHeight;
    double top = VerticalAlignment switch {
      PdfVerticalAlignment.Middle => y + ( height - blockHeight ) / 2,
      PdfVerticalAlignment.Bottom => y + height - blockHeight,
      _ => y,
    };
    placed = [];
    for ( int index = 0 ; index < lines.Count ; ++index ) {
      var line = lines[index];
      // Baselines grow with y: the first sits Ascent below the top and each next one LineHeight
      // further.
      var baseline = top + Ascent + index * LineHeight;
      double left = Alignment switch {
        PdfTextAlignment.Center => x + ( width - line.Width ) / 2,
        PdfTextAlignment.Right => x + width - line.Width,
        _ => x,
      };
      List<(string Text, double X)>? words = null;
      if ( Alignment == PdfTextAlignment.Justify && !line.EndsParagraph ) {
        var separated = line.Words;
        // A single-word line is not stretched and stays at the left edge.
        if ( separated is { Count: > 1 } ) {
          // Stretch the remaining space evenly between the words.
          double extra = ( width - line.Width ) / ( separated.Count - 1 );
          words = [.. separated.Select(( part , index ) => ( part.Text, x + part.X + extra * index ))];
        }
      }
      // A justified line reports the full box width, because its words are spread across it.
      placed.Add(new Placed(new PdfTextLine(line.Text, left, baseline, words is null ? line.Width : width), words));
    }
    return new PdfTextLayoutResult([.. placed.Select(p => p.Line)], blockHeight, truncated);
  }

  sealed record Line(string Text, double Width, List<(string Text,double X)>?Words, bool EndsParagraph=false);
  sealed record Placed(PdfTextLine Line,List<(string Text,double X)>?Words);

  List<Line> Break ( string text , double width ) {
    string[] paragraphs = text.Split('\n');
    var result = new List<Line>();
    foreach ( string paragraph in paragraphs ) {
      var words = new List<(string Text,double X)>();
      var line = new StringBuilder();
      double lineWidth = 0;
      string spaces = "";
      bool firstLine = true;
      void Emit(bool endsParagraph) {
        result.Add(new Line(line.ToString(), lineWidth,words,endsParagraph));
        // A new list rather than Clear, because the emitted Line keeps a reference to this list
        // and clearing it would empty that line's words.
        words = [];
        line.Clear();
        lineWidth = 0;
        firstLine = false;
      }
      void Place(string word,double wordWidth,string lead)
      {
        double leadWidth=lead.Length==0?0:Width(lead);
        line.Append(lead);
        // A word's X is measured from the line start and includes its leading spaces.
        words.Add((word, lineWidth + leadWidth));
        line.Append(word);
        lineWidth += leadWidth + wordWidth;
      }
      foreach ( var (part, isSpace) in Tokens(paragraph) ) {
        if ( isSpace ) {
          spaces += part;
          continue;
        }
        double partWidth = Width(part);
        if ( words.Count!=0 ) {
          double spaceWidth = Width(spaces);
          // The pending spaces count toward the fit check, and they are placed only when the next
          // word fits.
          if ( lineWidth + spaceWidth + partWidth <= width + Tolerance ) {
            Place(part, partWidth, spaces);
            spaces = "";
            continue;
          }
          Emit(false);
        }
        // Leading spaces survive only on a paragraph's first line. Spaces at a wrap point are
        // dropped, so wrapped lines start flush.
        string pending = firstLine ? spaces : "";
        spaces = "";
        if ( ( pending.Length == 0 ? 0d : Width(pending) ) + partWidth <= width + Tolerance ) {
          Place(part, partWidth, pending);
          continue;
        }
        // A word wider than the box is split into pieces. Every piece but the last ends a line.
        // The last stays open so following words can join it.
        string remaining = part;
        while ( remaining.Length != 0 ) {
          string piece = Fit(remaining, width);
          remaining = remaining[piece.Length..];
          Place(piece, Width(piece), "");
          if(remaining.Length!=0)
            Emit(false);
        }
      }
      // Every paragraph emits at least one line, so a blank paragraph still takes up a line.
      Emit(true);
    }
    return result;
  }

  static IEnumerable<(string Text, bool Space)> Tokens ( string paragraph ) {
    for ( int index = 0 ; index < paragraph.Length ; ) {
      // Only the plain space separates words. Tabs are already four spaces, and other whitespace
      // stays inside words.
      bool space = paragraph[index] == ' ';
      int end = index;
      while ( end < paragraph.Length && paragraph[end] == ' ' == space ) end++;
      yield return (paragraph[index..end], space);
      index = end;
    }
  }

  string Fit ( string text , double width ) {
    // Break only between text elements so combining marks stay with their base.
    var boundaries = StringInfo.ParseCombiningCharacters(text);
    // Always keeps at least the first text element, even if it alone is wider than the box, so the
    // caller's loop always advances.
    int end = boundaries.Length > 1 ? boundaries[1] : text.Length;
    // The final pass uses text.Length as the end, so the whole remaining text is tried last.
    for ( int index = 2 ; index <= boundaries.Length ; ++index ) {
      int next = index == boundaries.Length ? text.Length : boundaries[index];
      if ( Width(text[..next]) > width + Tolerance ) break;
      end = next;
    }
    return text[..end];
  }

  string Shorten ( string text , double maxWidth ) {
    // Fall back to three periods when the font lacks the default ellipsis glyph.
    string suffix = Font.GetGlyphId(0x2026) == 0 && ellipsis == "…" ? "..." : ellipsis;
    var boundaries = StringInfo.ParseCombiningCharacters(text);
    for ( int count = boundaries.Length ; count >= 0 ; --count ) {
      // Trailing whitespace is trimmed so the ellipsis never follows a gap. At count 0 the
      // candidate is the ellipsis alone.
      string candidate = ( count == boundaries.Length ? text : text[..boundaries[count]] ).TrimEnd() + suffix;
      if ( Width(candidate) <= maxWidth + Tolerance ) return candidate;
    }
    return Width(suffix) <= maxWidth + Tolerance ? suffix : "";
  }

  /// <summary>
  /// Empty text is never passed to the font.
  /// </summary>
  double Width ( string text ) => text.Length == 0 ? 0 : Font.MeasureText(text, FontSize);
  static string Clean ( string text , bool singleLine = true ) {
    ArgumentNullException.ThrowIfNull(text);
    var builder = new StringBuilder(text.Length);
    for ( int index = 0 ; index < text.Length ; ++index ) {
      char value = text[index];
      if ( value is '\r' or '\n' or '\u2028' or '\u2029' ) {
        // CR LF counts as a single break.
        if ( value == '\r' && index + 1 < text.Length && text[index + 1] == '\n' ) index++;
        // Single-line callers get a space per break. Break splits paragraphs on the newline kept
        // here.
        builder.Append(singleLine ? ' ' : '\n');
      }
      else if ( value == '\t' ) builder.Append("    ");
      else if ( !char.IsControl(value) ) builder.Append(value);
    }
    return builder.ToString();
  }
}
/// <summary>
/// Represents a text line produced by layout.
/// </summary>
public readonly record struct PdfTextLine(string Text, double X, double Baseline, double Width);

/// <summary>
/// Describes a text line produced by layout.
/// </summary>
public sealed record PdfTextLayoutResult(IReadOnlyList<PdfTextLine> Lines, double Height, bool IsTruncated) {
  /// <summary>Gets the number of laid-out lines.</summary>
  public int LineCount => Lines.Count;
}
