using Nito.AsyncEx;

namespace KVMClient.Internal
{
    /// <summary>
    /// The monitors were written against an AsyncEx queue that was disposable; the served AsyncEx 5
    /// queue holds nothing to release, so disposing it only closes it to further items.
    /// </summary>
    internal static class AsyncProducerConsumerQueueExtensions
    {
        public static void Dispose<T>(this AsyncProducerConsumerQueue<T> queue)
        {
            queue.CompleteAdding();
        }
    }
}
