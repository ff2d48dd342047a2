/*
 * Scheduling contract: RunAfterMillis takes a delay in milliseconds, an IThreadWorker and an
 * action, and returns an ICancellable handle.
 */
using System;


namespace VirtualPuck.Utils
{
    public interface IScheduledAction : ICancellable
    {
        void Start();
    }


    public interface IScheduler
    {
        ICancellable RunAfterMillis(int millis, IThreadWorker threadWorker, Action action);
    }
}
