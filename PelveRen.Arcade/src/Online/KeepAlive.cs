namespace PelveRen.Arcade.Online;

/// <summary>
/// A beat on a timer: one task watching the clock until it's disposed, which skips a beat whenever
/// something else has announced itself recently enough.
/// </summary>
public sealed class KeepAlive : IDisposable
{
    private readonly CancellationTokenSource _stop = new();

    /// <summary>
    /// The task is started and left running until Dispose; nothing waits on it.
    /// </summary>
    public KeepAlive(TimeSpan every, Func<Task> beat) => _ = Run(every, beat);

    /// <summary>For everything that already announces itself, so the beat doesn't have to.</summary>
    public void Touch() => Interlocked.Exchange(ref _touched, Environment.TickCount64);

    /// <summary>
    /// Starting at construction time means the first check is always skipped. With a 10 s period,
    /// the first beat comes at about 20 s.
    /// </summary>
    private long _touched = Environment.TickCount64;

    private async Task Run(TimeSpan every, Func<Task> beat)
    {
        while (!_stop.IsCancellationRequested)
        {
            try { await Task.Delay(every, _stop.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }

            // Something else announced itself recently enough.
            if (Environment.TickCount64 - Interlocked.Read(ref _touched) < every.TotalMilliseconds * 1.5)
                continue;

            try { await beat().ConfigureAwait(false); }
            catch (Exception) { /* one that reaches nowhere is the best it gets, and the next one tries again */ }
        }
    }

    /// <summary>
    /// Stops the loop at its next delay; a beat already under way isn't awaited.
    /// </summary>
    public void Dispose() => _stop.Cancel();
}
