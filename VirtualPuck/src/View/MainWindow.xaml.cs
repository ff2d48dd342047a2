using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using CommonServiceLocator;
using VirtualPuck.Application;
using VirtualPuck.Utils;
using VirtualPuck.ViewModel;

namespace VirtualPuck.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the welcome and code-entry views, the popups anchored
    /// to them, and the connected window while connected.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Where SimRegistry sends the client and SimServer streams to: this machine.
        /// </summary>
        public const string SIM_STREAMING_HOST = "127.0.0.1";
        public const int SIM_STREAMING_PORT = 5000;
        public const int SIM_MOUSE_SYNC_PORT = 5001;

        private ConnectedWindow connectedWindow;

        public MainWindow()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                // The initialize command runs first, so ShowInitialView reads InitialView after it
                // has run.
                ViewModel.WindowInitializedCommand.Execute(null);
                ShowInitialView();
                ServiceLocator.Current.GetInstance<ISystemPowerManagerProxy>().ClaimScreen();
                var registry = ServiceLocator.Current.GetInstance<Config.WindowsRegistryConfigStore>();
                // Full system info is captured only when the registry setting asks for it.
                if (registry.GetCaptureSystemInfo())
                {
                    new MsInfoDiagnostics(new Config.UserData(), new MsInfoWrapper()).CaptureFullSystemInfoOnce();
                }
            };
            // The code entry takes key presses while this window is active.
            Activated += (sender, e) => ViewModel.CodeEntryViewModel.IsActive = true;
            Deactivated += (sender, e) => ViewModel.CodeEntryViewModel.IsActive = false;
            // The CancelEventArgs goes to the command, which can set Cancel to keep the window
            // open.
            Closing += (sender, e) => ViewModel.WindowClosingCommand.Execute(e);
            PreviewMouseDown += (sender, e) =>
            {
                // Any mouse press in the window, seen before child controls handle it, first
                // closes the current popup as a click dismissal.
                ViewModel.PopupManagerService.CloseAndRemoveCurrentPopup(becauseClicked: true);
                ViewModel.WindowClickedCommand.Execute(e.OriginalSource);
            };
            PreviewKeyDown += (sender, e) =>
            {
                // The Alt+F4 check runs before the view model sees the key.
                AppCloserHelper.CloseAppIfAltF4Pressed(e, DataContext);
                ViewModel.KeyDownCommand.Execute(e);
            };
            // These subscriptions read DataContext, so it must be an IMainViewModel once
            // InitializeComponent returns.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.SettingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;
        }

        public IMainViewModel ViewModel
        {
            get { return (IMainViewModel)DataContext; }
        }

        /// <summary>
        /// The welcome view until it is dismissed, when the start asked for it; the code entry
        /// otherwise.
        /// </summary>
        private void ShowInitialView()
        {
            bool welcome = ViewModel.InitialView == MainViewModel.INITIAL_VIEW_WELCOME
                           && !ViewModel.WelcomeClosedAndConnectionShown;
            WelcomeView.Visibility = welcome ? Visibility.Visible : Visibility.Collapsed;
            CodeEntryView.Visibility = welcome ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "WelcomeClosedAndConnectionShown":
                    ShowInitialView();
                    break;
                case "Connected":
                    if (ViewModel.Connected)
                    {
                        // One ConnectedWindow is reused across connections. Disconnecting only
                        // hides it, so its owner is set the first time only.
                        connectedWindow = connectedWindow ?? new ConnectedWindow();
                        connectedWindow.ShowWindow(ViewModel.ConnectedWindowStartingRegion,
                            ViewModel.ConnectedWindowStartingPosition, this);
                    }
                    else if (connectedWindow != null)
                    {
                        connectedWindow.Hide();
                    }
                    break;
                case "WheresTheCodePopupVisible":
                    if (ViewModel.WheresTheCodePopupVisible)
                    {
                        var popup = new WheresTheCodePopup();
                        // The anchor is the bottom centre of the button. An 80x24 button gives
                        // (40,24).
                        ShowPopup(popup, WheresTheCodeButton, PopupSide.Bottom,
                            new Point(WheresTheCodeButton.ActualWidth / 2, WheresTheCodeButton.ActualHeight));
                        ShowWheresTheCodeState(popup);
                    }
                    else
                    {
                        ViewModel.PopupManagerService.CloseAndRemovePopupIfShown(typeof(WheresTheCodePopup));
                    }
                    break;
                case "WheresTheCodePopupState":
                    // A state change updates only a code popup that is currently active. Otherwise
                    // nothing happens.
                    var shown = ViewModel.PopupManagerService.ActivePopupBinding?.Popup as WheresTheCodePopup;
                    if (shown != null)
                    {
                        ShowWheresTheCodeState(shown);
                    }
                    break;
            }
        }

        private void SettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var settings = ViewModel.SettingsViewModel;
            switch (e.PropertyName)
            {
                case "PopoverVisible":
                    if (settings.PopoverVisible)
                    {
                        // The settings popups anchor at the left edge, halfway down the button.
                        ShowPopup(new SettingsPopup(), SettingsButton, PopupSide.Left, new Point(0, SettingsButton.ActualHeight / 2));
                    }
                    else if (settings.SettingsApplied)
                    {
                        ShowPopup(new SettingsAppliedPopup(), SettingsButton, PopupSide.Left, new Point(0, SettingsButton.ActualHeight / 2));
                    }
                    else
                    {
                        ViewModel.PopupManagerService.CloseAndRemovePopupIfShown(typeof(SettingsPopup));
                    }
                    break;
            }
        }

        private void ShowWheresTheCodeState(WheresTheCodePopup popup)
        {
            // The state is compared with the element's Name. Any other state shows the code.
            bool countdown = ViewModel.WheresTheCodePopupState == popup.LookForTheCodeCountdown.Name;
            popup.DisplayTheCode.Visibility = countdown ? Visibility.Collapsed : Visibility.Visible;
            popup.LookForTheCodeCountdown.Visibility = countdown ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the popup beside anchor, on the given side, through the view model's popup manager.
        /// </summary>
        private void ShowPopup(IPopup popup, FrameworkElement anchor, PopupSide side, Point anchorPoint)
        {
            // The owner is set before the popup manager shows the window.
            popup.Window.Owner = this;
            ViewModel.PopupManagerService.ShowPopup(new PopupBinding
            {
                Popup = popup,
                Anchor = anchor,
                AnchorSide = side,
                AnchorPoints = new Dictionary<PopupSide, Point> { { side, anchorPoint } },
                Strategy = PopupBindingStrategy.BumpBack,
                ShowAnimation = FindResource("FadeInAnimation") as Storyboard,
                HideAnimation = FindResource("FadeOutAnimation") as Storyboard
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The connected window is null if no connection was ever made.
            connectedWindow?.Dispose();
        }
    }
}
