/*
 * Exposes primary-screen size, work area and screensaver state behind an interface, reading WPF
 * SystemParameters and a Win32 SystemParametersInfo query. Each getter reads live values, and each
 * setter discards its value.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace VirtualPuck.Utils
{
    public class SystemParameterProxy : ISystemParameterProxy
    {
        private const int SPI_GETSCREENSAVERRUNNING = 114;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool SystemParametersInfo(int uAction, int uParam, ref bool lpvParam, int flags);

        public double PrimaryScreenWidth
        {
            get { return SystemParameters.PrimaryScreenWidth; }
            set { }
        }

        public double PrimaryScreenHeight
        {
            get { return SystemParameters.PrimaryScreenHeight; }
            set { }
        }

        public Rect WorkArea
        {
            get { return SystemParameters.WorkArea; }
            set { }
        }

        public bool IsScreenSaverRunning
        {
            get
            {
                bool running = false;
                // The call's return value is ignored, so a failed query reports false.
                SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0);
                return running;
            }
            set { }
        }
    }
}
