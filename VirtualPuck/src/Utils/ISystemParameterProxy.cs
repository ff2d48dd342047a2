/*
 * Exposes primary screen size, work area and screen-saver state as settable properties, so values
 * can be read or substituted.
 */
using System.Windows;

namespace VirtualPuck.Utils
{
    public interface ISystemParameterProxy
    {
        double PrimaryScreenHeight { get; set; }
        double PrimaryScreenWidth { get; set; }
        Rect WorkArea { get; set; }
        bool IsScreenSaverRunning { get; set; }
    }
}
