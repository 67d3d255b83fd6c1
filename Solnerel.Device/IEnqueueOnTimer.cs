namespace Solnerel.Device
{
    /// <summary>
    /// Marks an event that <see cref="ReactiveQueueBase{TPriority, TEntry}"/> holds back in its delayed
    /// buffer for its priority's delay before it can be dequeued.
    /// </summary>
    public interface IEnqueueOnTimer
    {
    }
}
