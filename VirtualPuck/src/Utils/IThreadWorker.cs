/*
 * Hands an action to Do; the implementation decides where and when it runs.
 */
using System;

namespace VirtualPuck.Utils
{
    public interface IThreadWorker
    {
        void Do(Action action);
    }
}
