/*
 * Declares the main window's view model. Its events go out to the rest of the application:
 * connect, disconnect, shutdown, welcome and popup dismissal, code display, about and server
 * notices. It also holds the commands that views bind to, child view models for code entry,
 * settings, the connected window, sharing controls and connected-and-share, and flags that select
 * which screen or message is shown. Methods such as InvalidCodeEntered, FailedToConnect,
 * UserLimitExceeded and the Become methods let callers push state changes in. Layout strings
 * describe orientation, tooltip placement and margins for the current screen region.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Utils;
using System.Collections.Generic;
using System.Windows;

namespace VirtualPuck.ViewModel
{
    public interface IMainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Carries the Code to connect with; it is the only event here with a Code payload.
        /// </summary>
        event Action<Code> ConnectRequested;
        event Action DisconnectRequested;
        event Action ShutdownRequested;
        event Action WindowLoaded;
        event Action<bool> DismissWelcomeRequested;
        event Action<bool> DismissFinishedSharingPopupRequested;
        event Action<String> DisplayCodeRequested;
        event Action WheresTheCodeRequested;
        event Action OutsideOfPopupClicked;
        event Action AboutClicked;
        event Action<String> ServerNotificationReceived;

        RelayCommand DisplayCodeCommand { get;}
        RelayCommand WheresTheCodeCommand { get; }
        RelayCommand ConnectCommand { get;}
        RelayCommand DisconnectCommand { get;}
        /// <summary>
        /// The parameter is typed as object, so whatever key data the bound view passes must be
        /// interpreted by the implementation.
        /// </summary>
        RelayCommand<object> KeyDownCommand { get;}
        RelayCommand CloseWindowCommand { get;}
        RelayCommand WindowInitializedCommand { get; }
        /// <summary>
        /// The parameter is CancelEventArgs, through which setting Cancel can keep the window from
        /// closing.
        /// </summary>
        RelayCommand<System.ComponentModel.CancelEventArgs> WindowClosingCommand { get;}
        RelayCommand DismissWelcomeCommand { get;}
        RelayCommand<object> WindowClickedCommand { get; }
        RelayCommand DismissFinishedSharingPopupCommand { get; }
        RelayCommand CloseWelcomeAndFindPasscodeCommand { get; }
        RelayCommand OpenAboutCommand { get; }

        /// <summary>
        /// A concrete service type rather than an interface, unlike the child view model members.
        /// </summary>
        PopupManagerService PopupManagerService { get; }

        bool Topmost { get; set; }
        ICodeEntryViewModel CodeEntryViewModel { get; }
        bool ShowWrongCodeMessage { get; set; }
        bool ShowUserLimitExceeded { get; set; }
        bool ShowNetworkErrorMessage { get; set; }
        bool WheresTheCodePopupVisible { get; set; }
        ISettingsViewModel SettingsViewModel { get; }
        IConnectedWindowViewModel ConnectedWindowViewModel { get; }
        ISharingControlsViewModel SharingControlsViewModel { get; }
        IConnectedAndShareViewModel ConnectedAndShareViewModel { get; }
        AnimatableDouble ShareGlowLevel { get; }
        bool FinishedSharingPopupOnScreen { get; }
        bool DontShowFinishedSharingPopupAgain { get; set; }
        bool DontShowFinishedSharingPopupAgainCheck { get; set; }

        /// <summary>
        /// Write-only on this interface; there is no getter.
        /// </summary>
        Code Code { set; }
        string CodeLabel { get; }
        bool Connected { get; set; }
        bool IsSharing { get; }
        bool Connecting { get; set; }

        string StatusLabel { get; }
        string ConnectButtonText { get; }

        /// <summary>
        /// Set Welcoming to true at startup, and then set it to false to 
        /// close the welcome screen, typically from using the 
        /// DismissWelcomeCommand
        /// </summary>
        bool Welcoming { get; set; }
        bool HideWelcomeScreen { get; set; }
        bool ShowDisconnectedMessage { get; set; }
        bool ShuttingDown { get; set; }
        bool UserRequestedDisconnect { get; set; }
        bool WelcomeClosedAndConnectionShown { get; set; }
        List<ServerInfo> AvailableServers { get; set; }
        string SelectedServerIdentifier { get; set; }
        string WheresTheCodePopupState { get; set; }
        string InitialView { get; set; }
        bool FinishedSharingPopupVisible { get; set; }

        string ApplicationVersionDisplayString { get; }
        bool IsInDesignMode { get; }

        void Cleanup();
        void ShutdownApplication();
        void InvalidCodeEntered();
        void FailedToConnect();
        void ResetServerListToDefault();
        void UserLimitExceeded( int limit );
        void DisplayServerNotification(string message);
        void ClearCode();
        void BecomeDisconnected();
        void BecomeWelcoming();
        void NoWantWelcoming();
        void BecomeShuttingDown();
        void CloseWelcomeAndShowConnectionView();
        void InitializeAudioDeviceManager();

        /// <summary>
        /// Read-only here, whereas IConnectedWindowViewModel declares a settable property of the
        /// same name.
        /// </summary>
        bool DisconnectAndQuitPopupVisible { get; }
        bool IsVerticalMode { get; }
        string OrientationMode { get; }
        string RegionString { get; }
        string ToolTipPlacementLocation { get; }
        string ToolTipHorizontalOffset { get; }
        string ToolTipVerticalOffset { get; }
        string ConnectedWindowMargin { get; }
        /// <summary>
        /// Region includes None as well as the four screen edges.
        /// </summary>
        Region CurrentRegion { get; set; }

        /// <summary>
        /// Together with ConnectedWindowStartingPosition, records where the connected window
        /// begins; both are settable.
        /// </summary>
        Region ConnectedWindowStartingRegion { get; set; }
        double ConnectedWindowStartingPosition { get; set; }
    }
}
