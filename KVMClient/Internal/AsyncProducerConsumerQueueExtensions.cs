using Nito.AsyncEx;

namespace KVMClient.Internal
{
    /// <summary>
    /// The monitors dispose their queues; AsyncEx 5's queue holds nothing to release, so disposing
    /// it only closes it to further items.
    /// </summary>
    internal static class AsyncProducerConsumerQueueExtensions
    {
        public static void Dispose<T>(this AsyncProducerConsumerQueue<T> queue)
        {
            queue.CompleteAdding();
        }
    }
}
