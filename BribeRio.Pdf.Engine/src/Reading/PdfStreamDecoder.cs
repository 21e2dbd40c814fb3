using BribeRio.Pdf.Engine.Reading.Filters;

namespace BribeRio.Pdf.Engine.Reading;

/// <summary>
/// Runs a stream's data through its /Filter chain with the matching /DecodeParms. Every step is
/// bounded by the byte limit; corrupt data throws InvalidDataException, and image codecs
/// (DCT, JPX, CCITT, JBIG2) and LZW throw NotSupportedException.
/// </summary>
internal static class PdfStreamDecoder
{
    /// <summary>A longer chain is refused rather than run.</summary>
    private const int MaximumFilters = 16;

    internal static byte[] Decode(PdfStream stream, Func<PdfValue, PdfValue> resolve, int limit)
    {
        PdfValue filterValue = stream.Dictionary.Entries.TryGetValue("Filter", out PdfValue? f) ? resolve(f) : PdfNull.Instance;
        PdfValue parameterValue = stream.Dictionary.Entries.TryGetValue("DecodeParms", out PdfValue? p) ? resolve(p) : PdfNull.Instance;
        List<PdfValue> filters = filterValue switch
        {
            PdfNull => [],
            PdfName => [filterValue],
            PdfArray array => array.Items,
            _ => throw new InvalidDataException("PDF stream Filter must be a name or an array."),
        };
        if (filters.Count > MaximumFilters) throw new InvalidDataException("PDF stream has too many filters.");
        byte[] data = stream.Data;
        if (data.Length > limit && filters.Count == 0) throw new InvalidDataException("PDF stream exceeds the configured byte limit.");
        for (int i = 0; i < filters.Count; i++)
        {
            if (resolve(filters[i]) is not PdfName name) throw new InvalidDataException("PDF stream filter must be a name.");
            // DecodeParms is one dictionary for a single filter, or an array parallel to Filter.
            PdfValue parameters = parameterValue is PdfArray list
                ? i < list.Items.Count ? resolve(list.Items[i]) : PdfNull.Instance
                : filterValue is PdfArray && i > 0 ? PdfNull.Instance : parameterValue;
            PdfDictionary? dictionary = parameters as PdfDictionary;
            int Integer(string key, int fallback)
            {
                if (dictionary is null || !dictionary.Entries.TryGetValue(key, out PdfValue? value)) return fallback;
                return resolve(value) is PdfNumber { Value: var number } && number == Math.Floor(number) &&
                    number is >= int.MinValue and <= int.MaxValue
                    ? (int)number : throw new InvalidDataException($"PDF decode parameter {key} must be an integer.");
            }
            data = name.Value switch
            {
                "FlateDecode" or "Fl" => PdfPredictors.Decode(PdfLosslessFilters.Flate(data, limit), Integer, limit),
                "ASCIIHexDecode" or "AHx" => PdfLosslessFilters.AsciiHex(data, limit),
                "ASCII85Decode" or "A85" => PdfLosslessFilters.Ascii85(data, limit),
                "RunLengthDecode" or "RL" => PdfLosslessFilters.RunLength(data, limit),
                _ => throw new NotSupportedException($"PDF stream filter /{name.Value} is not supported."),
            };
        }
        return filters.Count == 0 ? (byte[])data.Clone() : data;
    }
}
