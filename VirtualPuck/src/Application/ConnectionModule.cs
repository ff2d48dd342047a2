/*
 * Manages the client's connection to a MediaScape server: it looks up host, port and code in the
 * registry, opens the server connection and guards each phase with a scheduler timer run on the
 * app worker. A connect timer fails the attempt unless ClientStatusReceived arrives first. That
 * first status marks AppState connected and starts a heartbeat watchdog, which
 * TrackServerHeartbeat keeps pushing back. Disconnects send a request and force a shutdown two
 * seconds later if still connected. Failures and state changes reach listeners as events, and
 * Initialize must run once so that server disconnects and server-list changes are relayed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using NLog;
using VirtualPuck.Application.Data;
using VirtualPuck.Model;
using VirtualPuck.Registry;
using VirtualPuck.Utils;

namespace VirtualPuck.Application
{
    public class ConnectionModule : IConnectionModuleInterface, IConnectionModule
    {
        public virtual event Action Connected;
        public virtual event Action Disconnected;
        public virtual event Action InvalidCodeEntered;
        public virtual event Action FailedToConnect;
        public virtual event Action<string> NotificationReceived;

        /// <summary>
        /// Milliseconds an attempt may wait for its first ClientStatusReceived before the
        /// ScheduleConnectTimeout callback clears state and raises FailedToConnect.
        /// </summary>
        public const int ConnectTimeoutMillis = 8000;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by the static constructor to 15000 ms, or 5000 ms in simulator or dev mode; it is
        /// public and writable, so other code can change it before a watchdog is scheduled.
        /// </summary>
        public static int HeartbeatTimeoutMillis;

        static ConnectionModule()
        {
            HeartbeatTimeoutMillis = 15000;

            // Shorter heartbeat timeout when we're in simulator mode or dev mode
            if (RuntimeConfig.IsSimMode() || RuntimeConfig.IsDevMode())
            {
                HeartbeatTimeoutMillis = 5000;
            }
        }

        private readonly IServer server;
        private readonly AppState appState;
        private readonly IScheduler scheduler;
        private readonly IRegistry registry;
        private readonly IAppWorker appWorker;
        private readonly Clock clock;
        /// <summary>
        /// Each canceller is null when no timer of its kind is pending; the Clear methods cancel
        /// and null them, and ScheduleHeartbeatTimeout only arms a new watchdog while the heartbeat
        /// one is null.
        /// </summary>
        private ICancellable disconnectTimeoutCanceller;
        private ICancellable heartbeatTimeoutCanceller;
        /// <summary>
        /// Holds the time of the previous heartbeat, and stays default(DateTime) until the first
        /// one, so TrackServerHeartbeat skips the gap calculation on that first call.
        /// </summary>
        private DateTime lastTime;
        private ICancellable connectTimeoutCanceller;

        public ConnectionModule(IServer server, AppState appState, IScheduler scheduler, IRegistry registry, IAppWorker appWorker, Clock clock)
        {
            this.server = server;
            this.appState = appState;
            this.scheduler = scheduler;
            this.registry = registry;
            this.appWorker = appWorker;
            this.clock = clock;
        }

        /// <summary>
        /// Call this once after construction; until then, server disconnects do not update
        /// AppState.Connected and neither Disconnected nor ServerListChanged is relayed. A second
        /// call subscribes again, so each event would fire twice.
        /// </summary>
        public void Initialize()
        {
            server.Disconnected += delegate
            {
                // Connected is cleared before subscribers run, so handlers see the disconnected
                // state, and the delayed check in DisconnectFromMediaScape then finds nothing to
                // force.
                appState.Connected = false;
                if(Disconnected != null) {
                    Disconnected();
                }
            };
            appState.ServerListChanged += (List<ServerInfo> servers) =>
            {
                if(ServerListChanged != null) {
                    ServerListChanged(servers);
                }
            };
        }

        public virtual void ConnectToMediaScape(Code code)
        {
            try
            {
                // An unknown code surfaces as InvalidCodeException from this lookup and raises
                // InvalidCodeEntered; any other exception from the lookup or from Connect ends in
                // FailedToConnect.
                ServerConnectionInfo connectionInfo = registry.RetrieveServerConnectionInfo(code);
                appState.MediaScapeAddress = connectionInfo.Host;
                // The timer is armed before Connect, so an acknowledgement that arrives during or
                // right after Connect finds a timer to cancel.
                ScheduleConnectTimeout();
                server.Connect(connectionInfo.Host, connectionInfo.Port, connectionInfo.Code);
            }
            catch (InvalidCodeException e)
            {
                logger.Info("Invalid code '{0}'", e.Code);
                if(InvalidCodeEntered != null) {
                    InvalidCodeEntered();
                }
            }
            catch (Exception e)
            {
                logger.ErrorException("Unexpected error", e);
                FireFailedToConnect();
            }

        }

        private void FireFailedToConnect()
        {
            if (FailedToConnect != null)
            {
                FailedToConnect();
            }
        }

        /// <summary>
        /// This event is private, so only OnUserLimitExceeded can subscribe; it carries the limit
        /// reported by the server.
        /// </summary>
        private event Action<int> UserLimitReached;
        public void UserLimitExceeded(int limit)
        {
            logger.Debug("Max client count exceeded. There are already {0} connections to this Virtual PUCK environment.", limit);
            // Cancelling the connect timer here stops the same attempt from also being reported
            // through FailedToConnect once the timer expires.
            ClearConnectionTimeout();
            if(UserLimitReached != null) {
                UserLimitReached(limit);
            }
        }

        public virtual void OnUserLimitExceeded(Action<int> action)
        {
            UserLimitReached += action;
        }

        /// <summary>
        /// Logs the gap since the previous heartbeat and flags gaps over six seconds (heartbeats at
        /// 10:00:00 and 10:00:07 give 7 s, which is flagged). It then restarts the watchdog, so the
        /// timeout is measured from the latest heartbeat.
        /// </summary>
        public void TrackServerHeartbeat()
        {
            DateTime now = clock.Now;
            if (lastTime != default(DateTime))
            {
                TimeSpan elapsedTime = now - lastTime;
                logger.Debug("Time since last heartbeat: {0}", elapsedTime.TotalSeconds);
                if (elapsedTime.TotalSeconds > 6D) {
                    logger.Debug("Long delay between heartbeats: {0}", elapsedTime.TotalSeconds);  
                }
            }
            lastTime = now;
            ResetHeartbeatTimeout();
        }

        private void ScheduleHeartbeatTimeout()
        {
            // Don't schedule heartbeat timeout if we're in simulator mode or dev mode
            if (RuntimeConfig.IsSimMode() || RuntimeConfig.IsDevMode())
            {
                return;
            }

            // Returns without rescheduling while a watchdog is pending, so ResetHeartbeatTimeout
            // must clear it first for the deadline to move.
            if (heartbeatTimeoutCanceller != null)
            {
                return;
            }

            // On expiry it goes through DisconnectFromMediaScape, so the server is asked to
            // disconnect before any forced shutdown.
            heartbeatTimeoutCanceller = scheduler.RunAfterMillis(HeartbeatTimeoutMillis, appWorker, delegate
            {
                logger.Info("Server hasn't sent a heartbeat in over {0} millis; Disconnecting.", HeartbeatTimeoutMillis);
                DisconnectFromMediaScape();
            });
        }

        private void ScheduleConnectTimeout()
        {
            // The previous attempt's timer is cancelled, so only the latest attempt can time out.
            ClearConnectionTimeout();
            // On expiry it resets AppState and closes the connection quietly before telling
            // listeners that the attempt failed.
            connectTimeoutCanceller = scheduler.RunAfterMillis(ConnectTimeoutMillis, appWorker, delegate
            {
                logger.Info("Server hasn't acknowledged our connection after {0} millis; Disconnecting.", ConnectTimeoutMillis);
                appState.Clear();
                server.DisconnectQuietly();
                FireFailedToConnect();
            });
        }


        /// <summary>
        /// Sends a disconnect request, then checks again after 2000 ms; if the server Disconnected
        /// handler from Initialize has not cleared AppState.Connected by then, the connection is
        /// torn down locally.
        /// </summary>
        public virtual void DisconnectFromMediaScape()
        {
            server.RequestDisconnect();
            disconnectTimeoutCanceller = scheduler.RunAfterMillis(2000, appWorker, delegate
            {
                if (appState.Connected)
                {
                    logger.Info("Delayed action - still appear to be connected after {0} milliseconds, forcing shutdown", 2000);
                    ShutdownServerConnection();
                }
            });
        }

        public virtual void LoadServerList()
        {
            try
            {
                // Only the registry read is guarded; if it throws, the assignment never happens,
                // AppState keeps its previous list and FailedToConnect is raised.
                appState.Servers = registry.RetrieveServerList();
            }
            catch (Exception e)
            {
                logger.ErrorException("Error loading server list", e);
                if (FailedToConnect != null)
                {
                    FailedToConnect();
                }
            }
        }

        /// <summary>
        /// Cancels the disconnect and heartbeat timers before clearing state, so neither fires
        /// later against a connection that is gone.
        /// </summary>
        public virtual void ShutdownServerConnection()
        {
            ClearDisconnectTimeout();
            ClearHeartbeatTimeout();
            appState.Clear();
            server.Disconnect();
        }

        /// <summary>
        /// These subscribe straight to AppState events, so the handlers stay attached to AppState
        /// and not to this module.
        /// </summary>
        public void OnCurrentCodeChanged(Action<Code> handler)
        {
            appState.CurrentCodeChanged += handler;
        }

        public void OnConnectedServerNameChanged(Action<string> handler)
        {
            appState.ConnectedServerNameChanged += handler;
        }

        public void OnAudioEnabledChanged(Action<bool> handler)
        {
            appState.AudioEnabledChanged += handler;
        }

        public void UpdateCode(Code code)
        {
            appState.Code = code;
        }

        public void UpdateConnectedServerName(string serverName)
        {
            appState.ConnectedServerName = serverName;
        }

        public void UpdateAudioEnabled(bool audioEnabled)
        {
            appState.AudioEnabled = audioEnabled;
        }

        /// <summary>
        /// Every status cancels the connect timer. Only the first one after a disconnected state
        /// sets Connected, starts the heartbeat watchdog and raises Connected, so later statuses
        /// raise no repeat event.
        /// </summary>
        public void ClientStatusReceived()
        {
            ClearConnectionTimeout();
            if (!appState.Connected)
            {
                appState.Connected = true;
                ScheduleHeartbeatTimeout();
                if (Connected != null)
                {
                    Connected();
                }
            }
        }

        /// <summary>
        /// A registry failure here is reported through FailedToConnect, the same event used for
        /// connection failures.
        /// </summary>
        public void DisplayCodeForServer(string serverId)
        {
            try
            {
                registry.DisplayCodeForServer(serverId);
            }
            catch (Exception e)
            {
                logger.ErrorException("FAILED to display code for serverId " + serverId, e);
                if (FailedToConnect != null)
                {
                    FailedToConnect();
                }
            }
        }

        private void ClearDisconnectTimeout()
        {
            if (disconnectTimeoutCanceller != null)
            {
                disconnectTimeoutCanceller.Cancel();
                disconnectTimeoutCanceller = null;
            }
        }

        private void ClearHeartbeatTimeout()
        {
            if (heartbeatTimeoutCanceller != null)
            {
                heartbeatTimeoutCanceller.Cancel();
                heartbeatTimeoutCanceller = null;
            }
        }

        /// <summary>
        /// Clearing first is required because ScheduleHeartbeatTimeout keeps any timer already
        /// pending.
        /// </summary>
        private void ResetHeartbeatTimeout()
        {
            ClearHeartbeatTimeout();
            ScheduleHeartbeatTimeout();
        }

        private void ClearConnectionTimeout()
        {
            if (connectTimeoutCanceller != null)
            {
                connectTimeoutCanceller.Cancel();
                connectTimeoutCanceller = null;
            }
        }

        public void ServerNotificationReceived(string notification)
        {
            logger.Debug("Received notification: " + notification);
            if(NotificationReceived != null) {
                NotificationReceived(notification);
            }
        }

        public event Action<List<ServerInfo>> ServerListChanged;
    }
}
