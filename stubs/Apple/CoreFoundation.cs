// Stand-in for Apple's CoreFoundation DispatchQueue (Grand Central Dispatch): a serial queue, one
// thread of its own that runs what it is given in order, off the caller's thread.
using System.Collections.Concurrent;

namespace CoreFoundation;

public sealed class DispatchQueue
{
    private readonly BlockingCollection<Action> _work = new();

    public DispatchQueue(string label)
    {
        new Thread(() => { foreach (var action in _work.GetConsumingEnumerable()) action(); })
        { Name = label, IsBackground = true }.Start();
    }

    /// <summary>Queues the action and returns at once.</summary>
    public void DispatchAsync(Action action) => _work.Add(action);
}
