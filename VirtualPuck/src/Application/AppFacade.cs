/*
 * Fronts the application's modules for the view layer: most methods forward commands and handler
 * subscriptions to the connection, sharing or welcome module, or to AppState. Initialize brings
 * the modules up in a fixed order, with the single-instance check first and the app worker started
 * before the sharing, connection and welcome modules. Shutdown has two steps. BeginShutdown raises
 * ShuttingDown and, when connected, waits for the Disconnected event before DoShutdown cleans up
 * and raises the private Shutdown event. When not connected, DoShutdown runs at once.
 */
using System;
using System.Collections.Generic;
using NLog;
using VirtualPuck.Application.Data;
using VirtualPuck.Config;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public class AppFacade : IAppFacade
    {
        private readonly AppState appState;
        private readonly IAppWorker appWorker;
        private readonly ConfigModule configModule;
        private readonly IConnectionModule connectionModule;
        private readonly ISharingModule sharingModule;
        private readonly WelcomeModule welcomeModule;
        private readonly SingleAppEnforcer singleAppEnforcer;
        private readonly ClientEnvironmentInfoLogger clientEnvironmentInfoLogger;

        private static readonly Logger Logger = global::NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised at the start of BeginShutdown, before any disconnect or cleanup.
        /// </summary>
        public event Action ShuttingDown;

        /// <summary>
        /// Raised last in DoShutdown, after the app worker has been stopped; handlers can join only
        /// through OnShutdown.
        /// </summary>
        private event Action Shutdown;

        public AppFacade(AppState appState, IAppWorker appWorker, ISharingModule sharingModule,
                         IConnectionModule connectionModule, ConfigModule configModule, WelcomeModule welcomeModule, 
                         SingleAppEnforcer singleAppEnforcer, ClientEnvironmentInfoLogger clientEnvironmentInfoLogger)
        {
            this.appState = appState;
            this.appWorker = appWorker;
            this.sharingModule = sharingModule;
            this.connectionModule = connectionModule;
            this.configModule = configModule;
            this.welcomeModule = welcomeModule;
            this.singleAppEnforcer = singleAppEnforcer;
            this.clientEnvironmentInfoLogger = clientEnvironmentInfoLogger;
        }

        public void Initialize()
        {
            singleAppEnforcer.EnforceSingleAppInstance();
            configModule.Initialize();
            appWorker.Start();
            sharingModule.Initialize();
            connectionModule.Initialize();
            welcomeModule.Initialize();
            // Any disconnect, whether requested or not, stops streaming, and this handler stays
            // subscribed for the life of the facade.
            OnDisconnected(() =>
            {
                sharingModule.StopStreaming();
            });
            clientEnvironmentInfoLogger.LogClientEnvironmentInfo();
        }

        /// <summary>
        /// Commands such as this one pass straight to the owning module with no checks of their
        /// own.
        /// </summary>
        public virtual void ConnectToMediaScape(Code code)
        {
            connectionModule.ConnectToMediaScape(code);
        }

        public virtual void DisconnectFromMediaScape()
        {
            connectionModule.DisconnectFromMediaScape();
        }

        public virtual void StartSharingToScreen(int screen)
        {
            sharingModule.StartSharingToScreen(screen);
        }

        public virtual void StopSharingToScreen(int screen)
        {
            sharingModule.StopSharingToScreen(screen);
        }

        public void OnCurrentCodeChanged(Action<Code> handler)
        {
            connectionModule.OnCurrentCodeChanged(handler);
        }

        public void OnConnectedServerNameChanged(Action<string> handler)
        {
            connectionModule.OnConnectedServerNameChanged(handler);
        }

        public void OnAudioEnabledChanged(Action<bool> handler)
        {
            connectionModule.OnAudioEnabledChanged(handler);
        }

        public void OnUserLimitExceeded(Action<int> handler)
        {
            connectionModule.OnUserLimitExceeded(handler);
        }

        public virtual void BeginShutdown()
        {
            Logger.Info("Begin Shutdown");

            // Null when no handler has subscribed through OnShuttingDown.
            if (ShuttingDown != null)
            {
                ShuttingDown();
            }

            if (appState.Connected)
            {
                Logger.Debug("Subscribing via OnDisconnected to handle final disconnect after server response");
                // Subscribing before DisconnectFromMediaScape is called means a Disconnected event
                // raised during that call still reaches the shutdown handler.
                OnDisconnected(HandleDisconnectWhenShuttingDown);

                Logger.Debug("Invoking DisconnectFromMediaScape");
                // Shutdown runs once the disconnect arrives, from the server or from the module's
                // 2000 ms disconnect timeout.
                connectionModule.DisconnectFromMediaScape();
            } else
            {
                Logger.Info("Not connected, so jumping straight to final shutdown.");
                // Not connected to anything, so jump straight to final shutdown
                DoShutdown();
            }


        }

        /// <summary>
        /// Each On* method attaches the handler directly to the module or AppState event, so the
        /// facade keeps no list of its own and has no method to detach one.
        /// </summary>
        public virtual void OnNeedsWelcome(Action handler)
        {
            welcomeModule.ShowWelcome += handler;
        }

        public virtual void OnNoWantWelcome(Action handler)
        {
            welcomeModule.NoWelcome += handler;
        }

        public virtual void OnFinishWelcome(Action handler)
        {
            welcomeModule.FinishWelcome += handler;
        }

        public virtual void FinishWelcoming(bool dontShowAgain)
        {
            // The welcome module receives the opposite flag: ticking "don't show again" (true)
            // passes false.
            welcomeModule.FinishWelcoming(!dontShowAgain);
        }

        public void LoadServerList()
        {
            connectionModule.LoadServerList();
        }

        public void OnServerListChanged(Action<List<ServerInfo>> handler)
        {
            connectionModule.ServerListChanged += handler;
        }

        public void DisplayCodeForServer(string serverId)
        {
            connectionModule.DisplayCodeForServer(serverId);
        }

        /// <summary>
        /// Screen count and screen offset events come from AppState, not from a module.
        /// </summary>
        public virtual void OnScreensAvailableChanged(Action<int> handler)
        {
            appState.NumberOfScreensChanged += handler;
        }

        public virtual void OnScreenOffsetChanged(Action<int> handler)
        {
            appState.ScreenOffsetChanged += handler;
        }

        public virtual void OnSharingStatusChanged(Action<int[]> handler)
        {
            sharingModule.SharingStatusChanged += handler;
        }

        public virtual void OnRemindFinishedSharing(Action<bool> handler)
        {
            sharingModule.RemindFinishedSharing += handler;
        }

        public void DismissFinishedSharingReminder(bool flag)
        {
            sharingModule.DismissFinishedSharingReminder(flag);
        }

        public virtual void OnDontShowFinishedSharingPopup(Action handler)
        {
            sharingModule.DontShowFinishedSharingPopup += handler;
        }

        public virtual void OnConnected(Action handler)
        {
            connectionModule.Connected += handler;
        }

        /// <summary>
        /// Initialize and BeginShutdown also attach their own handlers to this same Disconnected
        /// event, so all of them run on each disconnect while subscribed.
        /// </summary>
        public virtual void OnDisconnected(Action handler)
        {
            connectionModule.Disconnected += handler;
        }

        public virtual void OnShuttingDown(Action handler)
        {
            ShuttingDown += handler;
        }

        public virtual void OnShutdown(Action handler)
        {
            Shutdown += handler;
        }

        public void OnInvalidCode(Action action)
        {
            connectionModule.InvalidCodeEntered += action;
        }

        public void OnFailedToConnect(Action action)
        {
            connectionModule.FailedToConnect += action;
        }

        public void OnServerNotificationReceived(Action<string> handler)
        {
            connectionModule.NotificationReceived += handler;
        }

        /// <summary>
        /// Unsubscribes itself first, so a later Disconnected event cannot run DoShutdown a second
        /// time.
        /// </summary>
        void HandleDisconnectWhenShuttingDown()
        {
            Logger.Debug("Unsubscribing from connectionModule.Disconnected");
            connectionModule.Disconnected -= HandleDisconnectWhenShuttingDown;
            DoShutdown();
        }

        /// <summary>
        /// Cleanup runs in a set order: the config module, then streams, then the app worker, and
        /// only after that the Shutdown listeners. AppWorker.Stop lets work queued before it
        /// finish, and when called on the worker thread it does not wait.
        /// </summary>
        void DoShutdown()
        {
            Logger.Info("Doing shutdown");

            Logger.Debug("Cleaning up config module");
            configModule.Cleanup();

            Logger.Debug("Stopping streams");
            sharingModule.StopStreaming();

            Logger.Debug("Stopping app worker");
            appWorker.Stop();

            if (Shutdown != null)
            {
                Logger.Debug("Notifying shutdown listeners");
                Shutdown();
            }
            else
            {
                Logger.Debug("No shutdown listeners registered.");
            }
        }
    }
}
