using System.Text;
using BribeRio.Pdf.Engine.Reading;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>
/// PDF/A forbids /Interpolate true on images. Remove takes an object body and returns it with
/// that entry dropped from an image's dictionary; any other body comes back unchanged.
/// </summary>
internal static class PdfImageInterpolation
{
    private static readonly byte[] Key = Encoding.ASCII.GetBytes("/Interpolate");

    internal static byte[] Remove(byte[] body)
    {
        // Most bodies never name the key, so one bounded scan decides before anything is parsed.
        if (body.AsSpan().IndexOf(Key) < 0) return body;
        PdfTokenReader reader = new(body, 0);
        PdfValue value;
        try
        {
            value = reader.ReadValue();
        }
        catch (FormatException)
        {
            return body;
        }
        if (value is not PdfDictionary dictionary || !reader.TryKeyword("stream") ||
            dictionary.Entries.GetValueOrDefault("Subtype") is not PdfName { Value: "Image" } ||
            !dictionary.Entries.ContainsKey("Interpolate"))
            return body;
        dictionary.Entries.Remove("Interpolate");
        // The stream keyword and its data stay byte for byte; /Length is unchanged.
        return [.. PdfValueWriter.Serialize(dictionary), .. Encoding.ASCII.GetBytes("\nstream"), .. body.AsSpan(reader.Position)];
    }
}
