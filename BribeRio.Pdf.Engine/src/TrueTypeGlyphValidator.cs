/*
 * Checks that a TrueType glyph outline table is structurally sound, throwing FormatException at
 * the first problem. Validate slices each glyph between consecutive entries of the location array,
 * checks its header and bounding box, and parses it as a simple or composite outline. Simple
 * glyphs record their point and contour counts, and composites record their component references.
 * A final pass walks the composite references depth-first to reject cycles, out-of-range point
 * attachments, and expanded outlines beyond 65535 points or contours. Coordinates and instructions
 * are only skipped over, never interpreted.
 */
using System.Buffers.Binary;

namespace BribeRio.Pdf.Engine;

/// <summary>Structural validator for TrueType glyph outlines.</summary>
internal static class TrueTypeGlyphValidator
{
    internal static void Validate(ReadOnlySpan<byte> glyf, int[] locations)
    {
        // locations holds one more entry than there are glyphs. Glyph i spans locations[i] to
        // locations[i + 1], so equal neighbouring entries mean an empty glyph.
        Glyph[] glyphs = new Glyph[locations.Length - 1];
        for (int i = 0; i < glyphs.Length; i++)
        {
            ReadOnlySpan<byte> bytes = glyf.Slice(locations[i], locations[i + 1] - locations[i]);
            if (bytes.IsEmpty)
            {
                glyphs[i] = new Glyph(0, 0, []);
                continue;
            }
            // The 10-byte header is the contour count followed by xMin, yMin, xMax and yMax, and
            // each minimum must not exceed its maximum.
            Need(bytes, 0, 10);
            if (I16(bytes, 2) > I16(bytes, 6) || I16(bytes, 4) > I16(bytes, 8))
                throw Invalid("Invalid glyph bounding box.");
            short contours = I16(bytes, 0);
            // A negative contour count marks a composite, and the glyph count passed along bounds
            // its component ids.
            glyphs[i] = contours >= 0 ? ReadSimple(bytes, contours) : ReadComposite(bytes, glyphs.Length);
        }
        ValidateCompositeGraph(glyphs);
    }

    private static Glyph ReadSimple(ReadOnlySpan<byte> bytes, int contours)
    {
        // A header-only glyph with no contours is treated as empty.
        if (contours == 0 && bytes.Length == 10) return new Glyph(0, 0, []);
        Need(bytes, 10, contours * 2 + 2);
        int lastEndpoint = -1;
        for (int i = 0; i < contours; i++)
        {
            ushort endpoint = U16(bytes, 10 + i * 2);
            // Endpoints must rise strictly, so the last one plus one is the point count. For
            // example, endpoints 3 and 9 give 10 points.
            if (endpoint <= lastEndpoint) throw Invalid("Glyph contour endpoints are not strictly increasing.");
            lastEndpoint = endpoint;
        }
        int points = lastEndpoint + 1;
        int position = 10 + contours * 2;
        ushort instructions = U16(bytes, position);
        position += 2;
        // Instruction bytes are skipped without being inspected.
        Need(bytes, position, instructions);
        position += instructions;

        int p = 0, coordinateBytes = 0;
        // Flags are run-length coded: bit 0x08 adds a repeat byte, so flag 0x09 followed by 3
        // covers four points.
        while (p < points)
        {
            Need(bytes, position, 1);
            byte flag = bytes[position++];
            if ((flag & 0x80) != 0) throw Invalid("A reserved simple-glyph flag is set.");
            int repeat = 1;
            if ((flag & 0x08) != 0)
            {
                Need(bytes, position, 1);
                repeat += bytes[position++];
            }
            if (repeat > points - p) throw Invalid("A glyph flag repeat exceeds its point count.");
            // Bits 0x02 and 0x04 give one-byte coordinates. Otherwise 0x10 and 0x20 mean no bytes,
            // and a clear bit means two bytes. The 0x09 example therefore needs 4 × (2 + 2) = 16
            // coordinate bytes.
            int xSize = (flag & 0x02) != 0 ? 1 : (flag & 0x10) != 0 ? 0 : 2;
            int ySize = (flag & 0x04) != 0 ? 1 : (flag & 0x20) != 0 ? 0 : 2;
            coordinateBytes += repeat * (xSize + ySize);
            p += repeat;
        }
        // Only the total length of the coordinate arrays is checked, not their values.
        Need(bytes, position, coordinateBytes);
        return new Glyph(points, contours, []);
    }

