using System;
using System.Threading;
using Xunit;

namespace DALRORO.Tests
{
    /// <summary>
    /// Drives blocking queues from a producer thread while this thread takes the items.
    /// </summary>
    static class QueueStress
    {
        /// <summary>
        /// For two seconds, rounds of a new queue each: it hands over every item once and in order
        /// while it grows, as the consumer, woken by the first item, takes it.
        /// </summary>
        public static void ItemsArriveInOrder<T>(Func<T> create, Action<T, object> enqueue, Func<T, int, object> dequeue)
        {
            const int count = 64;
            object[] items = new object[count], taken = new object[count];
            for (int i = 0; i < count; i++)
                items[i] = i;
            T queue = default(T);
            int started = 0, filled = 0;
            Exception failure = null;
            bool stop = false;
            // The producer fills each new queue as soon as it sees it.
            Thread producer = new Thread(() =>
            {
                try
                {
                    for (int round = 1; !Volatile.Read(ref stop); )
                    {
                        if (Volatile.Read(ref started) != round)
                        {
                            Thread.Yield();
                            continue;
                        }
                        foreach (object item in items)
                            enqueue(queue, item);
                        Volatile.Write(ref filled, round++);
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            producer.Start();
            try
            {
                DateTime end = DateTime.UtcNow.AddSeconds(2);
                for (int round = 1; DateTime.UtcNow < end && failure == null; round++)
                {
                    queue = create();
                    Array.Clear(taken, 0, count);
                    Volatile.Write(ref started, round);
                    for (int i = 0; i < count && (i == 0 || taken[i - 1] != null); i++)
                        taken[i] = dequeue(queue, 5000);
                    while (Volatile.Read(ref filled) != round && failure == null)
                        Thread.Yield();
                    Assert.Equal(items, taken);
                }
            }
            finally
            {
                Volatile.Write(ref stop, true);
                producer.Join();
            }
            Assert.Null(failure);
        }
    }
}
