/*
 * Lets the user drag a window and snaps it to an edge of the primary screen's work area. The
 * window's mouse events call HandleMouseMove and HandleMouseUp. Once the cursor has moved past a
 * small threshold over this window, StartDrag shows a full-screen overlay and starts a 50 ms timer
 * that keeps picking an edge region from the window's position. On release, DropAndSnap turns the
 * window's location into a fraction along that edge, stores it with the region on the view model,
 * and moves the window flush against the edge. Timer callbacks and state changes are sent to the
 * UI thread through the MVVM Light dispatcher helper.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using VirtualPuck.Application;
using VirtualPuck.View;
using VirtualPuck.ViewModel;
using SysWinForms = System.Windows.Forms;
using SysDrawing = System.Drawing;

namespace VirtualPuck.Utils
{
    class DragHelper : IDisposable
    {
        /// <summary>
        /// The dead zone is a centered rectangle 30% of the screen's width and 30% of its height.
        /// On 1920x1080 it spans x 672 to 1248 and y 378 to 702; while the window's top-left corner
        /// is inside it, no region is chosen.
        /// </summary>
        const double DEAD_ZONE_WIDTH_RATIO = 0.30;
        const double DEAD_ZONE_HEIGHT = 0.30;

        /// <summary>
        /// Minimum cursor travel in screen pixels before a press counts as a drag. The
        /// straight-line distance must exceed it, so a move of (6, 8) gives exactly 10 and is not a
        /// drag.
        /// </summary>
        const double DRAG_THRESHOLD = 10;

        /// <summary>
        /// Raises Elapsed on a thread-pool thread every 50 ms while a drag runs; the handler
        /// marshals its work to the UI thread.
        /// </summary>
        private System.Timers.Timer snappingTimer = new System.Timers.Timer(50);

        private SmokeScreen overlay = new SmokeScreen();
        private DisplayCoordinates display;
        /// <summary>
        /// Read once at construction. When true, the dead zone and both diagonals are drawn on the
        /// overlay.
        /// </summary>
        private bool debugMode = RuntimeConfig.IsDebugMode();
        private bool dragStarted = false;
        private Window window;

        private PopupManagerService popupManager;
        private IMainViewModel mainViewModel;

        /// <summary>
        /// The window's size along its current edge at the last snap: width for Top and Bottom,
        /// height for Left and Right. It is null before the first snap, where the current size is
        /// used instead so the correction is zero.
        /// </summary>
        private double? anchorReferenceSize = null;

        /// <summary>
        /// Cursor position recorded at the first move seen with the left button held; null while no
        /// press is being tracked.
        /// </summary>
        private Point? mouseDownPoint = null;

        public DragHelper(Window subject, PopupManagerService popupManagerInstance, IMainViewModel mainViewModel, DisplayCoordinates displayCoordinatesHelper)
        {
            this.window = subject;
            this.popupManager = popupManagerInstance;
            this.display = displayCoordinatesHelper;
            this.mainViewModel = mainViewModel;
            this.snappingTimer.Elapsed += DragTimer_Elapsed;
        }

        /// <summary>
        /// A release after a started drag snaps the window. Otherwise StopDrag only clears the
        /// tracked press, the overlay and the cursor.
        /// </summary>
        public void HandleMouseUp()
        {
            if (DragStarted)
            {
                DropAndSnap();
            }
            else
            {

                StopDrag();
            }
        }

        public void HandleMouseMove()
        {
            // The start point is the cursor at the first move seen with the button down, not where
            // the press happened, so travel before that move is not counted.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                if (mouseDownPoint != null)
                {
                    var mousePoint = SysWinForms.Cursor.Position;
                    var point = new Point(mousePoint.X, mousePoint.Y);

                    // StartDrag runs once per drag; later moves past the threshold are ignored
                    // while DragStarted is true.
                    if (this.IsADrag(point, mouseDownPoint.Value) && !DragStarted)
                    {
                        this.StartDrag();

                    }
                }
                else {
                    var mousePoint = SysWinForms.Cursor.Position;
                    mouseDownPoint = new Point(mousePoint.X, mousePoint.Y);
                }

            }
            else if (mouseDownPoint != null)
            { 
                // The button is already up but a press is still tracked. This counts as a mouse-up
                // only if the cursor has travelled past the threshold; a shorter move leaves
                // mouseDownPoint set.
                var mousePoint = SysWinForms.Cursor.Position;
                var point = new Point(mousePoint.X, mousePoint.Y);
                if (this.IsADrag(point, mouseDownPoint.Value))
                {
                    this.HandleMouseUp();
                }

            }
        }

        /// <summary>
        /// Re-applies the snap from the window's current position. This also overwrites the
        /// starting position and region stored on the view model.
        /// </summary>
        public void Resnap() {
            SnapToEdgeAtCurrentLocation();
        }

        /// <summary>
        /// Reached from HandleMouseUp and from a timer tick that finds the button released. The
        /// check skips snapping once StopDrag has already cleared the flag.
        /// </summary>
        private void DropAndSnap()
        {
            if (DragStarted)
            {
                this.SnapToEdgeAtCurrentLocation();
            }
            this.StopDrag();
        }

        /// <summary>
        /// Resets all drag state in one UI-thread action: timer, overlay, flag, tracked press and
        /// cursor.
        /// </summary>
        private void StopDrag()
        {
            this.OnUIThread(() =>
            {
                this.snappingTimer.Stop();
                this.HideSmokeScreen();
                this.DragStarted = false;
                this.mouseDownPoint = null;
                this.RestoreCursor();
            });
        }

        /// <summary>
        /// Sequential layout so it marshals as the two 32-bit integers of a Win32 POINT, passed by
        /// value to WindowFromPoint.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
            public Win32Point(Int32 x, Int32 y) {
                this.X = x;
                this.Y = y;
            }
        };

        [DllImport("user32.dll")]
        static extern IntPtr WindowFromPoint(Win32Point pt);

        /// <summary>
        /// The drag begins only when the window under the cursor is this window itself. If another
        /// window is in front, nothing changes and mouseDownPoint stays set.
        /// </summary>
        private void StartDrag()
        {
            this.OnUIThread(() => {
                var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
                var winMousePoint = SysWinForms.Cursor.Position;
                var pt = new Win32Point(winMousePoint.X, winMousePoint.Y);
                var pointedWindow = WindowFromPoint(pt);
                if (pointedWindow == handle)
                {
                    // All state is set before DragMove, which takes over moving the window while
                    // the left button stays down.
                    DragStarted = true;
                    this.popupManager.CloseAndRemoveCurrentPopup(becauseClicked: false);
                    this.ShowSmokeScreen();
                    this.SetCursorToDrag();
                    this.snappingTimer.Start();
                    
                    window.DragMove();
                }
            });
        }

        /// <summary>
        /// The overlay covers the whole primary screen in DIPs. The window is made topmost after
        /// the overlay is shown so it is not hidden beneath it.
        /// </summary>
        private void ShowSmokeScreen()
        {
            overlay.Top = 0;
            overlay.Left = 0;
            overlay.Width = this.display.ScreenWidth;
            overlay.Height = this.display.ScreenHeight;
            overlay.Topmost = true;
            overlay.Show();
            window.Topmost = true;

        }

        /// <summary>
        /// Infers which side the work area is cut short on, testing left, top, right and bottom in
        /// that order. The first match wins, and None means the work area fills the screen.
        /// Example: a 40-unit bar on a 1080-high screen makes WorkspaceBottom 1040 &lt; 1080,
        /// giving Bottom.
        /// </summary>
        private Region GetLocationOfTaskbar()
        {
            if (this.display.WorkspaceLeft > 0)
            {
                return Region.Left;
            }
            if (this.display.WorkspaceTop > 0)
            {
                return Region.Top;
            }
            if (this.display.WorkspaceRight < this.display.ScreenWidth)
            {
                return Region.Right;
            }
            if (this.display.WorkspaceBottom < this.display.ScreenHeight)
            {
                return Region.Bottom;
            }
            return Region.None;
        }

        private void HideSmokeScreen()
        {
            overlay.Hide();
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread; otherwise it queues the action
        /// there without waiting.
        /// </summary>
        private void OnUIThread(Action action)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(action);
        }

        /// <summary>
        /// The region changes only while the button is held, and only once the window has left both
        /// the middle dead zone and the zone near its current edge. This hysteresis stops it
        /// flipping between edges near the diagonals. A tick that finds the button up ends the drag
        /// even if no mouse-up arrived.
        /// </summary>
        private void DragTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.OnUIThread(() =>
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    var currentRegion = this.DetermineCurrentRegion();
                    if (currentRegion != Region.None && !IsInCurrentSnapEdgeDeadZone()
                        && currentRegion != this.mainViewModel.CurrentRegion)
                    {
                        this.mainViewModel.CurrentRegion = currentRegion;
                    }
                }
                else
                {
                    this.DropAndSnap();
                }
            });
        }
           
        private void RestoreCursor()
        {
            this.OnUIThread(() =>
            {
                this.window.Cursor = Cursors.Arrow;
            });
        }

        private void SetCursorToDrag()
        {
            this.OnUIThread(() =>
            {
                this.window.Cursor = Cursors.SizeAll;
            });
        }

        /// <summary>
        /// True while the window is within one window size of its current edge. For Right and
        /// Bottom the test uses twice the size because Left and Top mark the window's far side.
        /// Example: with WorkspaceRight 1920 and width 100, Left &gt; 1720 means the window's right
        /// side is less than 100 from the edge.
        /// </summary>
        private bool IsInCurrentSnapEdgeDeadZone()
        {
            switch (this.mainViewModel.CurrentRegion)
            {
                case Region.Top:
                    return this.window.Top < this.display.WorkspaceTop + this.window.ActualHeight;
                case Region.Right:
                    return this.window.Left > this.display.WorkspaceRight - 2 * this.window.ActualWidth;
                case Region.Bottom:
                    return this.window.Top > this.display.WorkspaceBottom - 2 * this.window.ActualHeight;
                case Region.Left:
                    return this.window.Left < this.display.WorkspaceLeft + this.window.ActualWidth;
                default:
                    return false;
            }

            
        }

        /// <summary>
        /// position is the fraction (0 to 1) along the edge where the window's center should go.
        /// The region is set on the calling thread. The layout work runs on the UI thread after
        /// UpdateLayout, so ActualWidth and ActualHeight are current.
        /// </summary>
        public void SnapToEdge(Region region, double position)
        {
            this.mainViewModel.CurrentRegion = region;
            this.OnUIThread(() =>
            {
                window.UpdateLayout();

                // Half the change in size since the last snap. Subtracting it keeps the window's
                // leading side in place instead of re-centering it. Example: a window that shrank
                // from 200 to 100 wide gets 50, so its Left is center − 50 − 50, the same Left the
                // 200-wide window had.
                double relativeSizeDelta;
                if (this.mainViewModel.CurrentRegion == Region.Top || this.mainViewModel.CurrentRegion == Region.Bottom)
                {
                    relativeSizeDelta = 0.5 * ((anchorReferenceSize ?? window.ActualWidth) - window.ActualWidth);
                    anchorReferenceSize = window.ActualWidth;
                }
                else
                {
                    relativeSizeDelta = 0.5 * ((anchorReferenceSize ?? window.ActualHeight) - window.ActualHeight);
                    anchorReferenceSize = window.ActualHeight;
                }

                // Both coordinates are computed, and each region uses the one that runs along its
                // edge. Top and None share the default branch.
                double leftPixel = this.display.WorkspaceWidth * position - window.ActualWidth/2 - relativeSizeDelta + this.display.WorkspaceLeft;
                double topPixel = this.display.WorkspaceHeight * position - window.ActualHeight/2 - relativeSizeDelta + this.display.WorkspaceTop;

                switch (this.mainViewModel.CurrentRegion)
                {
                    case Region.Right:
                        window.Left = this.display.WorkspaceRight - window.Width;
                        window.Top = topPixel;
                        break;
                    case Region.Bottom:
                        window.Top = this.display.WorkspaceBottom - window.Height;
                        window.Left = leftPixel;
                        break;
                    case Region.Left:
                        window.Left = this.display.WorkspaceLeft;
                        window.Top = topPixel;
                        break;
                    default:
                        window.Top = this.display.WorkspaceTop;
                        window.Left = leftPixel;
                        break;
                }

                // Clamps the window into the work area; for example, position 0 would put half the
                // window past the left side, so Left is raised to WorkspaceLeft. The far-side
                // checks run last, so a window larger than the work area ends aligned to the
                // bottom or right.
                if (window.Top < this.display.WorkspaceTop)
                {
                    window.Top = this.display.WorkspaceTop;
                }
                if (window.Top + window.ActualHeight > this.display.WorkspaceBottom)
                {
                    window.Top = this.display.WorkspaceBottom - window.ActualHeight;
                }

                if (window.Left < this.display.WorkspaceLeft)
                {
                    window.Left = this.display.WorkspaceLeft;
                }
                if (window.Left + window.ActualWidth > this.display.WorkspaceRight)
                {
                    window.Left = this.display.WorkspaceRight - window.ActualWidth;
                }

            });
        }

        /// <summary>
        /// Converts the window's current Left or Top into the fraction SnapToEdge expects, adding
        /// the same size correction. Example: WorkspaceLeft 0, WorkspaceWidth 1920, Left 860, width
        /// 200 and no reference size give (860 + 100) / 1920 = 0.5.
        /// </summary>
        private void SnapToEdgeAtCurrentLocation() {
            window.UpdateLayout();
            double position;
            double absolutePosition;
            if (this.mainViewModel.CurrentRegion == Region.Top || this.mainViewModel.CurrentRegion == Region.Bottom)
            {
                // Step 1 fix relative centerpoint of window based on its original size
                var relativeSizeDelta = (0.5 * ((anchorReferenceSize ?? window.ActualWidth) - window.ActualWidth));

                // Step 2 convert current centerpoint to new position, including the relative fix
                absolutePosition = window.Left - this.display.WorkspaceLeft + window.ActualWidth / 2 + relativeSizeDelta;
                
                // Step 3 map position to relative percentage of the display
                position = absolutePosition / this.display.WorkspaceWidth;
                
                // Updating the reference here makes SnapToEdge's own correction zero, so the
                // window is not shifted twice.
                anchorReferenceSize = window.ActualWidth;
            }
            else
            {
                var relativeSizeDelta = (0.5 * ((anchorReferenceSize ?? window.ActualHeight) - window.ActualHeight));

                // Step 2 convert current centerpoint to new position
                absolutePosition = window.Top - this.display.WorkspaceTop + window.ActualHeight / 2 + relativeSizeDelta;
                // Step 3 map position to relative percentage of the display
                position = absolutePosition / this.display.WorkspaceHeight;
                
                anchorReferenceSize = window.ActualHeight;
            }

            // Replaces the view model's starting values on each drop and each Resnap.
            this.mainViewModel.ConnectedWindowStartingPosition = position;
            this.mainViewModel.ConnectedWindowStartingRegion = this.mainViewModel.CurrentRegion;

            this.SnapToEdge(this.mainViewModel.CurrentRegion, position);
        }

        /// <summary>
        /// Splits the screen along its two diagonals and tests the window's top-left corner, not
        /// its center.
        /// </summary>
        private Region DetermineCurrentRegion()
        {
            var windowTopLeftPt = new Point(window.Left, window.Top);
            if (this.IsInDeadZone(windowTopLeftPt))
            {
                return Region.None;
            }

            var topLeft = new Point(0, 0);
            var topRight = new Point(this.display.ScreenWidth, 0);
            var bottomLeft = new Point(0, this.display.ScreenHeight);
            var bottomRight = new Point(this.display.ScreenWidth, this.display.ScreenHeight);

            // lineIncline is y = (H/W)·x through the top-left corner; lineDecline is y = H −
            // (H/W)·x through the bottom-left corner.
            var lineIncline = this.CreateLine(topLeft, bottomRight);
            var lineDecline = this.CreateLine(bottomLeft, topRight);

            if (debugMode)
            {
                overlay.InclineLine.X1 = bottomLeft.X;
                overlay.InclineLine.Y1 = bottomLeft.Y;
                overlay.InclineLine.X2 = topRight.X;
                overlay.InclineLine.Y2 = topRight.Y;
                overlay.InclineLine.Visibility = Visibility.Visible;

                overlay.DeclineLine.X1 = topLeft.X;
                overlay.DeclineLine.Y1 = topLeft.Y;
                overlay.DeclineLine.X2 = bottomRight.X;
                overlay.DeclineLine.Y2 = bottomRight.Y;
                overlay.DeclineLine.Visibility = Visibility.Visible;
            }

            var isPointAboveIncline = this.IsPointAboveLine(windowTopLeftPt, lineIncline);
            var isPointAboveDecline = this.IsPointAboveLine(windowTopLeftPt, lineDecline);
            // Above lineDecline but not lineIncline is the left triangle, above both is Top, below
            // both is Bottom, and the rest is Right. Example on 1920x1080: at x 100 the lines sit
            // at y 56.25 and 1023.75, so (100, 500) is Left.
            if (isPointAboveDecline)
            {
                if (!isPointAboveIncline)
                {
                    return Region.Left;
                }
                else
                {
                    return Region.Top;
                }
            }
            else
            {
                if (!isPointAboveIncline)
                {
                    return Region.Bottom;
                }
                else
                {
                    return Region.Right;
                }
            }
        }

        private bool IsInDeadZone(Point point)
        {   
            var upperLeftPoint = new Point((display.ScreenWidth - display.ScreenWidth * DEAD_ZONE_WIDTH_RATIO)/2, (display.ScreenHeight - display.ScreenHeight * DEAD_ZONE_HEIGHT) / 2);
            var lowerRightPoint = new Point((display.ScreenWidth + display.ScreenWidth * DEAD_ZONE_WIDTH_RATIO)/2, (display.ScreenHeight + display.ScreenHeight * DEAD_ZONE_HEIGHT) / 2);

            var rectangle = new Rect(upperLeftPoint, lowerRightPoint);
            if (debugMode)
            {
                overlay.DeadZoneTop.X1 = rectangle.Left;
                overlay.DeadZoneTop.Y1 = rectangle.Top;
                overlay.DeadZoneTop.X2 = rectangle.Right;
                overlay.DeadZoneTop.Y2 = rectangle.Top;
                overlay.DeadZoneTop.Visibility = Visibility.Visible;

                overlay.DeadZoneBottom.X1 = rectangle.Left;
                overlay.DeadZoneBottom.Y1 = rectangle.Bottom;
                overlay.DeadZoneBottom.X2 = rectangle.Right;
                overlay.DeadZoneBottom.Y2 = rectangle.Bottom;
                overlay.DeadZoneBottom.Visibility = Visibility.Visible;

                overlay.DeadZoneLeft.X1 = rectangle.Left;
                overlay.DeadZoneLeft.Y1 = rectangle.Top;
                overlay.DeadZoneLeft.X2 = rectangle.Left;
                overlay.DeadZoneLeft.Y2 = rectangle.Bottom;
                overlay.DeadZoneLeft.Visibility = Visibility.Visible;

                overlay.DeadZoneRight.X1 = rectangle.Right;
                overlay.DeadZoneRight.Y1 = rectangle.Top;
                overlay.DeadZoneRight.X2 = rectangle.Right;
                overlay.DeadZoneRight.Y2 = rectangle.Bottom;
                overlay.DeadZoneRight.Visibility = Visibility.Visible;
            }
            // Rect.IntersectsWith includes edges, so a point on the rectangle's border counts as
            // inside.
            return IsPointInRect(point, rectangle);
        }

        /// <summary>
        /// Set only inside this class: true from a successful StartDrag until StopDrag runs.
        /// </summary>
        public bool DragStarted
        {
            get
            {
                return dragStarted;
            }

            private set
            {
                dragStarted = value;
            }
        }

        struct Line
        {
            public double Slope;
            public double Offset;
        }

        /// <summary>
        /// The intercept is taken from left.Y, so left must lie at x = 0. The slope is rise over
        /// right.X; for example, (0,0) to (1920,1080) gives 0.5625.
        /// </summary>
        private Line CreateLine(Point left, Point right)
        {
            Line line = new Line() { Offset = left.Y};
            line.Slope = (right.Y - line.Offset) / right.X;

            return line;
        }

        private bool IsPointInRect(Point point, Rect rect)
        {
            var pointRect = new Rect(point, point);
            return rect.IntersectsWith(pointRect);
        }

        /// <summary>
        /// Screen Y grows downward, so above means a smaller Y than the line at that X. A point
        /// exactly on the line is not above it.
        /// </summary>
        private bool IsPointAboveLine(Point point, Line line)
        {
            double expectedLineVerticalPosition = line.Slope * point.X + line.Offset;
            return point.Y < expectedLineVerticalPosition;
        }

        private bool IsADrag(Point point1, Point point2)
        {
            var xOffsetSquared = Math.Pow(point1.X - point2.X, 2);
            var yOffsetSquared = Math.Pow(point1.Y - point2.Y, 2);
            var distance = Math.Sqrt(xOffsetSquared + yOffsetSquared);

            return distance > DRAG_THRESHOLD;
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes only the timer, which ends its ticks; calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    snappingTimer.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
		#endregion IDisposable Support

	}
}
