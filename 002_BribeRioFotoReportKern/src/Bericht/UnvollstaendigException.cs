using System;

namespace BribeRio.FotoReport.Kern.Bericht;

/// <summary>
/// Derives from InvalidOperationException, so handlers catching that type catch this too.
/// </summary>
public sealed class UnvollstaendigException : InvalidOperationException
{
    public BribeRio.FotoReport.Kern.Pruefung.Pruefergebnis Ergebnis { get; }
}
