/*
 * Keeps the display and system from idling by calling SetThreadExecutionState with the display and
 * system flags, on a repeating timer that ClaimScreen starts.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace VirtualPuck.Utils
{
    public class SystemPowerManagerProxy : ISystemPowerManagerProxy
    {
        [Flags]
        public enum EXECUTION_STATE : int
        {
            ES_CONTINUOUS        = 0,
            ES_DISPLAY_REQUIRED  = 1,
            ES_SYSTEM_REQUIRED   = 2
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// Each call starts a separate timer, and the first claim fires 30 seconds after the call
        /// rather than at once.
        /// </summary>
        public void ClaimScreen()
        {
            // New timer for 30-second intervals
            Timer keepScreenAwake = new Timer(30000.0);
            // Function that ticks every 30 seconds
            keepScreenAwake.Elapsed += new ElapsedEventHandler(DoClaiming);
            keepScreenAwake.Enabled = true;
        }

        // Overwrite the screen and sleep execution state.
        private void DoClaiming(object sender, ElapsedEventArgs e)
        {
            // These flags reset the idle timers only once per call, which is why the call repeats
            // on every tick.
            SetThreadExecutionState(EXECUTION_STATE.ES_DISPLAY_REQUIRED | EXECUTION_STATE.ES_SYSTEM_REQUIRED);
        }
    }
}
