/*
 * Extension methods that add one extended style bit to a WPF window through Win32. Each reads the
 * current extended style, ORs in the bit and writes it back, so other bits survive and a repeated
 * call changes nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace VirtualPuck.Utils
{
    public static class WindowTransparencyHelper
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        public static void MakeTransparent(this Window wnd)
        {
            // Get the window handle
            var wndHelper = new WindowInteropHelper(wnd);

            // The handle is zero until the window's native source exists, so call this only once
            // that source has been created.
            int exStyle = GetWindowLong(wndHelper.Handle, GWL_EXSTYLE);
            SetWindowLong(wndHelper.Handle, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT);
        }

        public static void MakeToolWindow(this Window wnd)
        {
            // Get the window handle
            var wndHelper = new WindowInteropHelper(wnd);

            int exStyle = GetWindowLong(wndHelper.Handle, GWL_EXSTYLE);
            SetWindowLong(wndHelper.Handle, GWL_EXSTYLE, exStyle | WS_EX_TOOLWINDOW);
        }
    }
}
