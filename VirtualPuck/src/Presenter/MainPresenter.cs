/*
 * Connects the main window's view models to the application facade, all inside the constructor.
 * View events become facade calls, sometimes after view state has been set first. Facade callbacks
 * copy the values they report into the main, connection and sharing-controls view models. Beyond
 * these subscriptions the presenter keeps no state.
 */
using System;
using System.Collections.Generic;
using VirtualPuck.Application;
using VirtualPuck.Application.Data;
using VirtualPuck.ViewModel;
using NLog;
using VirtualPuck.Utils;

namespace VirtualPuck.Presenter
{
	public class MainPresenter
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public MainPresenter(
			IMainViewModel viewModel, 
			IAppFacade appFacade,
			IScheduler scheduler,
			IAppWorker appWorker,
			IConnectedAndShareViewModel connectedAndShareViewModel,
			ISharingControlsViewModel sharingControlsViewModel)
		{
			
			// The facade is initialized first. A failure in audio device setup is only logged, so
			// the window still opens.
			viewModel.WindowLoaded += () =>
			{
				appFacade.Initialize();
				try
				{
					viewModel.InitializeAudioDeviceManager();
				}
				catch(System.Exception exception)
				{
					logger.ErrorException("Unable to initialize audio device manager", exception);
				}
			};
			
			viewModel.ConnectRequested += (Code code) =>
			{
				appFacade.ConnectToMediaScape(code);
				// Connecting is set once the request has been issued; Connected is set later by
				// the OnConnected callback.
				viewModel.Connecting = true;
			};
			viewModel.DisconnectRequested += appFacade.DisconnectFromMediaScape;
			
			sharingControlsViewModel.ShareRequested += appFacade.StartSharingToScreen;
			sharingControlsViewModel.UnshareRequested += appFacade.StopSharingToScreen;
			
			viewModel.ShutdownRequested += appFacade.BeginShutdown;
			
			viewModel.DismissWelcomeRequested += appFacade.FinishWelcoming;
			
			viewModel.WheresTheCodeRequested += () =>
			{				
				// The popup opens in its "DisplayTheCode" state with no server selected. The
				// requested list arrives through OnServerListChanged, which fills
				// AvailableServers.
				viewModel.WheresTheCodePopupState = "DisplayTheCode";
				viewModel.SelectedServerIdentifier = null;
				viewModel.WheresTheCodePopupVisible = true;
				appFacade.LoadServerList();
			};
				
			viewModel.DisplayCodeRequested += (String serverId) =>
			{
				// The popup switches to its countdown state and is hidden through appWorker 10000
				// ms (10 s) later.
				viewModel.WheresTheCodePopupState = "LookForTheCodeCountdown";
				scheduler.RunAfterMillis(10000, appWorker, () =>
				{
					viewModel.WheresTheCodePopupVisible = false;
				});
				// The entered code is cleared before the facade is asked to display a code on the
				// chosen server.
				viewModel.ClearCode();
				appFacade.DisplayCodeForServer(serverId);
			};

			// One outside click closes the code popup, the disconnected message and the settings
			// popover at once, each only if it is showing.
			viewModel.OutsideOfPopupClicked += () =>
			{
				if (viewModel.WheresTheCodePopupVisible)
				{
					viewModel.WheresTheCodePopupVisible = false;
				}
				if (viewModel.ShowDisconnectedMessage)
				{
					viewModel.ShowDisconnectedMessage = false;
				}
				if (viewModel.SettingsViewModel.PopoverVisible)
				{
					viewModel.SettingsViewModel.PopoverVisible = false;
				}
			};

			viewModel.DismissFinishedSharingPopupRequested += (bool dontShowPopupAgain) =>
			{
				appFacade.DismissFinishedSharingReminder(dontShowPopupAgain);
			};
			
			// From here on, facade events are wired to view-model methods or property setters that
			// take the reported value unchanged.
			appFacade.OnNeedsWelcome(viewModel.BecomeWelcoming);
			appFacade.OnNoWantWelcome(viewModel.NoWantWelcoming);
			appFacade.OnFinishWelcome(viewModel.CloseWelcomeAndShowConnectionView);
			appFacade.OnConnected(() =>
			{
				viewModel.Connected = true;
			});
			appFacade.OnInvalidCode(viewModel.InvalidCodeEntered);

			appFacade.OnFailedToConnect(viewModel.FailedToConnect);
			appFacade.OnUserLimitExceeded(viewModel.UserLimitExceeded);
			
			appFacade.OnDisconnected(viewModel.BecomeDisconnected);
			appFacade.OnServerNotificationReceived(viewModel.DisplayServerNotification);
			appFacade.OnServerListChanged((List<ServerInfo> servers) =>
			{
				viewModel.AvailableServers = servers;
			});
			appFacade.OnScreensAvailableChanged((int numScreens) =>
			{
				sharingControlsViewModel.ScreensAvailable = numScreens;
			});
			appFacade.OnScreenOffsetChanged((int offset) =>
			{
				sharingControlsViewModel.ScreenOffset = offset;
			});
			appFacade.OnSharingStatusChanged((int[] screens) =>
			{
				sharingControlsViewModel.SharingToScreens = screens;
			});
			appFacade.OnCurrentCodeChanged((Code code) =>
			{
				viewModel.Code = code;
			});

			appFacade.OnConnectedServerNameChanged(name =>
			{
				connectedAndShareViewModel.ConnectedServerName = name;
			});
			
			appFacade.OnAudioEnabledChanged(audioEnabled =>
			{
				connectedAndShareViewModel.AudioEnabled = audioEnabled;
			});
			
			appFacade.OnShuttingDown(viewModel.BecomeShuttingDown);
			appFacade.OnShutdown(viewModel.ShutdownApplication);

			appFacade.OnRemindFinishedSharing(flag =>
			{
				viewModel.FinishedSharingPopupVisible = flag;
			});
			
		}
	}
}