    private static Glyph ReadComposite(ReadOnlySpan<byte> bytes, int glyphCount)
    {
        List<Component> components = [];
        int position = 10;
        bool instructions = false;
        ushort flags;
        do
        {
            Need(bytes, position, 4);
            flags = U16(bytes, position);
            ushort glyphId = U16(bytes, position + 2);
            position += 4;
            if (glyphId >= glyphCount) throw Invalid("A composite references a glyph outside maxp.");

            // Bits 0x0008, 0x0040 and 0x0080 each select a scale format. x & (x - 1) is non-zero
            // when more than one bit is set; for example, 0x48 & 0x47 = 0x40.
            int scaleFlags = flags & 0x00C8;
            if (scaleFlags != 0 && (scaleFlags & (scaleFlags - 1)) != 0)
                throw Invalid("Composite scale formats are mutually exclusive.");
            // Bits 0x0800 and 0x1000 choose opposite ways of scaling offsets, so having both set
            // is rejected.
            if ((flags & 0x1800) == 0x1800) throw Invalid("Composite offset scale flags conflict.");

            bool args16 = (flags & 0x0001) != 0;
            bool offsets = (flags & 0x0002) != 0;
            // Without bit 0x0002 the arguments are point numbers matched between parent and
            // component, which needs earlier components to supply parent points.
            if (components.Count == 0 && !offsets)
                throw Invalid("The first composite component cannot attach to undefined parent points.");

            Need(bytes, position, args16 ? 4 : 2);
            // Bit 0x0001 selects 16-bit arguments. Byte arguments are read unsigned because they
            // are used only for point matching in the graph pass.
            ushort parentOrX = args16 ? U16(bytes, position) : bytes[position];
            ushort childOrY = args16 ? U16(bytes, position + 2) : bytes[position + 1];
            position += args16 ? 4 : 2;
            int scaleLength = scaleFlags switch { 0x0008 => 2, 0x0040 => 4, 0x0080 => 8, _ => 0 };
            Need(bytes, position, scaleLength);
            position += scaleLength;

            components.Add(new Component(glyphId, offsets, parentOrX, childOrY));
            // Bit 0x0100 on any component means instructions follow the last component, which is
            // the one without bit 0x0020.
            instructions |= (flags & 0x0100) != 0;
        } while ((flags & 0x0020) != 0);

        if (instructions)
        {
            ushort length = U16(bytes, position);
            position += 2;
            Need(bytes, position, length);
        }
        // Counts stay zero here, and the graph pass derives them from the components.
        return new Glyph(0, 0, [.. components]);
    }

    private static void ValidateCompositeGraph(Glyph[] glyphs)
    {
        // In state, 0 means unvisited, 1 means on the current path and 2 means finished. points
        // and contours hold the expanded totals of finished glyphs.
        byte[] state = new byte[glyphs.Length];
        int[] points = new int[glyphs.Length];
        int[] contours = new int[glyphs.Length];
        Stack<(int Glyph, int Component)> stack = [];
        for (int start = 0; start < glyphs.Length; start++)
        {
            if (state[start] != 0) continue;
            state[start] = 1;
            stack.Push((start, 0));
            // Each frame is a glyph plus the index of its next component to visit. Pushing the
            // parent again before the child makes the child finish first.
            while (stack.TryPop(out var frame))
            {
                Glyph glyph = glyphs[frame.Glyph];
                if (frame.Component < glyph.Components.Length)
                {
                    int child = glyph.Components[frame.Component].GlyphId;
                    // Meeting a glyph that is still on the path means a reference cycle. Finished
                    // glyphs are reused without being visited again.
                    if (state[child] == 1) throw Invalid("Composite glyph references contain a cycle.");
                    stack.Push((frame.Glyph, frame.Component + 1));
                    if (state[child] == 0)
                    {
                        state[child] = 1;
                        stack.Push((child, 0));
                    }
                    continue;
                }

                // All children have finished by this point, so their expanded totals are
                // available.
                int pointCount = glyph.Points;
                int contourCount = glyph.Contours;
                foreach (var component in glyph.Components)
                {
                    int childPoints = points[component.GlyphId];
                    // Point matching may use the parent points gathered so far or the child's
                    // points, each plus four phantom points. For example, after a 10-point first
                    // component the parent index may go up to 13.
                    if (!component.Offsets && (component.ParentPoint >= pointCount + 4 ||
                                               (uint)component.ChildPoint >= (uint)childPoints + 4))
                    {
                        throw Invalid("Composite point attachment lies outside its outline and phantom points.");
                    }
                    pointCount += childPoints;
                    contourCount += contours[component.GlyphId];
                    if (pointCount > ushort.MaxValue || contourCount > ushort.MaxValue)
                        throw Invalid("Expanded composite outlines exceed TrueType point or contour limits.");
                }
                points[frame.Glyph] = pointCount;
                contours[frame.Glyph] = contourCount;
                state[frame.Glyph] = 2;
            }
        }
    }

    private static ushort U16(ReadOnlySpan<byte> bytes, int position)
    {
        Need(bytes, position, 2);
        return BinaryPrimitives.ReadUInt16BigEndian(bytes.Slice(position, 2));
    }

    private static short I16(ReadOnlySpan<byte> bytes, int position) => unchecked((short)U16(bytes, position));

    private static void Need(ReadOnlySpan<byte> bytes, int position, int count)
    {
        if (position < 0 || count < 0 || position > bytes.Length || count > bytes.Length - position)
            throw Invalid("A glyph outline is truncated.");
    }

    private static FormatException Invalid(string message) => new(message);

    private readonly record struct Glyph(int Points, int Contours, Component[] Components);
    private readonly record struct Component(ushort GlyphId, bool Offsets, ushort ParentPoint, ushort ChildPoint);
}
