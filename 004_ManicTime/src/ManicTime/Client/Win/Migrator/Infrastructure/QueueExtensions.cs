/*
 * Lazily removes up to count items from the front of a queue and stops early once the queue is
 * empty. Items leave the queue only as the result is enumerated, and a count of zero or less
 * yields nothing.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        public static IEnumerable<T> DequeueRange<T>(
            this Queue<T> queue, int count)
        {
            int start = 0;
            while (queue.Count > 0 && start < count)
            {
                yield return queue.Dequeue();
                start++;
            }
        }

        public static IEnumerable<T> DequeueRange<T>(
            this ConcurrentQueue<T> queue, int count)
        {
            int start = 0;
            while (start < count)
            {
                // A failed TryDequeue means the queue was empty at that moment, so the loop stops
                // even if other threads add items later.
                if (queue.TryDequeue(out var value))
                {
                    yield return value;
                    start++;
                }
                else
                    break;
            }
        }
    }
}
