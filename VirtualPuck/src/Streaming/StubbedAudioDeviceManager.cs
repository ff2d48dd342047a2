/*
 * Implements IAudioDeviceManager with methods that do nothing, so calls to enable, disable or
 * restore a device have no effect.
 */
namespace VirtualPuck.Streaming
{
    public class StubbedAudioDeviceManager : IAudioDeviceManager
    {
        void IAudioDeviceManager.EnableVirtualPuckDevice(int timeout)
        {
        }

        void IAudioDeviceManager.DisableVirtualPuckDevice(int timeout)
        {
        }

        void IAudioDeviceManager.TryRestoreUserDevice(int timeout)
        {
        }
    }
}
