namespace BribeRio.Pdf.Engine;

/// <summary>Fill policy when a glyph is absent from every eligible font.</summary>
public enum PdfMissingGlyphPolicy
{
    /// <summary>Use a fallback font that can draw the codepoint.</summary>
    Fallback = 0,
    /// <summary>Write the .notdef glyph.</summary>
    Notdef = 1,
    /// <summary>Throw an exception.</summary>
    Throw = 2
}

/// <summary>Horizontal behavior when a line would exceed the text box.</summary>
public enum PdfTextOverflow
{
    /// <summary>Keep the box; text beyond it is clipped.</summary>
    Clip = 0,
    /// <summary>Truncate with an ellipsis.</summary>
    Ellipsis = 1,
    /// <summary>Grow the box to fit the text.</summary>
    Grow = 2
}

/// <summary>Horizontal line placement inside the wrapped text box.</summary>
public enum PdfTextAlignment
{
    /// <summary>Left edge aligns to the padded inner-left edge.</summary>
    Left = 0,
    /// <summary>Horizontal center aligns to the padded inner-center.</summary>
    Center = 1,
    /// <summary>Right edge aligns to the padded inner-right edge.</summary>
    Right = 2,
    /// <summary>Lines are stretched so both edges align.</summary>
    Justify = 3
}

/// <summary>Vertical placement of the total line box within the text box.</summary>
public enum PdfVerticalAlignment
{
    /// <summary>Stack starts at the box top.</summary>
    Top = 0,
    /// <summary>Remaining height is split evenly before and after the stack.</summary>
    Middle = 1,
    /// <summary>Stack ends at the box bottom.</summary>
    Bottom = 2
}

/// <summary>Reference point of a text box used for positioning.</summary>
public enum PdfTextAnchor
{
    /// <summary>Top-left of the text box, top of the first line.</summary>
    TopLeft = 0,
    /// <summary>Horizontal center, top of the first line.</summary>
    TopCenter = 1,
    /// <summary>Top-right of the text box, top of the first line.</summary>
    TopRight = 2,
    /// <summary>Left edge, vertical center of the full text block.</summary>
    CenterLeft = 3,
    /// <summary>Center of the text block.</summary>
    Center = 4,
    /// <summary>Right edge, vertical center of the full text block.</summary>
    CenterRight = 5,
    /// <summary>Bottom-left of the text box, bottom of the last line.</summary>
    BottomLeft = 6,
    /// <summary>Horizontal center, bottom of the last line.</summary>
    BottomCenter = 7,
    /// <summary>Bottom-right of the text box, bottom of the last line.</summary>
    BottomRight = 8,
    /// <summary>First baseline, left inner edge.</summary>
    BaseLineLeft = 9,
    /// <summary>First baseline, horizontal center.</summary>
    BaseLineCenter = 10,
    /// <summary>First baseline, right inner edge.</summary>
    BaseLineRight = 11
}

/// <summary>Shape at the ends of stroked open paths.</summary>
public enum PdfLineCap
{
    /// <summary>Square off the stroke at the endpoint.</summary>
    Butt = 0,
    /// <summary>Extend with a half-disc of the stroke width.</summary>
    Round = 1,
    /// <summary>Extend with a half-square of the stroke width.</summary>
    Square = 2
}

/// <summary>Geometry joint where two stroked segments of a path meet.</summary>
public enum PdfLineJoin
{
    /// <summary>Pointed corner up to the miter limit; bevel beyond.</summary>
    Miter = 0,
    /// <summary>Rounded corner at every joint.</summary>
    Round = 1,
    /// <summary>Beveled (notched) joint at every corner.</summary>
    Bevel = 2
}

/// <summary>Relationship of embedded PDF file data to its associated object.</summary>
public enum PdfAttachmentRelationship
{
    /// <summary>No explicit relationship was declared.</summary>
    Unspecified = 0,
    /// <summary>The file is the source of the associated object.</summary>
    Source = 1,
    /// <summary>The file contains data used by the associated object.</summary>
    Data = 2,
    /// <summary>Equivalent representation.</summary>
    Alternative = 3,
    /// <summary>The file is supplemental to the associated object.</summary>
    Supplement = 4,
    /// <summary>The file is an encrypted payload.</summary>
    EncryptedPayload = 5,
    /// <summary>The file contains form data.</summary>
    FormData = 6,
    /// <summary>The file is schema data.</summary>
    Schema = 7
}
