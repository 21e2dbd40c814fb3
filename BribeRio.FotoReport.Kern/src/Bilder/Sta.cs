/*
 * Runs image work on a single background STA thread that starts lazily on first use. Jobs are
 * queued in a blocking collection and run one at a time in the order they were added. RunAsync
 * wraps each job so that its result, exception or cancellation reaches the caller through a
 * TaskCompletionSource. Run blocks until the job is done, or runs it directly if the caller is
 * already on an STA thread.
 */
using System.Collections.Concurrent;

namespace BribeRio.FotoReport.Kern.Bilder;

/// <summary>
/// Ein einzelner STA-Hintergrundfaden, auf dem Bildarbeiten der Reihe nach laufen.
/// </summary>
public static class Sta
{
    private static readonly BlockingCollection<Action> Auftraege = new();
    private static readonly Lazy<Thread> Werkstatt = new(() =>
    {
        var t = new Thread(() => { foreach (var a in Auftraege.GetConsumingEnumerable()) a(); })
            { IsBackground = true, Name = "FotoReport-Bildwerkstatt", Priority = ThreadPriority.BelowNormal };
        // The apartment state must be set before Start.
        t.SetApartmentState(ApartmentState.STA); t.Start();
        return t;
    });

    /// <summary>Führt die Arbeit auf einem STA-Faden aus und liefert ihr Ergebnis oder ihre Ausnahme.</summary>
    public static T Run<T>(Func<T> arbeit)
    {
        // Schon auf einem STA-Faden: direkt ausführen.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) return arbeit();
        // Blocks until the queued job finishes; GetResult rethrows the job's own exception, not an
        // AggregateException.
        return RunAsync<T>(arbeit).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Wraps the action with a dummy result of 0 to reuse the generic path.
    /// </summary>
    public static void Run(Action arbeit) => Run(() => { arbeit(); return 0; });

    public static Task RunAsync(Action arbeit, CancellationToken abbruch = default)
        => RunAsync(() => { arbeit(); return 0; }, abbruch);

    public static Task<T> RunAsync<T>(Func<T> arbeit, CancellationToken abbruch = default)
    {
        // Continuations run elsewhere, so awaiting code does not occupy the workshop thread and
        // stall the queue.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Reading Value starts the thread before the first job is queued.
        _ = Werkstatt.Value;
        Auftraege.Add(() =>
        {
            // Cancellation is checked only when the job is dequeued; a job that is already running
            // is not interrupted.
            if (abbruch.IsCancellationRequested) { tcs.TrySetCanceled(abbruch); return; }
            try { tcs.TrySetResult(arbeit()); }
            catch (OperationCanceledException e) { tcs.TrySetCanceled(e.CancellationToken); }
            catch (Exception e) { tcs.TrySetException(e); }
        });
        return tcs.Task;
    }
}
