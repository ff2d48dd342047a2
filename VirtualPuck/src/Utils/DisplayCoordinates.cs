/*
 * Reports the primary screen's size and work area in WPF device-independent units for one window.
 * Screen size comes straight from SystemParameters. The work area comes from Windows Forms in
 * device pixels and is multiplied by ScaleX or ScaleY, which are taken from the window's device
 * transform. Callers can then compare window positions and screen bounds in the same unit.
 */
using System.Windows;
using SysWinForms = System.Windows.Forms;

namespace VirtualPuck.Utils
{
    class DisplayCoordinates
    {
        private Window _window;
        /// <summary>
        /// 0 means not yet computed; a scale is cached once the window has a presentation source.
        /// </summary>
        private double _scaleX = 0;
        private double _scaleY = 0;

        public DisplayCoordinates(Window window)
        {
            _window = window;
        }

        public double ScaleX {
            get {
                // Example: at 150% scaling M11 is 1.5, so ScaleX is about 0.667 and a 2880-pixel
                // work-area width becomes 1920. With no presentation source yet (window not
                // shown), 1 is returned without caching, so the next read tries again.
                if (_scaleX == 0)
                {
                    PresentationSource presentationSource = PresentationSource.FromVisual(_window);
                    if (presentationSource != null) {
                        _scaleX = 1/ presentationSource.CompositionTarget.TransformToDevice.M11;
                    }
                    else {
                        return 1;
                    }
                }
                return _scaleX;
            } 
        }

        public double ScaleY
        {
            get {
                if (_scaleY == 0)
                {
                    PresentationSource presentationSource = PresentationSource.FromVisual(_window);
                    if (presentationSource != null)
                    {
                        _scaleY = 1 / presentationSource.CompositionTarget.TransformToDevice.M22;
                    }
                    else {
                        return 1;
                    }
                }
                return _scaleY;
            }
        }

        public double ScreenWidth
        {
            get
            {
                return SystemParameters.PrimaryScreenWidth;
            }
        }

        public double ScreenHeight
        {
            get
            {
                return SystemParameters.PrimaryScreenHeight;
            }
        }

        /// <summary>
        /// In device pixels. Each read queries the primary screen anew, so the Workspace values
        /// follow work-area changes while the scales stay cached.
        /// </summary>
        public System.Drawing.Rectangle WorkingArea
        {
            get
            {
                return SysWinForms.Screen.PrimaryScreen.WorkingArea;
            }
        }

        public double WorkspaceWidth
        {
            get
            {
                return WorkingArea.Width * ScaleX;
            }
        }

        public double WorkspaceHeight
        {
            get
            {
                return WorkingArea.Height * ScaleY;
            }
        }

        public double WorkspaceTop
        {
            get
            {
                return WorkingArea.Top * ScaleY;
            }
        }

        public double WorkspaceRight
        {
            get
            {
                return WorkingArea.Right * ScaleX;
            }
        }

        public double WorkspaceBottom
        {
            get
            {
                return WorkingArea.Bottom * ScaleY;
            }
        }

        public double WorkspaceLeft
        {
            get
            {
                return WorkingArea.Left * ScaleX;
            }
        }
    }
}
