/*
 * Holds the size and count limits, the password and the cancellation token used when opening PDFs.
 * Validate rejects any non-positive limit, and the record's ToString masks the password.
 */
using System.Text;

namespace BribeRio.Pdf.Engine;

/// <summary>Resource and security limits for opening PDFs.</summary>
public sealed record PdfReadOptions
{
    /// <summary>
    /// Defaults are 256 MiB per file, 128 MiB per decoded stream and 1 GiB of decoded data in
    /// total.
    /// </summary>
    public int MaxFileBytes { get; init; } = 256 * 1024 * 1024;
    public int MaxDecodedStreamBytes { get; init; } = 128 * 1024 * 1024;
    public int MaxObjectCount { get; init; } = 200_000;
    public int MaxPageCount { get; init; } = 20_000;
    public long MaxTotalDecodedBytes { get; init; } = 1024L * 1024 * 1024;
    public int MaxXrefSections { get; init; } = 1_000;
    public string? Password { get; init; }
    public CancellationToken CancellationToken { get; init; }
    internal void Validate()
    { if (MaxFileBytes < 1 || MaxDecodedStreamBytes < 1 || MaxObjectCount < 1 || MaxPageCount < 1 || MaxTotalDecodedBytes < 1 || MaxXrefSections < 1) throw new ArgumentOutOfRangeException(nameof(PdfReadOptions), "All PDF read limits must be positive."); }
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append($"MaxFileBytes = {MaxFileBytes}, MaxDecodedStreamBytes = {MaxDecodedStreamBytes}, MaxObjectCount = {MaxObjectCount}, ");
        builder.Append($"MaxPageCount = {MaxPageCount}, MaxTotalDecodedBytes = {MaxTotalDecodedBytes}, MaxXrefSections = {MaxXrefSections}, ");
        // Replaces the generated record printout so that a set password appears as *** while a
        // missing one still prints as null.
        builder.Append($"Password = {(Password is null ? "null" : "***")}, CancellationToken = {CancellationToken}");
        return true;
    }
}
