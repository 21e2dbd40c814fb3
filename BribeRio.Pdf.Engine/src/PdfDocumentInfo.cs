/*
 * Holds a document's information entries as typed properties plus a dictionary for every other
 * entry, reads them from an imported document and clones them. Text entries are never null because
 * each setter turns null into an empty string, while both dates are nullable. Read walks the
 * source's information dictionary, keeps only string values, routes standard keys to fields and
 * passes the rest through KeyFromName into CustomInfo. TextKeys, DateKeys, Text and Date let
 * callers loop over the standard entries by PDF key.
 */
using System.Collections.Generic;
using System.Text;
using BribeRio.Pdf.Engine.Internals;
using BribeRio.Pdf.Engine.Reading;
using static BribeRio.Pdf.Engine.Reading.PdfTextEncoding;

namespace BribeRio.Pdf.Engine;

/// <summary>The mutable standard information dictionary of the document catalogue.</summary>
public sealed class PdfDocumentInfo
{
    /// <summary>
    /// Default Producer of a new instance; Read clears it so that a source without a Producer entry
    /// reads as empty.
    /// </summary>
    internal const string EngineProducer = "BribeRio.Pdf.Engine";

    /// <summary>Gets every valid document-information dictionary entry by its exact PDF key.</summary>
    public Dictionary<string, string> CustomInfo { get; } = new(StringComparer.Ordinal);

    internal static readonly string[] TextKeys =
    {
        "Title", "Author", "Subject", "Keywords", "Creator", "Producer",
    };

    internal static readonly string[] DateKeys = { "CreationDate", "ModDate" };

    public string Title
    {
        get => title;
        set => title = value ?? "";
    }

    public string Author
    {
        get => author;
        set => author = value ?? "";
    }

    public string Subject
    {
        get => subject;
        set => subject = value ?? "";
    }

    public string Keywords
    {
        get => keywords;
        set => keywords = value ?? "";
    }

    public string Creator
    {
        get => creator;
        set => creator = value ?? "";
    }

    public string Producer
    {
        get => producer;
        set => producer = value ?? "";
    }

    public DateTimeOffset? CreationDate { get; set; }

    public DateTimeOffset? ModificationDate { get; set; }

    private string title = "";
    private string author = "";
    private string subject = "";
    private string keywords = "";
    private string creator = "";
    private string producer = EngineProducer;

    internal string Text(string key) => key switch
    {
        "Title" => Title,
        "Author" => Author,
        "Subject" => Subject,
        "Keywords" => Keywords,
        "Creator" => Creator,
        "Producer" => Producer,
        _ => throw new ArgumentOutOfRangeException(nameof(key)),
    };

    /// <summary>
    /// Any key other than CreationDate yields ModificationDate, so callers must pass only a
    /// DateKeys entry.
    /// </summary>
    internal DateTimeOffset? Date(string key) =>
        key == "CreationDate" ? CreationDate : ModificationDate;

    internal PdfDocumentInfo Clone()
    {
        // Fields are set directly, bypassing the setters, and the copy gets its own CustomInfo
        // dictionary, so edits to the copy leave the original unchanged.
        PdfDocumentInfo result = new()
        {
            title = title,
            author = author,
            subject = subject,
            keywords = keywords,
            creator = creator,
            producer = producer,
            CreationDate = CreationDate,
            ModificationDate = ModificationDate,
        };
        foreach ((string key, string value) in CustomInfo)
            result.CustomInfo[key] = value;
        return result;
    }

    /// <summary>
    /// Trapped counts as reserved because Read drops it rather than storing it in CustomInfo.
    /// </summary>
    internal static bool IsReservedKey(string key) =>
        TextKeys.Contains(key) || DateKeys.Contains(key) || key == "Trapped";

    internal static PdfDocumentInfo Read(ImportedPdfDocument source)
    {
        // Producer starts empty instead of holding the engine name, so the result mirrors the
        // source.
        PdfDocumentInfo result = new() { producer = "" };
        PdfFileReader reader = source.Reader;
        foreach ((string name, PdfValue value) in source.Info().Entries)
        {
            // Entries whose resolved value is not a string are skipped entirely.
            if (reader.Resolve(value) is not PdfString text) continue;
            string decoded = Decode(text);
            switch (name)
            {
                case "Trapped":
                    break;
                case "Title": result.title = decoded; break;
                case "Author": result.author = decoded; break;
                case "Subject": result.subject = decoded; break;
                case "Keywords": result.keywords = decoded; break;
                case "Creator": result.creator = decoded; break;
                case "Producer": result.producer = decoded; break;
                case "CreationDate": result.CreationDate = PdfDate.Parse(decoded); break;
                case "ModDate": result.ModificationDate = PdfDate.Parse(decoded); break;
                default: result.CustomInfo[KeyFromName(name)] = decoded; break;
            }
        }
        return result;
    }

    /// <summary>
    /// Each name character becomes one byte, and the bytes are decoded as strict UTF-8. For
    /// example, the two characters U+00C3 U+00A9 become the bytes C3 A9 and so decode to é. If the
    /// bytes are not valid UTF-8, the name is returned unchanged.
    /// </summary>
    internal static string KeyFromName(string name)
    {
        byte[] utf8 = Encoding.Latin1.GetBytes(name);
        try
        {
            return new UTF8Encoding(false, true).GetString(utf8);
        }
        catch (DecoderFallbackException)
        {
            return name;
        }
    }

    /// <summary>
    /// Reverses KeyFromName: each UTF-8 byte of the key becomes one character, so é turns back into
    /// U+00C3 U+00A9.
    /// </summary>
    internal static string NameFromKey(string key) =>
        Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(key));
}
