/*
 * Contract for enabling or disabling the VirtualPuck audio device and restoring the user's device,
 * each taking an optional timeout that defaults to 0.
 */
namespace VirtualPuck.Streaming
{
    public interface IAudioDeviceManager
    {
        void EnableVirtualPuckDevice(int timeout = 0);
        void DisableVirtualPuckDevice(int timeout = 0);
        void TryRestoreUserDevice(int timeout = 0);
    }
}
