using System.Globalization;
using System.Text;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>
/// The object table of a file being written. Numbers are handed out from 1; a body is the text
/// between "n 0 obj" and "endobj". Finish writes one classic xref section.
/// </summary>
internal sealed class PdfObjects
{
    private readonly List<byte[]?> bodies = [];

    internal int Reserve()
    {
        bodies.Add(null);
        return bodies.Count;
    }

    internal int Add(string body)
    {
        int id = Reserve();
        Set(id, body);
        return id;
    }

    /// <summary>Adds a stream; <paramref name="entries"/> are its dictionary entries without /Length.</summary>
    internal int AddStream(string entries, byte[] data)
    {
        int id = Reserve();
        using MemoryStream body = new();
        body.Write(PdfSyntax.Ascii($"<< {entries} /Length {data.Length.ToString(CultureInfo.InvariantCulture)} >>\nstream\n"));
        body.Write(data);
        body.Write(PdfSyntax.Ascii("\nendstream"));
        SetRaw(id, body.ToArray());
        return id;
    }

    internal void Set(int id, string body) => SetRaw(id, Encoding.ASCII.GetBytes(body));

    internal void SetRaw(int id, byte[] body)
    {
        if (id < 1 || id > bodies.Count) throw new ArgumentOutOfRangeException(nameof(id));
        bodies[id - 1] = body;
    }

    /// <summary>Passes every body written so far through <paramref name="rewrite"/>.</summary>
    internal void Rewrite(Func<byte[], byte[]> rewrite)
    {
        for (int i = 0; i < bodies.Count; i++)
            if (bodies[i] is { } body) bodies[i] = rewrite(body);
    }

    /// <summary>
    /// Writes the file: header, every object, one xref section and a trailer with a direct /Size.
    /// A number reserved but never set is written as null, so every number is present.
    /// </summary>
    internal byte[] Finish(int catalog, int info, string version, string trailerEntry)
    {
        using MemoryStream output = new();
        output.Write(PdfSyntax.Ascii($"%PDF-{version}\n"));
        // A comment with bytes above 127 marks the file as binary.
        output.Write([0x25, 0xE2, 0xE3, 0xCF, 0xD3, 0x0A]);
        long[] offsets = new long[bodies.Count];
        for (int i = 0; i < bodies.Count; i++)
        {
            offsets[i] = output.Position;
            output.Write(PdfSyntax.Ascii($"{i + 1} 0 obj\n"));
            output.Write(bodies[i] ?? PdfSyntax.Ascii("null"));
            output.Write(PdfSyntax.Ascii("\nendobj\n"));
        }
        long xref = output.Position;
        StringBuilder table = new($"xref\n0 {bodies.Count + 1}\n0000000000 65535 f \n");
        foreach (long offset in offsets)
            table.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
        table.Append($"trailer\n<< /Size {bodies.Count + 1} /Root {catalog} 0 R /Info {info} 0 R {trailerEntry} >>\n");
        table.Append($"startxref\n{xref.ToString(CultureInfo.InvariantCulture)}\n%%EOF\n");
        output.Write(PdfSyntax.Ascii(table.ToString()));
        return output.ToArray();
    }
}
