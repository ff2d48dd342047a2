/*
 * Minimal contract for anything that can be stopped through a single Cancel call.
 */
namespace VirtualPuck.Utils
{
    public interface ICancellable
    {
        void Cancel();
    }
}
