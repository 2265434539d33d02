/*
 * A first-in, first-out queue over a List<T> in which every operation holds a lock. Besides
 * one-at-a-time dequeueing, callers can test, filter and drain it as a whole. Items leave in the
 * order they were enqueued, either one at a time through TryDequeue or all at once through
 * DequeueAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.WinCore
{
    public class ListQueue<T>
    {
        private readonly List<T> queue;

        /// <summary>
        /// The lock is static, so every ListQueue of the same T shares one lock rather than each
        /// instance having its own.
        /// </summary>
        private static readonly object LockObject = new object();

        public ListQueue()
        {
            queue = new List<T>();
        }

        public int Count
        {
            get
            {
                lock (LockObject)
                {
                    return queue.Count;
                }
            }
        }

        public bool Any(Func<T, bool> predicate)
        {
            lock (LockObject)
            {
               // The predicate runs while the lock is held.
               return queue.Any(predicate);
            }
        }

        /// <returns>True if a value was dequeued, false if the queue is empty</returns>
        public bool TryDequeue(out T item)
        {
            item = default(T);
            lock (LockObject)
            {
                if (queue.Count == 0)
                {
                    return false;
                }

                // Remove deletes the first element equal to item, which is this first element, so
                // the next call sees the following item.
                item = queue.First();

                queue.Remove(item);

                return true;
            }
        }

        public void Enqueue(T value)
        {
            lock (LockObject)
            {
                queue.Add(value);
            }
        }

        public int RemoveAll(Predicate<T> predicate)
        {
            lock (LockObject)
            {
                return queue.RemoveAll(predicate);
            }
        }

        public List<T> DequeueAll()
        {
            lock (LockObject)
            {
                // The contents are copied before clearing, so the caller gets a snapshot in queue
                // order and the queue is left empty.
                List<T> items = new List<T>(queue);
                queue.Clear();
                return items;
            }
        }
    }
}
