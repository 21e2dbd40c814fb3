using System.Security.Cryptography;
using System.Text;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>
/// The trailer /ID pair. TrailerEntry writes a placeholder for the changing half (and for the
/// permanent half when there is none); Apply fills it with the MD5 of the finished file.
/// </summary>
internal static class PdfFileIdentifier
{
    private const string Placeholder = "00000000000000000000000000000000";

    internal static string TrailerEntry(byte[]? permanent) =>
        $"/ID [<{(permanent is null ? Placeholder : Convert.ToHexString(permanent))}> <{Placeholder}>]";

    /// <summary>
    /// Without a permanent identifier both halves are the same hash, as a new file's are.
    /// </summary>
    internal static byte[] Apply(byte[] file, byte[]? permanent)
    {
        byte[] entry = Encoding.ASCII.GetBytes(TrailerEntry(permanent));
        int at = file.AsSpan().LastIndexOf(entry);
        if (at < 0) throw new InvalidOperationException("The trailer has no file identifier placeholder.");
        string hash = Convert.ToHexString(MD5.HashData(file));
        byte[] result = (byte[])file.Clone();
        Encoding.ASCII.GetBytes(TrailerEntry(permanent ?? Convert.FromHexString(hash)).Replace("<" + Placeholder + ">", "<" + hash + ">"))
            .CopyTo(result, at);
        return result;
    }
}
