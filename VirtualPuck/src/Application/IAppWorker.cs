/*
 * Thread worker with Start, and Stop taking a 2000 ms default timeout.
 */
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public interface IAppWorker : IThreadWorker
    {
        void Start();

        void Stop(int timeoutMillis = 2000);
    }
}
