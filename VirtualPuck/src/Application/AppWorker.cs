/*
 * Runs queued actions one after another on a single background thread. Do adds an action to a
 * blocking queue from any thread. Run, on the worker thread, takes items in order and invokes them
 * until it reaches a terminal item or one with no action. Start must be called once before
 * anything runs, and Stop ends the loop through the same queue.
 */
using System;
using System.Threading;
using NLog;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    /**
     * A simple background "thread worker" that can execute any arbitrary sequence of actions, sequentially.
     */
    public class AppWorker : IAppWorker, IThreadWorker, IDisposable
    {
        private const string ForceStop = "FORCE STOP";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Thread thread;
        private readonly BlockingQueue<WorkItem> workQueue;

        private bool disposedValue;

        public AppWorker()
        {
            // As a background thread it does not keep the process alive if Stop is never called.
            thread = new Thread(Run) { IsBackground = true, Name = "VP App Worker" };
            workQueue = new BlockingQueue<WorkItem>();
        }

        public void Do(Action action)
        {
            workQueue.Enqueue(new WorkItem { Action = action });
        }

        public void Start()
        {
            thread.Start();
        }

        /// <summary>
        /// The terminal item goes to the back, so queued work still runs before the loop ends. When
        /// called from the worker itself it skips the join, which would deadlock.
        /// </summary>
        public void Stop(int timeoutMillis = 2000)
        {
            // A thread that was never started, or has already left its loop, is not alive, so Stop
            // then does nothing.
            if (thread.IsAlive)
            {
                workQueue.Enqueue(new WorkItem { Terminal = true });

                if (thread != Thread.CurrentThread)
                {
                    thread.Join(timeoutMillis);
                    if (thread.IsAlive)
                    {
                        Logger.Error("Inner thread didn't exit after{0} millis, forcing stop", timeoutMillis);
                        // The ForceStop state lets the catch in Run tell this abort apart from any
                        // other.
                        thread.Abort(ForceStop);
                    }
                }
            }
        }

        private void Run()
        {
            var work = workQueue.Dequeue();
            // An item whose Action is null ends the loop just as a terminal item does.
            while (!work.Terminal && work.Action != null)
            {
                try
                {
                    work.Action.Invoke();
                } catch (ThreadAbortException e)
                {
                    if (ForceStop.Equals(e.ExceptionState))
                    {
                        Logger.Debug("Forcibly stopped.");
                    }
                    else
                    {
                        Logger.ErrorException("Unexpected ThreadAbortException", e);
                    }
                } catch (Exception e)
                {
                    // Other exceptions are logged, and the loop goes on with the next item.
                    Logger.ErrorException("Unexpected error inside a work item", e);
                }
                work = workQueue.Dequeue();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    workQueue.Close();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class WorkItem
    {
        public bool Terminal;

        public Action Action { get; set; }
    }
}
