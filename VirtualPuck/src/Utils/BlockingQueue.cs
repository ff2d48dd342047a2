/*
 * Thread-safe FIFO queue backed by a list, whose Dequeue blocks until an item is present. A
 * manual-reset event stays signalled while the queue is non-empty, and all list access happens
 * under one lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
namespace VirtualPuck.Utils
{
    public class BlockingQueue<T> : IDisposable {
        private readonly List<T> queue = new List<T>();
        private readonly EventWaitHandle wait = new ManualResetEvent(false);
        private readonly object lockObject = new object();
        private bool disposedValue;

        public void Enqueue(T item) {
            // Set inside the lock, so a Dequeue that empties the queue cannot reset the event
            // after this item's Set.
            lock (lockObject) {
                queue.Add(item);
                wait.Set();
            }
        }

        public void Prepend(T item)
        {
            lock (lockObject)
            {
                // A prepended item is returned by the next Dequeue, ahead of everything already
                // queued.
                queue.Insert(0, item);
                wait.Set();
            }
        }

        public T Dequeue() {
            // Waking does not guarantee an item. Another consumer may have taken it, or Close may
            // have set the event, and then default(T) is returned.
            wait.WaitOne();
            {
                T t = default(T);

                lock (lockObject) {
                    if (queue.Count > 0) {
                        t = queue[0];
                        queue.RemoveAt(0);
                    }
                    // The consumer that empties the list resets the event. For example, with [a]
                    // queued, one Dequeue returns a and resets, so the next Dequeue blocks.
                    if (queue.Count < 1) {
                        wait.Reset();
                    }
                    return t;
                }
            }
        }

        public int Count() {
            lock (lockObject) {
                return queue.Count;
            }
        }

        /// <summary>
        /// Clear leaves the event set, so the next Dequeue returns default(T) at once and only then
        /// resets the event.
        /// </summary>
        public void Clear() {
            lock (lockObject) {
                queue.Clear();
            }
        }

        /// <summary>
        /// Wakes the current waiters only once. The first of them to find the list empty resets the
        /// event, so Dequeue calls made later block again.
        /// </summary>
        public void Close() {
            wait.Set();
        }

        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    wait.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }
    }
}
