using System;
using VirtualPuck.Application.Data;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public interface ISharingModule
    {
        void Initialize();
        
        /// <summary>
        /// Informs the controller that sharing status has changed.
        /// </summary>
        event Action<int[]> SharingStatusChanged;
        event Action DontShowFinishedSharingPopup;
        event Action<bool> RemindFinishedSharing;

        void StartSharingToScreen(int screen);
        void StopSharingToScreen(int screen);
        /// <summary>
        /// The screen count, offset and shared-screen indices all arrive together in one call.
        /// </summary>
        void UpdateScreenStatus(int numberOfScreens, int screenOffset, int[] sharingToScreens);
        /// <summary>
        /// Video and mouse traffic use separate ports; mouseUdpPort carries the mouse stream.
        /// </summary>
        void StartStreamingToPort(int videoPort, int mouseUdpPort, StreamingMode mode);
        void StopStreaming();
        void StopAllSharing();
        void DismissFinishedSharingReminder(bool flag);
        void SetStreamSizeFromScreenInfo(LocalScreenInfo screenInfo);
    }

    /// <summary>The module's own side of the worker pattern: the same members as ISharingModule.</summary>
    public interface ISharingModuleInterface : ISharingModule
    {
    }
}
