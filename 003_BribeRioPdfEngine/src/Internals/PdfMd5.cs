using System.Security.Cryptography;

namespace BribeRio.Pdf.Engine.Internals;

internal static class PdfMd5
{
    internal static byte[] Hash(byte[] data) => MD5.HashData(data);
}
