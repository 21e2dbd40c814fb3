/*
 * Produces a small ICC colour profile that describes sRGB as a matrix of three colorants plus one
 * tone curve. Build encodes the tag payloads and places them after a 128-byte header and the tag
 * table, then fills in the header fields. Colorants turns the primary chromaticities into XYZ,
 * adapts them to the D50 white with a Bradford transform, and rounds them to 16.16 fixed point.
 * Lazy builds the bytes once, and Create gives each caller its own clone, so changing a copy never
 * alters the cached array.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Text;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>
/// Builds a minimal read-only sRGB ICC profile on first use. The matrix/TRC form is small, standard,
/// PDF/A-friendly, and does not depend on external files or platform color-management services.
/// </summary>
internal static class SrgbIccProfile
{
    internal const string Description = "sRGB IEC61966-2.1";
    private const int CurvePoints = 1024;
    private static readonly double[] D50 = [0.9642, 1, 0.8249];
    /// <summary>
    /// With Lazy's default thread-safety mode, Build runs at most once, even when several threads
    /// ask for the profile for the first time together.
    /// </summary>
    private static readonly Lazy<byte[]> Cached = new(Build);

    internal static byte[] Create() => (byte[])Cached.Value.Clone();

    private static byte[] Build()
    {
        var colorants = Colorants();
        var tags = new List<(string Signature, byte[] Data)>
        {
            ("desc", TextDescription(Description)),
            ("cprt", Text("No copyright, use freely")),
            ("wtpt", Xyz([.. D50.Select(Fixed)])),
            ("rXYZ", Xyz(colorants[0])), ("gXYZ", Xyz(colorants[1])), ("bXYZ", Xyz(colorants[2])),
            ("rTRC", Curve())
        };
        // The table holds a 4-byte count plus 12 bytes per entry. The extra 2 rows are for gTRC
        // and bTRC, which have no payload of their own. With 7 tags this is 4 + 12*9 = 112, so the
        // payloads begin at byte 240.
        var tableSize = 4 + (12 * (tags.Count + 2));
        var offset = 128 + tableSize;
        var entries = new List<(string Signature, int Offset, int Size)>();
        using var data = new MemoryStream();
        foreach (var (signature, bytes) in tags)
        {
            // Each offset counts from the start of the profile. Each payload is padded to a 4-byte
            // boundary, so the next one starts aligned.
            entries.Add((signature, offset + (int)data.Length, bytes.Length));
            data.Write(bytes);
            while (data.Length % 4 != 0) data.WriteByte(0);
        }
        // rTRC is added last, so entries[^1] is its entry. Green and blue point at the same curve
        // bytes, which only works while the curve stays last in the tag list.
        var curve = entries[^1];
        entries.Add(("gTRC", curve.Offset, curve.Size));
        entries.Add(("bTRC", curve.Offset, curve.Size));
        var profile = new byte[offset + data.Length];
        var span = profile.AsSpan();
        BinaryPrimitives.WriteUInt32BigEndian(span, (uint)profile.Length);
        BinaryPrimitives.WriteUInt32BigEndian(span[8..], 0x02100000);
        Ascii(span[12..], "mntr"); Ascii(span[16..], "RGB "); Ascii(span[20..], "XYZ ");
        foreach (var (index, value) in new[] { 2026, 10, 19, 0, 0, 0 }.Index()) BinaryPrimitives.WriteUInt16BigEndian(span[(24 + (index * 2))..], (ushort)value);
        Ascii(span[36..], "acsp");
        // Bytes 68 to 79 hold the D50 illuminant as three 16.16 fixed-point numbers.
        for (var i = 0; i < 3; i++) BinaryPrimitives.WriteInt32BigEndian(span[(68 + (i * 4))..], Fixed(D50[i]));
        // The tag count goes at byte 128. Each 12-byte entry that follows holds a signature, an
        // absolute offset and a size.
        BinaryPrimitives.WriteUInt32BigEndian(span[128..], (uint)entries.Count);
        for (var i = 0; i < entries.Count; i++)
        {
            var e = span[(132 + (12 * i))..];
            Ascii(e, entries[i].Signature); BinaryPrimitives.WriteUInt32BigEndian(e[4..], (uint)entries[i].Offset); BinaryPrimitives.WriteUInt32BigEndian(e[8..], (uint)entries[i].Size);
        }
        data.ToArray().CopyTo(profile, offset);
        return profile;
    }

    private static int[][] Colorants()
    {
        // Derive Bradford-adapted matrix columns from the sRGB chromaticities and white point.
        static double[] White(double x, double y) => [x / y, 1, (1 - x - y) / y];
        // Each primary's (x, y) becomes XYZ with Y = 1. For example, red (.64, .33) gives about
        // (1.939, 1, 0.091).
        var rgbWhite = new[] { White(.64, .33), White(.30, .60), White(.15, .06) };
        var wp = White(.3127, .329);
        var rgb = new double[3, 3];
        // The columns of rgb are the primaries. Solving rgb·scale = wp gives the amount of each
        // primary needed to sum to the D65 white.
        for (var r = 0; r < 3; r++) for (var c = 0; c < 3; c++) rgb[r, c] = rgbWhite[c][r];
        var scale = Multiply(Invert(rgb), wp);
        var xyz = new double[3, 3];
        for (var r = 0; r < 3; r++) for (var c = 0; c < 3; c++) xyz[r, c] = rgb[r, c] * scale[c];
        // Bradford chromatic adaptation from D65 to D50.
        var bradford = new double[,] { { .8951, .2664, -.1614 }, { -.7502, 1.7135, .0367 }, { .0389, -.0685, 1.0296 } };
        var source = Multiply(bradford, wp); var target = Multiply(bradford, D50);
        var diag = new double[3, 3]; for (var i = 0; i < 3; i++) diag[i, i] = target[i] / source[i];
        // The adaptation is inverse(B)·diag(target/source)·B, applied to the whole XYZ matrix. Its
        // columns stay the red, green and blue colorants.
        var adapted = Multiply(Multiply(Invert(bradford), Multiply(diag, bradford)), xyz);
        var result = new int[3][];
        for (var column = 0; column < 3; column++) result[column] = [.. Enumerable.Range(0, 3).Select(row => Fixed(adapted[row, column]))];
        // After rounding, the colorants may not sum to the D50 white. Each row's residual is added
        // to the colorant with the largest value in that row, so every row sums exactly to
        // Fixed(D50[row]).
        for (var row = 0; row < 3; row++)
        {
            var residual = Fixed(D50[row]) - result.Sum(colorant => colorant[row]);
            result.MaxBy(colorant => colorant[row])![row] += residual;
        }
        return result;
    }

    private static byte[] Curve()
    {
        var data = new byte[12 + (CurvePoints * 2)];
        Ascii(data, "curv"); BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(8), CurvePoints);
        for (var i = 0; i < CurvePoints; i++)
        {
            // Samples 0 to 1 in 1024 even steps with the sRGB decoding function: a linear part up
            // to 0.04045 and a 2.4 power part above it. For example, i = 1023 gives y = 1, stored
            // as 65535.
            var x = i / 1023.0; var y = x <= .04045 ? x / 12.92 : Math.Pow((x + .055) / 1.055, 2.4);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(12 + (i * 2)), (ushort)Math.Round(y * 65535));
        }
        return data;
    }

    private static byte[] TextDescription(string text)
    {
        // After the ASCII count and the string come zeroed fields for the Unicode and ScriptCode
        // parts of the ICC textDescriptionType.
        var bytes = Encoding.ASCII.GetBytes(text + "\0"); var data = new byte[12 + bytes.Length + 4 + 4 + 2 + 1 + 67];
        Ascii(data, "desc"); BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(8), (uint)bytes.Length); bytes.CopyTo(data, 12); return data;
    }
    private static byte[] Text(string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text + "\0"); var data = new byte[8 + bytes.Length]; Ascii(data, "text"); bytes.CopyTo(data, 8); return data;
    }
    private static byte[] Xyz(int[] values)
    {
        var data = new byte[20]; Ascii(data, "XYZ "); for (var i = 0; i < 3; i++) BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(8 + (i * 4)), values[i]); return data;
    }
    /// <summary>
    /// Converts to 16.16 fixed point. For example, 0.9642 * 65536 = 63189.8, which rounds to 63190.
    /// </summary>
    private static int Fixed(double value) => (int)Math.Round(value * 65536);
    private static void Ascii(Span<byte> target, string signature) => Encoding.ASCII.GetBytes(signature.AsSpan(), target);
    private static double[] Multiply(double[,] matrix, double[] vector) => [.. Enumerable.Range(0, 3).Select(row => (matrix[row,0]*vector[0]) + (matrix[row,1]*vector[1]) + (matrix[row,2]*vector[2]))];
    private static double[,] Multiply(double[,] left, double[,] right)
    {
        var result = new double[3,3]; for (var r=0;r<3;r++) for(var c=0;c<3;c++) for(var k=0;k<3;k++) result[r,c]+=left[r,k]*right[k,c]; return result;
    }
    private static double[,] Invert(double[,] m)
    {
        var det = (m[0,0]*((m[1,1]*m[2,2])-(m[1,2]*m[2,1]))) - (m[0,1]*((m[1,0]*m[2,2])-(m[1,2]*m[2,0]))) + (m[0,2]*((m[1,0]*m[2,1])-(m[1,1]*m[2,0])));
        var inv=new double[3,3];
        for(var r=0;r<3;r++) for(var c=0;c<3;c++)
        {
            // The cyclic indices build each cofactor with its sign already included. Writing to
            // inv[c, r] transposes the cofactors, so the result is adjugate divided by det.
            var a=(r+1)%3;var b=(r+2)%3;var d=(c+1)%3;var e=(c+2)%3;
            inv[c,r]=((m[a,d]*m[b,e])-(m[a,e]*m[b,d]))/det;
        }
        return inv;
    }
}
