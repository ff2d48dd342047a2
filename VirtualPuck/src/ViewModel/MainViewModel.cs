/*
 * Drives the main window of a WPF MVVM screen: it holds the flags and texts the view binds to, and
 * turns user actions into events that an outside workflow handles. Most setters compare against
 * the backing field and then hand the write and its PropertyChanged to uiThreadWorker, so bindings
 * are updated through that worker. Commands built in the constructor raise events such as
 * ConnectRequested, ShutdownRequested or WheresTheCodeRequested. The workflow answers by calling
 * public methods such as InvalidCodeEntered, FailedToConnect, BecomeDisconnected or
 * ShutdownApplication, which change that state. Layout strings for the docked connected window are
 * derived from CurrentRegion, and the server list falls back to a placeholder whenever configRef
 * reports a new Config.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Streaming;
using VirtualPuck.Utils;
using NLog;

#endregion

namespace VirtualPuck.ViewModel
{
    /// <summary>
    /// Sits between the main window's bindings and the outside workflow, which subscribes to its
    /// events and calls its state-changing methods.
    /// </summary>
    public class MainViewModel : QViewModelBase, IMainViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Values for InitialView; BecomeWelcoming stores this one and NoWantWelcoming stores
        /// INITIAL_VIEW_MAIN.
        /// </summary>
        public static readonly String INITIAL_VIEW_WELCOME = "welcome";
        public static readonly String INITIAL_VIEW_MAIN = "main";

        #region EF

        private readonly ICodeEntryViewModel codeEntryViewModel;
        /// <summary>
        /// Every OnUIThread call goes through this worker, and the scheduler's delayed callbacks
        /// (100 ms in CloseWelcomeAndFindPasscode, 500 ms in BecomeDisconnected) are handed to it
        /// as well.
        /// </summary>
        private readonly UIThreadWorker uiThreadWorker;
        private readonly IScheduler scheduler;
        /// <summary>
        /// HandleWindowClicked asks this detector whether a click landed inside a popup, and
        /// OutsideOfPopupClicked is raised only when it did not.
        /// </summary>
        private readonly PopupClickDetector popupClickDetector;
        /// <summary>
        /// Supplies the version number that ApplicationVersionDisplayString prefixes with "v".
        /// </summary>
        private readonly AssemblyInfoWrapper assemblyInfoWrapper;

        #endregion EF
        /// <summary>
        /// Raised from the CodeSubmitted handler set up in the constructor, carrying the code that
        /// was submitted.
        /// </summary>
        public event Action<Code> ConnectRequested;

        /// <summary>
        /// DisconnectCommand can execute only while Connected is true and this event has a handler.
        /// </summary>
        public event Action DisconnectRequested;

        /// <summary>
        /// Raised by WindowClosingCommand and CloseWindowCommand, but only until
        /// ShutdownApplication sets finalShutdown.
        /// </summary>
        public event Action ShutdownRequested;

        /// <summary>
        /// Created once in the constructor; the PopupManagerService property below returns this
        /// same instance.
        /// </summary>
        public PopupManagerService PopupManager;
        public PopupManagerService PopupManagerService { get { return PopupManager; } }

        public event Action WindowLoaded;

        /// <summary>
        /// Handlers receive the current HideWelcomeScreen value, from both DismissWelcomeCommand
        /// and CloseWelcomeAndFindPasscode.
        /// </summary>
        public event Action<bool> DismissWelcomeRequested;

        /// <summary>
        /// Handlers receive DontShowFinishedSharingPopupAgainCheck when
        /// DismissFinishedSharingPopupCommand runs.
        /// </summary>
        public event Action<bool> DismissFinishedSharingPopupRequested;

        /// <summary>
        /// Handlers receive SelectedServerIdentifier when DisplayCodeCommand runs.
        /// </summary>
        public event Action<string> DisplayCodeRequested;

        public event Action WheresTheCodeRequested;

        public event Action OutsideOfPopupClicked;

        public event Action AboutClicked;

        #region Commands

        public RelayCommand DisplayCodeCommand { get; private set; }
        public RelayCommand WheresTheCodeCommand { get; private set; }
        public RelayCommand ConnectCommand { get; private set; }

        public RelayCommand DisconnectCommand { get; private set; }

        /// <summary>
        /// Takes a plain object so the view can pass its raw event args; HandleKeyDown ignores
        /// anything that is not a KeyEventArgs.
        /// </summary>
        public RelayCommand<Object> KeyDownCommand { get; private set; }

        public RelayCommand CloseWindowCommand { get; private set; }

        public RelayCommand WindowInitializedCommand { get; private set; }

        /// <summary>
        /// Gets the window's CancelEventArgs so it can cancel the close and leave the decision to a
        /// ShutdownRequested handler.
        /// </summary>
        public RelayCommand<CancelEventArgs> WindowClosingCommand { get; private set; }

        public RelayCommand DismissWelcomeCommand { get; private set; }

        public RelayCommand<Object> WindowClickedCommand { get; private set; }

        public RelayCommand DismissFinishedSharingPopupCommand { get; private set; }

        public RelayCommand CloseWelcomeAndFindPasscodeCommand { get; private set; }

        public RelayCommand OpenAboutCommand { get; private set; }


        /// <summary>
        /// Starts true and changes only through the Topmost setter.
        /// </summary>
        private bool topmost = true;

        public bool Topmost
        {
            get { return topmost; }
            set
            {
                if (topmost == value) return;
                // The field write and the notification run together in the worker's action, so the
                // new value and its PropertyChanged reach the view as one step; the same pattern
                // repeats in the setters below.
                OnUIThread(() =>
                {
                    topmost = value;
                    RaisePropertyChanged(TopmostPropertyName);
                });
            }
        }
        #endregion Commands

        #region Properties
        public ICodeEntryViewModel CodeEntryViewModel { get { return codeEntryViewModel; } }
        #endregion Properties

        #region Workflow
        /// <summary>
        /// The welcome screen is dismissed synchronously first; the request for the code popup is
        /// then deferred 100 ms through the scheduler and run via uiThreadWorker, so it fires after
        /// the dismiss handlers have already returned.
        /// </summary>
        private void CloseWelcomeAndFindPasscode()
        {
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call cannot turn the call into a null invocation; the other event
            // raises in this class follow the same pattern.
            var tmp = DismissWelcomeRequested;
            if (tmp != null)
                tmp(HideWelcomeScreen);

            var call = WheresTheCodeRequested;
            if (call != null)
                scheduler.RunAfterMillis(100, uiThreadWorker, call);
        }
        #endregion Workflow

        #region Data from View

        /// <summary>
        /// Only the write-only Code property sets this and only CodeLabel reads it; null means no
        /// code is held.
        /// </summary>
        private Code code;
        /// <summary>
        /// These strings are passed to RaisePropertyChanged, so each must match the spelling of the
        /// property that bindings use.
        /// </summary>
        public const String ConnectedPropertyName = "Connected";
        public const String ConnectingPropertyName = "Connecting";
        public const String IsSharingPropertyName = "IsSharing";
        public const String ScreensAvailablePropertyName = "ScreensAvailable";
        public const String ConnectButtonTextPropertyName = "ConnectButtonText";
        public const String StatusLabelPropertyName = "StatusLabel";
        public const String WelcomingPropertyName = "Welcoming";
        public const String ShuttingDownPropertyName = "ShuttingDown";
        public const String WelcomeClosedAndConnectionShownPropertyName = "WelcomeClosedAndConnectionShown";
        public const String ShowWrongCodeMessagePropertyName = "ShowWrongCodeMessage";
        public const String ShowNetworkErrorMessagePropertyName = "ShowNetworkErrorMessage";
        public const String ShowUserLimitExceededPropertyName = "ShowUserLimitExceeded";
        public const String CodeLabelPropertyName = "CodeLabel";
        public const String HideWelcomeScreenPropertyName = "HideWelcomeScreen";
        public const String ShowDisconnectedMessagePropertyName = "ShowDisconnectedMessage";
        public const String WheresTheCodePopupStatePropertyName = "WheresTheCodePopupState";
        public const String WheresTheCodePopupVisiblePropertyName = "WheresTheCodePopupVisible";
        public const String AvailableServersPropertyName = "AvailableServers";
        /// <summary>
        /// These two are not property names; they are the values WheresTheCodePopupState can hold,
        /// and the constructor starts the popup on DisplayTheCode.
        /// </summary>
        public const String LookForTheCodeCountdownPopupScreen = "LookForTheCodeCountdown";
        public const String DisplayTheCodePopupScreen = "DisplayTheCode";

        public const String FinishedSharingPopupVisiblePropertyName = "FinishedSharingPopupVisible";
        public const String TopmostPropertyName = "Topmost";
        public const String IsVerticalModePropertyName = "IsVerticalMode";
        public const String CurrentRegionPropertyName = "CurrentRegion";

        private Boolean wheresTheCodePopoverVisible;

        public Boolean WheresTheCodePopupVisible
        {
            get { return wheresTheCodePopoverVisible; }
            set
            {
                if (wheresTheCodePopoverVisible == value) { return; }

                OnUIThread(() =>
                {
                    wheresTheCodePopoverVisible = value;
                    RaisePropertyChanged(WheresTheCodePopupVisiblePropertyName);
                });
            }
        }

        public ISettingsViewModel SettingsViewModel { get; private set; }

        public IConnectedWindowViewModel ConnectedWindowViewModel { get; private set; }

        public ISharingControlsViewModel SharingControlsViewModel { get; private set; }

        public IConnectedAndShareViewModel ConnectedAndShareViewModel { get; private set; }

        public AnimatableDouble ShareGlowLevel { get; private set; }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool FinishedSharingPopupOnScreen { get { return false; } }

        /// <summary>
        /// Its setter raises no PropertyChanged, so a value set from code does not refresh bound
        /// controls.
        /// </summary>
        private bool dontShowFinishedSharingPopupAgain;

        public bool DontShowFinishedSharingPopupAgain
        {
            get
            {
                return dontShowFinishedSharingPopupAgain;
            }
            set
            {
                if (dontShowFinishedSharingPopupAgain != value)
                {
                    dontShowFinishedSharingPopupAgain = value;
                }
            }
        }

        /// <summary>
        /// This is the value DismissFinishedSharingPopupCommand hands to its handlers; like the
        /// field above, setting it raises no PropertyChanged.
        /// </summary>
        private bool dontShowFinishedSharingPopupAgainCheck;

        public bool DontShowFinishedSharingPopupAgainCheck
        {
            get
            {
                return dontShowFinishedSharingPopupAgainCheck;
            }
            set
            {
                if (dontShowFinishedSharingPopupAgainCheck != value)
                {
                    dontShowFinishedSharingPopupAgainCheck = value;
                }
            }
        }

        /// <summary>
        /// Write-only: it raises CodeLabel rather than Code, because CodeLabel is the only readable
        /// form of the stored code.
        /// </summary>
        public Code Code
        {
            set
            {
                OnUIThread(() =>
                {
                    code = value;
                    RaisePropertyChanged(CodeLabelPropertyName);
                });
            }
        }

        public String CodeLabel
        {
            get
            {
                // A missing code is shown as the placeholder "----" instead of an empty label.
                if (code != null)
                {
                    return code.Value;
                }
                return "----";
            }
        }


        private Boolean connected;
        public Boolean Connected
        {
            get { return connected; }
            set
            {
                if (connected == value) { return; }

                // Besides its own notification, the change is pushed to SharingControlsViewModel,
                // and DisconnectCommand is told to recheck CanExecute, since its predicate reads
                // Connected; on disconnect the connect button text goes back to Connect.
                OnUIThread(() =>
                {
                    connected = value;
                    SharingControlsViewModel.Connected = value;
                    RaisePropertyChanged(ConnectedPropertyName);
                    DisconnectCommand.RaiseCanExecuteChanged();
                    if (!connected)
                    {
                        ConnectButtonText = Properties.Resources.Connect;
                    }
                });
            }
        }

        private Boolean connecting;
        public Boolean Connecting
        {
            get { return connecting; }
            set
            {
                // This is forwarded to the code entry view model before the equality check, so it
                // runs on every assignment, including repeats of the current value.
                CodeEntryViewModel.Connecting = value;

                if (connecting == value) { return; }

                OnUIThread(() =>
                {
                    connecting = value;
                    RaisePropertyChanged(ConnectingPropertyName);
                    // The Connecting or Connect text is written to the code entry's button, not to
                    // this class's ConnectButtonText.
                    CodeEntryViewModel.ConnectButtonText = connecting ? Properties.Resources.Connecting : Properties.Resources.Connect;
                });
            }

        }


        /// <summary>
        /// Has no backing field; its change notification comes from
        /// SharingControlsViewModelOnPropertyChanged when the sharing view model reports IsSharing.
        /// </summary>
        public Boolean IsSharing
        {
            get { return SharingControlsViewModel.IsSharing; }
        }

        public String StatusLabel
        {
            get
            {
                // For example, IsSharing false gives the Connected resource text, and true gives
                // the Sharing text.
                if (!IsSharing)
                {
                    return Properties.Resources.Connected;
                }

                return Properties.Resources.Sharing;
            }
        }

        private string connectButtonText;

        public String ConnectButtonText
        {
            get
            {
                return connectButtonText;
            }
            // Private: it is set only by the constructor and by the Connected setter when the
            // connection drops.
            private set {
                if (connectButtonText == value) { return; }

                OnUIThread(() =>
                {
                    connectButtonText = value;
                    RaisePropertyChanged(ConnectButtonTextPropertyName);
                });
            }
        }

        private bool welcoming;
        public bool Welcoming
        {
            get
            {
                return welcoming;
            }
            set
            {
                if (welcoming == value) { return; }

                OnUIThread(() =>
                {
                    welcoming = value;
                    RaisePropertyChanged(WelcomingPropertyName);
                });
            }
        }

        private bool hideWelcomeScreen;
        public bool HideWelcomeScreen
        {
            get
            {
                return hideWelcomeScreen;
            }
            set
            {
                if (hideWelcomeScreen == value) { return; }

                // No PropertyChanged is raised here; the value is read when
                // DismissWelcomeRequested is raised.
                OnUIThread(() =>
                {
                    hideWelcomeScreen = value;
                });
            }
        }

        private Boolean showDisconnectedMessage;

        public Boolean ShowDisconnectedMessage
        {
            get
            {
                return showDisconnectedMessage;
            }
            set
            {
                if (showDisconnectedMessage == value) { return; }

                OnUIThread(() =>
                {
                    showDisconnectedMessage = value;
                    RaisePropertyChanged(ShowDisconnectedMessagePropertyName);
                });
            }
        }

        private bool shuttingDown;
        public bool ShuttingDown
        {
            get
            {
                return shuttingDown;
            }
            set
            {
                if (shuttingDown == value) { return; }

                OnUIThread(() =>
                {
                    shuttingDown = value;
                    RaisePropertyChanged(ShuttingDownPropertyName);
                });
            }
        }

        /// <summary>
        /// Set only by ShutdownApplication; once it is true, closing the window is no longer
        /// cancelled and ShutdownRequested is no longer raised.
        /// </summary>
        private Boolean finalShutdown;
        /// <summary>
        /// Read by the delayed step in BecomeDisconnected to decide whether the disconnected
        /// message appears, and reset there to false afterwards.
        /// </summary>
        private Boolean userRequestedDisconnect;
        public Boolean UserRequestedDisconnect
        {
            get { return userRequestedDisconnect; }
            set { userRequestedDisconnect = value; }
        }

        private bool welcomeClosedAndConnectionShown;
        public bool WelcomeClosedAndConnectionShown
        {
            get
            {
                return welcomeClosedAndConnectionShown;
            }
            set
            {
                if (welcomeClosedAndConnectionShown == value) { return; }

                OnUIThread(() =>
                {
                    welcomeClosedAndConnectionShown = value;
                    RaisePropertyChanged(WelcomeClosedAndConnectionShownPropertyName);
                });
            }
        }

        private Boolean showWrongCodeMessage;
       
        public Boolean ShowWrongCodeMessage
        {
            get
            {
                return showWrongCodeMessage;
            }
            set
            {
                if (showWrongCodeMessage == value) { return; }
                
                OnUIThread(() =>
                {
                    showWrongCodeMessage = value;
                    RaisePropertyChanged(ShowWrongCodeMessagePropertyName);
                });
            }
        }

        private Boolean showUserLimitExceeded;
       
        public Boolean ShowUserLimitExceeded
        {
            get
            {
                return showUserLimitExceeded;
            }
            set
            {
                if (showUserLimitExceeded == value) { return; }
                
                OnUIThread(() =>
                {
                    showUserLimitExceeded = value;
                    RaisePropertyChanged(ShowUserLimitExceededPropertyName);
                });
            }
        }

        private Boolean showNetworkErrorMessage;

        public Boolean ShowNetworkErrorMessage
        {
            get { return showNetworkErrorMessage; }
            set
            {
                if (showNetworkErrorMessage == value) { return; }

                OnUIThread(() =>
                {
                    showNetworkErrorMessage = value;
                    RaisePropertyChanged(ShowNetworkErrorMessagePropertyName);
                });
            }
        }

        private List<ServerInfo> availableServers;

        public List<ServerInfo> AvailableServers
        {
            get { return availableServers; }
            set
            {
                // This is a reference comparison, so assigning a new list always notifies, while
                // changing the contents of the current list notifies nothing.
                if (availableServers == value) { return; }

                OnUIThread(() =>
                {
                    availableServers = value;
                    RaisePropertyChanged(AvailableServersPropertyName);
                });
            }
        }

        /// <summary>
        /// A disabled placeholder entry, shown until a real list replaces it;
        /// ResetServerListToDefault wraps this same instance in a new list each time.
        /// </summary>
        public readonly ServerInfo defaultLoadingServerInfo = new ServerInfo()
        {
            Name = Properties.Resources.FindingMediaScapes,
            Identifier = "_",
            Enabled = false
        };

        /// <summary>
        /// Raises no notification; DisplayCodeCommand reads it when the command runs.
        /// </summary>
        public string SelectedServerIdentifier { get; set; }


        private string wheresTheCodePopupState;

        public string WheresTheCodePopupState
        {
            get { return wheresTheCodePopupState; }
            set
            {
                if (wheresTheCodePopupState == value) { return; }

                OnUIThread(() =>
                {
                    wheresTheCodePopupState = value;
                    RaisePropertyChanged(WheresTheCodePopupStatePropertyName);
                });

            }
        }


        /// <summary>
        /// Holds one of INITIAL_VIEW_WELCOME or INITIAL_VIEW_MAIN once BecomeWelcoming or
        /// NoWantWelcoming has run, and raises no notification.
        /// </summary>
        public string InitialView { get; set; }


        private VirtualPuck.Config.ConfigModule configModule;
        private VirtualPuck.Config.IConfigRef configRef;
        private VirtualPuck.Streaming.IAudioDeviceManager audioDeviceManager;

        private bool finishedSharingPopupVisible;
        public bool FinishedSharingPopupVisible {
            get
            {
                return finishedSharingPopupVisible;
            }
            set
            {
                if (finishedSharingPopupVisible == value) { return; }

                OnUIThread(() =>
                {
                    finishedSharingPopupVisible = value;
                    RaisePropertyChanged(FinishedSharingPopupVisiblePropertyName);
                });
            }
        }

        public string ApplicationVersionDisplayString
        {
            get
            {
                // For example, a version string of "1.2.3" is shown as "v1.2.3".
                return "v" + assemblyInfoWrapper.GetApplicationVersionString();
            }
        }

        #endregion Data from View

        #region Data to View
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Data to View

        /// <summary>
        /// Restores the user's device before enabling the VirtualPuck device; the second call is
        /// given twice the first call's argument (2000 against 1000).
        /// </summary>
        public void InitializeAudioDeviceManager()
        {
            audioDeviceManager.TryRestoreUserDevice(1000);
            audioDeviceManager.EnableVirtualPuckDevice(1000*2);
        }

        #region ctor
        /// <summary>
        /// Dependencies are stored first, so the handlers and commands wired below can use them;
        /// backing fields are then reset directly, which queues no work and raises no notification.
        /// </summary>
        public MainViewModel(
            ICodeEntryViewModel codeEntryViewModel,
            UIThreadWorker uiThreadWorker,
            IScheduler scheduler,
            PopupClickDetector popupClickDetector,
            AssemblyInfoWrapper assemblyInfoWrapper,
            ISettingsViewModel settingsViewModel,
            VirtualPuck.Config.IConfigRef configRef,
            ISharingControlsViewModel sharingControlsViewModel,
            IConnectedAndShareViewModel connectedAndShareViewModel,
            IConnectedWindowViewModel connectedWindowViewModel,
            VirtualPuck.Config.ConfigModule configModule,
            VirtualPuck.Streaming.IAudioDeviceManager audioDeviceManager)
        {
            this.audioDeviceManager = audioDeviceManager;
            this.codeEntryViewModel = codeEntryViewModel;
            this.uiThreadWorker = uiThreadWorker;
            this.scheduler = scheduler;
            this.popupClickDetector = popupClickDetector;
            this.assemblyInfoWrapper = assemblyInfoWrapper;

            this.PopupManager = new PopupManagerService();

            this.SettingsViewModel = settingsViewModel;
            this.ConnectedWindowViewModel = connectedWindowViewModel;

            this.SharingControlsViewModel = sharingControlsViewModel;
            this.ConnectedAndShareViewModel = connectedAndShareViewModel;

            // MVVM Light's DispatcherHelper stores the dispatcher of the calling thread, so this
            // constructor has to run on the UI thread for that helper to target it.
            DispatcherHelper.Initialize();

            code = null;
            showWrongCodeMessage = false;
            wheresTheCodePopoverVisible = false;
            wheresTheCodePopupState = DisplayTheCodePopupScreen;

            this.configRef = configRef;
            this.configModule = configModule;


            // Fills the server list with the placeholder at once, and the handler below does it
            // again each time configRef raises PropertyChanged for "Config".
            ResetServerListToDefault();

            configRef.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Config")
                {
                    ResetServerListToDefault();
                }
            };

            // SharingControlsViewModel must already be assigned, which happens just above, before
            // this subscription is made.
            SharingControlsViewModel.PropertyChanged += SharingControlsViewModelOnPropertyChanged;

            OpenAboutCommand = new RelayCommand(() =>
            {
                var call = AboutClicked;
                if (call != null)
                {
                    call();
                }
            });

            // The predicate is checked again when the Connected setter calls
            // RaiseCanExecuteChanged.
            DisconnectCommand = new RelayCommand(() =>
            {
                DisconnectRequested();
            },
                () => Connected && DisconnectRequested != null);

            WindowInitializedCommand = new RelayCommand(() =>
            {
                var tmpCall = WindowLoaded;
                if (tmpCall != null)
                {
                    tmpCall();
                }
            }, () => true);

            // Before the final shutdown, a close with a ShutdownRequested handler attached is
            // cancelled and the handler takes over; with no handler, or after finalShutdown is
            // set, the window closes normally.
            WindowClosingCommand = new RelayCommand<CancelEventArgs>((args) =>
            {
                if (!finalShutdown)
                {
                    var outsideCall = ShutdownRequested;
                    if (outsideCall != null)
                    {
                        args.Cancel = true;
                        outsideCall();
                    }
                }
            }, (args) => true);

            // Does not close the window itself; it only raises ShutdownRequested, under the same
            // finalShutdown rule as the closing command.
            CloseWindowCommand = new RelayCommand(() =>
            {
                var call = ShutdownRequested;
                if (!finalShutdown && call != null)
                {
                    call();
                }
            },
             () => true
             );

            DismissWelcomeCommand = new RelayCommand(() =>
            {
                var call = DismissWelcomeRequested;
                if (call != null)
                {
                    call(HideWelcomeScreen);
                }
            });

            DismissFinishedSharingPopupCommand = new RelayCommand(() =>
            {
                var call = DismissFinishedSharingPopupRequested;
                if (call != null)
                {
                    call(DontShowFinishedSharingPopupAgainCheck);
                }
            });

            DisplayCodeCommand = new RelayCommand(() =>
            {
                var call = DisplayCodeRequested;
                if (call != null)
                {
                    call(SelectedServerIdentifier);
                }
            });

            WheresTheCodeCommand = new RelayCommand(() =>
            {
                var call = WheresTheCodeRequested;
                if (call != null)
                {
                    call();
                }
            });


            WindowClickedCommand = new RelayCommand<Object>(HandleWindowClicked);

            KeyDownCommand = new RelayCommand<Object>(HandleKeyDown);


            CloseWelcomeAndFindPasscodeCommand = new RelayCommand(CloseWelcomeAndFindPasscode);

            
            // Set through the fields, so the constructor raises no Connected or Connecting
            // notifications and sends nothing to the sharing or code entry view models.
            connected = false;
            connecting = false;

            // connectButtonText starts out null, so this assignment passes the equality check and
            // is queued on the UI worker.
            ConnectButtonText = Properties.Resources.Connect;

            // These fields already hold false, so the setters below return at their equality
            // checks without queuing anything.
            HideWelcomeScreen = false;
            ShuttingDown = false;
            userRequestedDisconnect = false;
            WelcomeClosedAndConnectionShown = false;
            ShareGlowLevel = new AnimatableDouble() { Name = "ShareGlowLevel" };

            // Any edit to the code clears all three error messages; only a non-empty code hides
            // the where's-the-code popup. For example, typing a first digit 4 gives a Value length
            // of 1 and hides the popup, while a code cleared to "" leaves the popup as it was.
            this.CodeEntryViewModel.CodeUpdated += (c) =>
            {
                ShowWrongCodeMessage = false;
                ShowNetworkErrorMessage = false;
                ShowDisconnectedMessage = false;

                if (c.Value.Length > 0)
                {
                    WheresTheCodePopupVisible = false;
                }

            };

            // Forwards each submitted code to ConnectRequested.
            this.CodeEntryViewModel.CodeSubmitted += c => ConnectRequested(c);

            // Runs after the handlers above are attached, so code entry starts empty with this
            // class already listening to it.
            this.CodeEntryViewModel.ClearCode();
        }
        #endregion ctor

        #region Methods
        /// <summary>
        /// The way the setters reach the UI thread; whether the action runs inline or later is up
        /// to uiThreadWorker.
        /// </summary>
        protected void OnUIThread(Action action)
        {
            uiThreadWorker.Do(() => action());
        }

        /// <summary>
        /// Empties the code, shows the wrong-code message and turns off the connecting state, in
        /// that order.
        /// </summary>
        public void InvalidCodeEntered()
        {
            ClearCode();
            ShowWrongCodeMessage = true;
            Connecting = false;
        }

        /// <summary>
        /// Puts the popup back on its DisplayTheCode screen, hides it, clears the code and stops
        /// the connecting state, then shows the network error.
        /// </summary>
        public void FailedToConnect()
        {
            WheresTheCodePopupState = DisplayTheCodePopupScreen;
            WheresTheCodePopupVisible = false;
            ClearCode();
            Connecting = false;
            // Both assignments run in one UI-thread action, false first, so when the flag is
            // already true the first assignment is not stopped by the setter's equality check.
            OnUIThread(() =>
            {
                ShowNetworkErrorMessage = false;
                ShowNetworkErrorMessage = true;
            });
        }

        /// <summary>
        /// A new list is built each time, so the reference check in AvailableServers always passes
        /// and the view is told to refresh.
        /// </summary>
        public void ResetServerListToDefault()
        {
            AvailableServers = new List<VirtualPuck.Application.Data.ServerInfo>{
               defaultLoadingServerInfo
            };
        }

        public void UserLimitExceeded(int limit)
        {
            WheresTheCodePopupState = DisplayTheCodePopupScreen;
            WheresTheCodePopupVisible = false;
            ClearCode();
            Connecting = false;

            // Same false-then-true pair as in FailedToConnect, here for the user-limit message.
            OnUIThread(() =>
            {
                ShowUserLimitExceeded = false;
                ShowUserLimitExceeded = true;
            });
        }

        public event Action<string> ServerNotificationReceived;

        /// <summary>
        /// The handler is looked up and called inside the UI-thread action, so subscribers run
        /// through uiThreadWorker even if this is called from another thread.
        /// </summary>
        public void DisplayServerNotification(string message)
        {
            OnUIThread(() =>
            {
                var call = ServerNotificationReceived;
                if (call != null)
                {
                    call(message);
                }
            });
        }

        public void ClearCode()
        {
            this.CodeEntryViewModel.ClearCode();
        }

        /// <summary>
        /// Hides the finished-sharing popup and drops the connecting and connected states at once;
        /// the disconnected message is decided 500 ms later.
        /// </summary>
        public void BecomeDisconnected()
        {
            FinishedSharingPopupVisible = false;

            Connecting = false;

            Connected = false;

            ClearCode();

            // For example, after a user-requested disconnect UserRequestedDisconnect is true, so
            // the message stays hidden; after a drop the user did not ask for, it is false and the
            // message appears. The flag is then reset for the next disconnect.
            scheduler.RunAfterMillis(500, uiThreadWorker, () =>
            {
                this.CodeEntryViewModel.ClearCode();
                // Writing the field directly skips the setter's equality check, so PropertyChanged
                // is raised even when the value has not changed.
                showDisconnectedMessage = !UserRequestedDisconnect;
                RaisePropertyChanged(ShowDisconnectedMessagePropertyName);
                UserRequestedDisconnect = false;
                logger.Info("You have become disconnected");
            });

        }

        public void BecomeWelcoming()
        {
            InitialView = INITIAL_VIEW_WELCOME;
        }

        /// <summary>
        /// Enables code entry and records the main view as the starting view.
        /// </summary>
        public void NoWantWelcoming()
        {
            CodeEntryViewModel.IsEnabled = true;
            InitialView = INITIAL_VIEW_MAIN;
        }

        public void BecomeShuttingDown()
        {
            ShuttingDown = true;
        }

        /// <summary>
        /// Enables code entry and raises WelcomeClosedAndConnectionShown.
        /// </summary>
        public void CloseWelcomeAndShowConnectionView()
        {
            CodeEntryViewModel.IsEnabled = true;
            WelcomeClosedAndConnectionShown = true;
        }

        /// <summary>
        /// Disables the VirtualPuck device, sets finalShutdown so WindowClosingCommand no longer
        /// cancels, queues an application Shutdown on the UI worker, and then ends the process with
        /// Environment.Exit.
        /// </summary>
        public void ShutdownApplication()
        {
            audioDeviceManager.DisableVirtualPuckDevice(1000);

            finalShutdown = true;
            OnUIThread(() => System.Windows.Application.Current.Shutdown());
            Environment.Exit(Environment.ExitCode);
        }

        #endregion Methods

        /// <summary>
        /// Digit keys type the code, Backspace deletes a digit and Enter submits the code.
        /// </summary>
        private void HandleKeyDown(Object source)
        {
            // Anything other than WPF KeyEventArgs is ignored.
            var args = source as System.Windows.Input.KeyEventArgs;
            if (args == null) { return; }

            var key = args.Key;
            // The WPF Key values D0 to D9 and NumPad0 to NumPad9 are contiguous, so subtracting
            // the first one gives the digit; for example, Key.D7 minus Key.D0 is 7.
            if (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
            {
                CodeEntryViewModel.AcceptDigit(key - System.Windows.Input.Key.D0);
            }
            else if (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9)
            {
                CodeEntryViewModel.AcceptDigit(key - System.Windows.Input.Key.NumPad0);
            }
            else if (key == System.Windows.Input.Key.Back)
            {
                CodeEntryViewModel.DeleteDigit();
            }
            else if (key == System.Windows.Input.Key.Enter && CodeEntryViewModel.SubmitCommand.CanExecute(null))
            {
                CodeEntryViewModel.SubmitCommand.Execute(null);
            }
        }

        /// <summary>
        /// Clicks inside a popup are ignored; any other click raises OutsideOfPopupClicked.
        /// </summary>
        private void HandleWindowClicked(Object source)
        {
            if (popupClickDetector.IsInPopup(source)) { return; }

            var tmpCall = OutsideOfPopupClicked;
            if (tmpCall != null)
            {
                tmpCall();
            }
        }

        #region ICleanup
        /// <summary>
        /// Logs a debug line and then runs the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            logger.Debug("Cleanup!");
            base.Cleanup();
        }
        #endregion ICleanup

        /// <summary>
        /// Read straight from ConnectedWindowViewModel; this class raises no change notification
        /// for it.
        /// </summary>
        public bool DisconnectAndQuitPopupVisible { get { return ConnectedWindowViewModel.DisconnectAndQuitPopupVisible; } }

        /// <summary>
        /// Left and Right give "Vertical"; Top, Bottom and any other value give "Horizontal".
        /// </summary>
        public string OrientationMode {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                    case Region.Right:
                        return "Vertical";
                    default:
                        return "Horizontal";
                }
            }
        }

        public bool IsVerticalMode { get { return CurrentRegion == Region.Left || CurrentRegion == Region.Right; } }

        /// <summary>
        /// WPF Thickness strings run left, top, right, bottom, so the 5-wide border sits on the
        /// window's own edge; for example, Left gives "5,0,0,0", and the default covers Bottom.
        /// </summary>
        public string SharingBorderValue
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                        return "5,0,0,0";
                    case Region.Top:
                        return "0,5,0,0";
                    case Region.Right:
                        return "0,0,5,0";
                    default:
                        return "0,0,0,5";
                }
            }
        }

        /// <summary>
        /// WPF CornerRadius strings run top-left, top-right, bottom-right, bottom-left; for
        /// example, Left gives "0,5,5,0", rounding the two right-hand corners, and the default
        /// covers Top by rounding the bottom corners.
        /// </summary>
        public string ConnectedWindowCornerRadius
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                        return "0,5,5,0";
                    case Region.Right:
                        return "5,0,0,5";
                    case Region.Bottom:
                        return "5,5,0,0";
                    default:
                        return "0,0,5,5";
                }
            }
        }

        /// <summary>
        /// Thickness order again: the side at the chosen region gets a margin of 0 and the other
        /// sides get 10; for example, Right gives "10,10,0,10".
        /// </summary>
        public string ConnectedWindowMargin
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                        return "0,10,10,10";
                    case Region.Right:
                        return "10,10,0,10";
                    case Region.Bottom:
                        return "10,10,10,0";
                    default:
                        return "10,0,10,10";
                }
            }
        }

        public string RegionString { get { return CurrentRegion.ToString(); } }

        /// <summary>
        /// The tooltip goes on the side opposite the region; for example, Left places it "Right".
        /// </summary>
        public string ToolTipPlacementLocation
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                        return "Right";
                    case Region.Right:
                        return "Left";
                    case Region.Bottom:
                        return "Top";
                    case Region.Top:
                        return "Bottom";
                    default:
                        return "None";
                }
            }
        }

        /// <summary>
        /// Every named region except Right gives "10"; Right gives "-5".
        /// </summary>
        public string ToolTipHorizontalOffset
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Left:
                        return "10";
                    case Region.Right:
                        return "-5";
                    case Region.Top:
                    case Region.Bottom:
                        return "10";
                    default:
                        return "0";
                }
            }
        }

        /// <summary>
        /// Left and Right give "10", Top gives "5", and Bottom and any other value give "0".
        /// </summary>
        public string ToolTipVerticalOffset
        {
            get
            {
                switch (CurrentRegion)
                {
                    case Region.Bottom:
                        return "0";
                    case Region.Top:
                        return "5";
                    case Region.Left:
                    case Region.Right:
                        return "10";
                    default:
                        return "0";
                }
            }
        }

        /// <summary>
        /// Starts at Top, which selects the default branches of the region-based properties above.
        /// </summary>
        private Region currentRegion = Region.Top;
        public Region CurrentRegion
        {
            get
            {
                return currentRegion;
            }
            set
            {
                // Each region-derived property is raised here along with CurrentRegion, so any new
                // property computed from CurrentRegion also needs its own raise in this list;
                // these notifications do not go through OnUIThread.
                if (value != currentRegion)
                {
                    currentRegion = value;
                    RaisePropertyChanged(() => IsVerticalMode);
                    RaisePropertyChanged(() => OrientationMode);
                    RaisePropertyChanged(() => SharingBorderValue);
                    RaisePropertyChanged(() => CurrentRegion);
                    RaisePropertyChanged(() => RegionString);
                    RaisePropertyChanged(() => ToolTipPlacementLocation);
                    RaisePropertyChanged(() => ToolTipHorizontalOffset);
                    RaisePropertyChanged(() => ToolTipVerticalOffset);
                    RaisePropertyChanged(() => ConnectedWindowCornerRadius);
                    RaisePropertyChanged(() => ConnectedWindowMargin);
                }
            }
        }

        /// <summary>
        /// Reads the region from the current config and writes it through configModule; this
        /// property raises no notification itself.
        /// </summary>
        public Region ConnectedWindowStartingRegion
        {
            get
            {
                return configRef.Config.ConnectedWindowRegion;
            }
            set
            {
                this.configModule.SetConnectedWindowRegion(value);
            }
        }

        /// <summary>
        /// Same read-from-config and write-through-configModule pattern as
        /// ConnectedWindowStartingRegion, here for the window's position.
        /// </summary>
        public double ConnectedWindowStartingPosition { get { return configRef.Config.ConnectedWindowPosition; } set { this.configModule.SetConnectedWindowPosition(value); } }

        /// <summary>
        /// Explicit interface member that returns the same KeyDownCommand instance.
        /// </summary>
        RelayCommand<object> IMainViewModel.KeyDownCommand
        {
            get {
                return KeyDownCommand;
            }
        }

        /// <summary>
        /// Exposes the base class's design-mode flag through the interface.
        /// </summary>
        bool IMainViewModel.IsInDesignMode
        {
            get
            {
                return base.IsInDesignMode;
            }
        }

        /// <summary>
        /// Turns the sharing view model's IsSharing change into notifications for StatusLabel and
        /// IsSharing, both of which read that view model; other property names are ignored.
        /// </summary>
        void SharingControlsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == IsSharingPropertyName)
            {
                RaisePropertyChanged(() => StatusLabel);
                RaisePropertyChanged(() => IsSharing);
            }
        }
    }




}
