using VirtualPuck.Application.Data;

namespace VirtualPuck.Application
{
    /// <summary>
    /// Used to monitor events that the system level that are relevant to VirtualPuck
    /// </summary>
    public interface ISystemMonitor
    {
        /// <summary>
        /// Call Initialize before relying on the events below; Shutdown is its counterpart.
        /// </summary>
        void Initialize();
        void Shutdown();

        /// <summary>
        /// Raised when the system goes to sleep.
        /// </summary>
        event System.Action Sleep;

        /// <summary>
        /// Occurs when the network becomes unavailable.
        /// </summary>
        event System.Action NetworkUnavailable;

        /// <summary>
        /// Carries the new LocalScreenInfo. GetScreenInfo returns the same type on demand.
        /// </summary>
        event System.Action<LocalScreenInfo> ScreenInfoChanged;

        /// <summary>
        /// Event that occurs when the screensaver on Windows has activated. This is very important
        /// because if VirtualPuck is sharing at this point, there is no way for the user to stop it
        /// and things get very confusing, so VirtualPuck needs to stop sharing.
        /// </summary>
        event System.Action ScreenSaverActivated;

        /// <summary>
        /// Occurs when the screensaver is deactivated. At this point, the size of the streaming
        /// window needs to be adjusted
        /// </summary>
        event System.Action ScreenSaverDeactivated;

        /// <summary>
        /// Occurs when the session is switched.  This is when the computer is locked
        /// and perhaps when a different user has logged on but not sure of which.  It seems like we should stop
        /// sharing at this point because if the user switched to a desktop where VirtualPuck isn't installed
        /// VirtualPuck will be in an odd state.
        /// </summary>
        event System.Action SessionSwitched;

        /// <summary>
        /// Lets callers read the screen layout without waiting for ScreenInfoChanged.
        /// </summary>
        LocalScreenInfo GetScreenInfo();
    }
}
