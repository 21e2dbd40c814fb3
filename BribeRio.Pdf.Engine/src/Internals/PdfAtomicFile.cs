/*
 * Writes a file by streaming content into a randomly named temporary file in the destination's own
 * directory, flushing it, and then moving it over the destination, so the destination is only
 * replaced once the new content is fully written. If the write callback, the flush or the move
 * fails, the temporary file is deleted and the exception is rethrown.
 */
using System.Security.Cryptography;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>Stream-based same-directory atomic PDF replacement.</summary>
internal static class PdfAtomicFile
{
    internal static void Write(string path, Action<Stream> write)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(write);
        string destination = Path.GetFullPath(path);
        string directory = Path.GetDirectoryName(destination) ?? throw new IOException($"'{destination}' has no parent directory.");
        string name = Path.GetFileName(destination);
        // The temporary name keeps at most the first 64 characters of the target name and adds
        // eight hex digits from four random bytes, and it sits in the same directory as the
        // destination.
        string temporary = Path.Combine(directory, $"~{name[..Math.Min(name.Length, 64)]}.{Convert.ToHexString(RandomNumberGenerator.GetBytes(4))}.tmp");
        try
        {
            // CreateNew throws if a file with this name already exists instead of overwriting it.
            using (var stream = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81_920))
            {
                write(stream);
                // Flush(true) also asks the OS to write through to disk; if that raises
                // IOException, a plain flush still pushes the buffered bytes out before the move.
                try { stream.Flush(true); } catch (IOException) { stream.Flush(); }
            }
            try { File.Move(temporary, destination, true); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            { throw new IOException($"The PDF could not replace '{destination}'. The file is in use by another program or write-protected.", exception); }
        }
        catch
        {
            // Errors while deleting are swallowed so that the original exception is the one
            // rethrown.
            try { File.Delete(temporary); } catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
            throw;
        }
    }
}
