/*
 * Exception for an incomplete report that keeps the check result and lists every gap's full text
 * in its message.
 */
using System;

namespace BribeRio.FotoReport.Kern.Bericht;

public sealed class UnvollstaendigException : InvalidOperationException
{
    /// <summary>
    /// Gap texts are joined with "; ", so gaps "A" and "B" end the message with "A; B".
    /// </summary>
    public UnvollstaendigException(BribeRio.FotoReport.Kern.Pruefung.Pruefergebnis ergebnis)
        : base("Der Bericht ist unvollständig: " + string.Join("; ", ergebnis.Luecken.Select(l => l.Volltext)))
        => Ergebnis = ergebnis;

    public BribeRio.FotoReport.Kern.Pruefung.Pruefergebnis Ergebnis { get; }
}
