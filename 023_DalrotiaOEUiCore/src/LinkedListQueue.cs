/*
 * A double-ended queue over a linked list in which every operation holds one lock, so adding,
 * removing and counting from several threads do not interleave.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.UiCore {

    public class LinkedListQueue<T> {
        private readonly LinkedList<T> queue;
        private readonly object lockObject = new object();

        public LinkedListQueue() {
            this.queue = new LinkedList<T>();
        }

        public void EnqueueFirst(T item) {
            lock ( this.lockObject ) {
                this.queue.AddFirst( item );
            }
        }

        public void EnqueueLast(T item) {
            lock ( this.lockObject ) {
                this.queue.AddLast( item );
            }
        }
        
        /// <summary>
        /// On an empty queue RemoveFirst throws InvalidOperationException. Calling Any first does
        /// not guard against another thread emptying the queue between the two calls.
        /// </summary>
        public T DequeueFirst() {
            lock ( this.lockObject ) {
                var item = this.queue.First;
                this.queue.RemoveFirst();
                return item.Value;
            }
        }

        /// <summary>
        /// The same empty-queue rule as DequeueFirst applies at the tail.
        /// </summary>
        public T DequeueLast() {
            lock ( this.lockObject ) {
                var item = this.queue.Last;
                this.queue.RemoveLast();
                return item.Value;
            }
        }

        public bool Any() {
            lock ( this.lockObject ) {
                return this.queue.Any();
            }
        }

        public int Count() {
            lock ( this.lockObject ) {
                return this.queue.Count;
            }
        }
    }
}
