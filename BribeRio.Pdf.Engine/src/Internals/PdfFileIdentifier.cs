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

    internal static string TrailerEntry(byte[]? permanent) => Entry(permanent, Placeholder);

    /// <summary>
    /// Without a permanent identifier both halves are the same hash, as a new file's are.
    /// </summary>
    internal static byte[] Apply(byte[] file, byte[]? permanent)
    {
        int at = file.AsSpan().LastIndexOf(Encoding.ASCII.GetBytes(TrailerEntry(permanent)));
        if (at < 0) throw new InvalidOperationException("The trailer has no file identifier placeholder.");
        Encoding.ASCII.GetBytes(Entry(permanent, Convert.ToHexString(MD5.HashData(file)))).CopyTo(file, at);
        return file;
    }

    private static string Entry(byte[]? permanent, string changing) =>
        $"/ID [<{(permanent is null ? changing : Convert.ToHexString(permanent))}> <{changing}>]";
}
