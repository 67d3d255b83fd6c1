namespace Solnerel.Device
{
    /// <summary>
    /// Marks a queued value that <see cref="ReactiveQueueBase{TPriority, TEntry}"/> dequeues together with
    /// the other entries of its priority (packed into the entry's Values).
    /// </summary>
    public interface ICombinableEntry
    {
    }
}
