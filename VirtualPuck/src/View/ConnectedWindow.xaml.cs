/*
 * Code-behind for the window shown while connected. It turns view-model property changes into
 * showing and closing popups through the PopupManagerService, forwards mouse hover to view-model
 * commands, and leaves positioning and dragging to a DragHelper. The constructor reads ViewModel
 * right after InitializeComponent, so the DataContext must already be an IMainViewModel by then.
 * ConnectedAndShareViewModel.DisplayYouAreConnectedMessage is state shared between the
 * now-connected popup and the share-popover handler: while it is true, no share popup is opened.
 * Dispose releases the drag helper once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Threading;
using NLog;
using VirtualPuck.Application;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.View
{
    public partial class ConnectedWindow : IDisposable
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Built from this window and passed to the drag helper, so it must exist before the helper
        /// is created.
        /// </summary>
        DisplayCoordinates displayCoordinates;
        DragHelper dragHelper;

        public ConnectedWindow()
        {
            InitializeComponent();
            displayCoordinates = new DisplayCoordinates(this);
            dragHelper = new DragHelper(this, ViewModel.PopupManagerService, ViewModel, displayCoordinates);

            ViewModel.ConnectedWindowViewModel.PropertyChanged += (sender, eventArgs) =>
                {
                    switch (eventArgs.PropertyName)
                    {
                        // The menu opens only when the flag is on and no drag is in progress. Any
                        // other case, including the flag turning on mid-drag, closes the current
                        // popup, whatever its type.
                        case "DisconnectAndQuitPopupVisible":
                            if (ViewModel.DisconnectAndQuitPopupVisible && !dragHelper.DragStarted)
                            {
                                ShowDisconnectAndQuitPopup();
                            }
                            else
                            {
                                PopupManager.CloseAndRemoveCurrentPopup(false);
                            }
                            break;
                        case "Connected":
                            // Only the change to connected shows a popup; a change to disconnected
                            // does nothing here.
                            if (ViewModel.Connected)
                            {
                                ShowNowConnectedPopup();
                            }
                            break;
                    }
                };
            // Hovering the window, its status panel and its sharing controls drives their view models.
            MouseEnter += (sender, e) => ViewModel.ConnectedWindowViewModel.MouseOverWindowCommand.Execute(true);
            MouseLeave += (sender, e) => ViewModel.ConnectedWindowViewModel.MouseOverWindowCommand.Execute(false);
            ConnectionInfoPanel.MouseEnter += (sender, e) => ViewModel.ConnectedWindowViewModel.MouseOverStatusCommand.Execute(true);
            ConnectionInfoPanel.MouseLeave += (sender, e) => ViewModel.ConnectedWindowViewModel.MouseOverStatusCommand.Execute(false);
            SharingControls.MouseEnter += (sender, e) => ViewModel.SharingControlsViewModel.MouseOverCommand.Execute(true);
            SharingControls.MouseLeave += (sender, e) => ViewModel.SharingControlsViewModel.MouseOverCommand.Execute(false);

            // MainPresenter raises the finished-sharing reminder on the main view model.
            ViewModel.PropertyChanged += (sender, eventArgs) =>
            {
                // Every other main view-model property is ignored.
                if (eventArgs.PropertyName != "FinishedSharingPopupVisible") return;
                if (ViewModel.FinishedSharingPopupVisible)
                {
                    ShowFinishedSharingPopup();
                }
                else if (PopupManager.ActivePopupBinding?.Popup is FinishedSharingPopup)
                {
                    // Closing only when the active popup is a FinishedSharingPopup keeps a cleared
                    // flag from closing an unrelated popup.
                    PopupManager.CloseAndRemoveCurrentPopupImmediately();
                }
            };
            // Popup bindings read CurrentRegion, so it starts at Top before any popup is shown.
            ViewModel.CurrentRegion = Region.Top;
            ViewModel.ConnectedAndShareViewModel.PropertyChanged += (sender, eventArgs) =>
            {
                switch (eventArgs.PropertyName)
                {
                    case "ShouldDisconnect":
                        // The flag is set first, so it is already true when DisconnectCommand
                        // runs.
                        ViewModel.UserRequestedDisconnect = true;
                        ViewModel.DisconnectCommand.Execute(this);
                        break;
                }
            };

            ViewModel.SharingControlsViewModel.PropertyChanged += (sender, eventArgs) =>
            {
                switch (eventArgs.PropertyName)
                {
                    case "ShouldShowSharingPopover":
                        // The share popover opens only when it is requested, the connected message
                        // is not showing and a server name is known. Both popups are of type
                        // ConnectedAndSharePopup, so closing by type would also close the
                        // now-connected popup. Example: popover false, connected message true, not
                        // sharing gives nothing closed, and the now-connected popup stays.
                        if(ViewModel.SharingControlsViewModel.ShouldShowSharingPopover && 
                            !ViewModel.ConnectedAndShareViewModel.DisplayYouAreConnectedMessage)
                        {
                            if (!string.IsNullOrEmpty(ViewModel.ConnectedAndShareViewModel.ConnectedServerName))
                            {
                                ShowSharePopup();
                            }
                        }
                        else if (!ViewModel.ConnectedAndShareViewModel.DisplayYouAreConnectedMessage || ViewModel.SharingControlsViewModel.IsSharing)
                        {
                            PopupManager.CloseAndRemovePopupIfShown(typeof(ConnectedAndSharePopup));
                        }
                        break;
                    case "IsSharing":
                        // The window is snapped to its edge again whenever sharing starts or
                        // stops.
                        dragHelper.Resnap();
                        break;
                }
            };
        }

        /// <summary>
        /// Snaps before showing, and sets Owner only on the first call; later calls keep that
        /// owner.
        /// </summary>
        public void ShowWindow(Region region, double position, Window owner)
        {
            SetLocation(region, position);
            ShowWindow();
            if (Owner == null)
            {
                Owner = owner;
            }
        }

        void ShowWindow()
        {
            // Becoming visible and notifying the view model come before the popup is shown.
            Visibility = Visibility.Visible;
            ViewModel.ConnectedWindowViewModel.OnConnected();
            ShowNowConnectedPopup();
        }

        PopupManagerService PopupManager
        {
            get { return ViewModel.PopupManagerService; }
        }

        /// <summary>
        /// Width matches LayoutRoot so the popup spans the window, placed 5 units from the status
        /// panel.
        /// </summary>
        void ShowNowConnectedPopup()
        {
            var nowConnectedPopup = new ConnectedAndSharePopup { Owner = this, Width = LayoutRoot.ActualWidth };
            PopupBinding popupBinding = new PopupBinding
            {
                Popup = nowConnectedPopup,
                OwnerContent = ConnectionInfoPanel,
                CurrentRegion = ViewModel.CurrentRegion,
                Strategy = PopupBindingStrategy.RegionBased,
                CanBeDismissedByClicking = false,
                ShowAnimation = FindResource("FadeInAnimation") as Storyboard, 
                HideAnimation = FindResource("FadeOutAnimation") as Storyboard,
                Offset = 5
            };

            // This is set before showing, so the ShouldShowSharingPopover handler neither opens a
            // share popup over this one nor closes it. It is reset when the popup closes below.
            ViewModel.ConnectedAndShareViewModel.DisplayYouAreConnectedMessage = true;
            PopupManager.ShowPopup(popupBinding);
            // Example: with a 3000 ms duration, the popup closes and the flag clears about 3 s
            // later on the UI thread.
            LaterOnUIThread(ViewModel.ConnectedWindowViewModel.ConnectedTransitionDuration, () =>
            {
                PopupManager.CloseAndRemovePopupIfShown(typeof(ConnectedAndSharePopup));
                ViewModel.ConnectedAndShareViewModel.DisplayYouAreConnectedMessage = false;
            });
        }

        /// <summary>
        /// Anchored to the status panel's left side. Example: a 200x40 panel gives anchor points
        /// bottom (100,40), top (100,0) and left (0,0).
        /// </summary>
        void ShowSharePopup()
        {
            var popup = new ConnectedAndSharePopup
                {
                    Owner = this
                };
            PopupBinding popupBinding = new PopupBinding
                {
                    Popup = popup,
                    CurrentRegion = ViewModel.CurrentRegion,
                    CanBeDismissedByClicking = false,
                    Strategy = PopupBindingStrategy.RegionBased,
                    Anchor = ConnectionInfoPanel,
                    AnchorSide = PopupSide.Left,
                    ShowAnimation = FindResource("FadeInAnimation") as Storyboard,
                    HideAnimation = FindResource("FadeOutAnimation") as Storyboard,
                    AnchorPoints = new System.Collections.Generic.Dictionary<PopupSide, Point>()
                        {
                            {PopupSide.Bottom, new Point(ConnectionInfoPanel.ActualWidth/2, ConnectionInfoPanel.ActualHeight)},
                            { PopupSide.Top, new Point(ConnectionInfoPanel.ActualWidth / 2, 0)},
                            { PopupSide.Left, new Point(0, 0)}
                        }
                };

            PopupManager.ShowPopup(popupBinding);
        }

        /// <summary>
        /// Anchored at the bottom centre of CloseShareScreen, with only bottom and top anchor
        /// points defined.
        /// </summary>
        void ShowFinishedSharingPopup()
        {
            var popup = new FinishedSharingPopup
                {
                    Owner = this
                };
            PopupBinding popupBinding = new PopupBinding
                {
                    Popup = popup,
                    CurrentRegion = ViewModel.CurrentRegion,
                    CanBeDismissedByClicking = false,
                    Anchor = CloseShareScreen,
                    Strategy = PopupBindingStrategy.RegionBased,
                    AnchorSide = PopupSide.Bottom,
                    ShowAnimation = FindResource("FadeInAnimation") as Storyboard,
                    HideAnimation = FindResource("FadeOutAnimation") as Storyboard,
                    AnchorPoints = new System.Collections.Generic.Dictionary<PopupSide, Point>()
                        {
                            {PopupSide.Bottom, new Point(CloseShareScreen.ActualWidth/2, CloseShareScreen.ActualHeight)},
                            { PopupSide.Top, new Point(CloseShareScreen.ActualWidth / 2, 0)},
                        }
                };

            PopupManager.ShowPopup(popupBinding);
        }

        void ShowDisconnectAndQuitPopup()
        {
            // A full-width menu placed like the now-connected popup, but without arrow glyphs.
            var disconnectAndQuitPopup = new ConnectedMenuPopup { Owner = this, Width = LayoutRoot.ActualWidth };
            PopupBinding popupBinding = new PopupBinding
            {
                Popup = disconnectAndQuitPopup, 
                OwnerContent = ConnectionInfoPanel,
                CurrentRegion = ViewModel.CurrentRegion,
                ArrowGlyphsEnabled = false,
                Strategy = PopupBindingStrategy.RegionBased,
                ShowAnimation = FindResource("FadeInAnimation") as Storyboard, 
                HideAnimation = FindResource("FadeOutAnimation") as Storyboard,
                Offset = 5
            };
			PopupManager.ShowPopup(popupBinding);
        }

        public IMainViewModel ViewModel
        {
            get
            {
                // Cast on every access: a null DataContext yields null, and any other type throws
                // InvalidCastException.
                return (IMainViewModel)DataContext;
            }
        }

        /// <summary>
        /// The delay is slept on a thread-pool thread so the UI thread is not blocked; the action
        /// is then run on the UI thread.
        /// </summary>
        void LaterOnUIThread(int delayMillis, Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                System.Threading.Thread.Sleep(delayMillis);
                DispatcherHelper.CheckBeginInvokeOnUI(action);
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Runs after base closing has finished, so the view model learns of the close last.
            ViewModel.CloseWindowCommand.Execute(null);
        }

        private void ConnectedWindow_OnActivated(object sender, EventArgs e)
        {
            // Keeps the window topmost while it is visible.
            if (IsVisible)
            {
                Topmost = true;
            }
        }

        private void ConnectedWindow_OnDeactivated(object sender, EventArgs e)
        {
            // When focus leaves, a visible window makes itself topmost and takes activation back,
            // keeping it in front.
            if (IsVisible)
            {
                Topmost = true;
                Activate();
            }
        }

        void SetLocation(Region region, double position)
        {
            // Position handling is left to the drag helper so snapping and dragging share one edge
            // model.
            dragHelper.SnapToEdge(region, position);
        }

        private void ConnectedWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // A drop over the window ends the drag, like a mouse release.
            dragHelper.HandleMouseUp();
        }

        private void ConnectedWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Preview tunnelling sees moves before child controls can handle them.
            dragHelper.HandleMouseMove();
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Repeated calls do nothing; the drag helper is released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    dragHelper.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
