/*
 * Re-exposes system power, display, session-switch and network-availability notifications as plain
 * Action events that carry only the mode, reason or availability flag. Initialize subscribes to
 * the static system sources and Shutdown removes those subscriptions. Until Shutdown runs, the
 * static sources keep this instance alive.
 */
using System;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace VirtualPuck.Utils
{
    public class SystemEventProxy : ISystemEventProxy
    {
        public event Action<PowerModes> PowerModeChanged;
        public event Action<bool> NetworkAvailabilityChanged;
        public event Action DisplaySettingsChanged;
        public event Action<SessionSwitchReason> SessionSwitched;

        /// <summary>
        /// Calling this twice subscribes twice, and each notification is then forwarded twice until
        /// Shutdown has been called as often.
        /// </summary>
        public void Initialize()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
            SystemEvents.SessionSwitch += OnSessionSwitch;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public void Shutdown()
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            SystemEvents.SessionSwitch -= OnSessionSwitch;
            NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        }

        private void OnPowerModeChanged(object o, PowerModeChangedEventArgs e)
        {
            // When nothing is subscribed, the notification is dropped.
            if (PowerModeChanged != null) PowerModeChanged(e.Mode);
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            if (DisplaySettingsChanged != null) DisplaySettingsChanged();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (NetworkAvailabilityChanged != null) NetworkAvailabilityChanged(e.IsAvailable);
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (SessionSwitched != null) SessionSwitched(e.Reason);
        }
    }
}
