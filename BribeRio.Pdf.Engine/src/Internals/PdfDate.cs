/*
 * Converts between DateTimeOffset values and PDF date strings. Format always writes every field
 * plus a zone, while Parse also accepts the shorter forms that Format never emits, so a written
 * date reads back with the same instant and offset.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace BribeRio.Pdf.Engine.Internals;

/// <summary>PDF dates, D:YYYYMMDDHHmmSSOHH'mm'.</summary>
internal static partial class PdfDate
{
    internal static string Format(DateTimeOffset date)
    {
        TimeSpan offset = date.Offset;
        // A zero offset is written as Z. Any other offset gets one sign followed by unsigned hours
        // and minutes, so -03:30 gives -03'30'.
        string zone = offset == TimeSpan.Zero ? "Z" :
            $"{(offset < TimeSpan.Zero ? '-' : '+')}{Math.Abs(offset.Hours):00}'{Math.Abs(offset.Minutes):00}'";
        return "D:" + date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + zone;
    }

    /// <summary>
    /// Lenient: the D: prefix, every field after the year, and the apostrophes are optional.
    /// Without a zone the date counts as UTC. Anything unreadable gives null.
    /// </summary>
    internal static DateTimeOffset? Parse(string text)
    {
        Match match = Pattern().Match(text.Trim());
        if (!match.Success) return null;
        int Field(string name, int fallback) =>
            match.Groups[name].Success ? int.Parse(match.Groups[name].Value, CultureInfo.InvariantCulture) : fallback;
        try
        {
            TimeSpan offset = TimeSpan.Zero;
            // With Z, z or no zone at all, the offset stays zero, and any digits after Z are
            // matched but ignored.
            if (match.Groups["sign"].Value is "+" or "-")
            {
                offset = new TimeSpan(Field("oh", 0), Field("om", 0), 0);
                if (match.Groups["sign"].Value == "-") offset = -offset;
            }
            // Out-of-range fields, such as month 13 or an offset over 14 hours, make the
            // constructor throw an ArgumentException, which is turned into null.
            return new DateTimeOffset(Field("year", 0), Field("month", 1), Field("day", 1),
                Field("hour", 0), Field("minute", 0), Field("second", 0), offset);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    [GeneratedRegex(@"^(?:D:)?(?<year>\d{4})(?<month>\d{2})?(?<day>\d{2})?(?<hour>\d{2})?(?<minute>\d{2})?(?<second>\d{2})?(?:(?<sign>[Zz+\-])(?:(?<oh>\d{2})'?(?:(?<om>\d{2})'?)?)?)?$")]
    private static partial Regex Pattern();
}
