/*
 * Runs the shared ordering stress once for each of two BlockingQueue types from different
 * namespaces, passing its constructor, Enqueue and Dequeue with timeout as delegates.
 */
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// The two blocking queues of the 002 and 003 runtimes.
    /// </summary>
    public class BlockingQueueTests
    {
        [Fact]
        public void BlockingQueuesHandOverEveryItemInOrder()
        {
            QueueStress.ItemsArriveInOrder(() => new DALRORO.Utility.BlockingQueue<object>(), (queue, item) => queue.Enqueue(item), (queue, timeout) => queue.Dequeue(timeout));
            QueueStress.ItemsArriveInOrder(() => new DALRORO.Utility.SimpleHttpServer.Helpers.BlockingQueue<object>(), (queue, item) => queue.Enqueue(item), (queue, timeout) => queue.Dequeue(timeout));
        }
    }
}
