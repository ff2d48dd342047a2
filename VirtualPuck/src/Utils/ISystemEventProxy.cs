/*
 * Exposes power-mode, network-availability, display-settings and session-switch notifications as
 * plain events, along with Initialize and Shutdown methods for an implementation.
 */
using Microsoft.Win32;
using System;

namespace VirtualPuck.Utils
{
    public interface ISystemEventProxy
    {
        event Action<PowerModes> PowerModeChanged;
        event Action<bool> NetworkAvailabilityChanged;
        event Action DisplaySettingsChanged;
        event Action<SessionSwitchReason> SessionSwitched;
        void Initialize();
        void Shutdown();
    }
}
