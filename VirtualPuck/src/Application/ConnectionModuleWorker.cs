/*
 * Wraps an IConnectionModuleInterface so that work passes through an IAppWorker. Every command
 * method wraps its call to the inner module in appWorker.Do. Every event the inner module raises
 * is re-raised from this object inside appWorker.Do as well. The On...Changed and
 * OnUserLimitExceeded registration methods are the exception: they pass the handler straight to
 * the inner module without going through the worker. Initialize must be called before any events
 * can flow, because it is what attaches the forwarding handlers.
 */
using System;
using System.Collections.Generic;
using VirtualPuck.Application.Data;
using Action = System.Action;

namespace VirtualPuck.Application {
    public class ConnectionModuleWorker : IConnectionModule {
        private readonly IAppWorker appWorker;
        private readonly IConnectionModuleInterface connectionModule;

        public ConnectionModuleWorker(IAppWorker appWorker, IConnectionModuleInterface connectionModule) {
            this.appWorker = appWorker;
            this.connectionModule = connectionModule;
        }

        /// <summary>
        /// Subscribes to all six inner events before queueing the inner module's Initialize, so
        /// events raised while it initializes already have forwarders attached. Each call adds
        /// another set of forwarders, so calling this twice would re-raise every inner event twice.
        /// </summary>
        public void Initialize() {
            connectionModule.Connected += () => appWorker.Do(() => FireConnected());
            connectionModule.Disconnected += () => appWorker.Do(() => FireDisconnected());
            connectionModule.InvalidCodeEntered += () => appWorker.Do(() => FireInvalidCodeEntered());
            connectionModule.FailedToConnect += () => appWorker.Do(() => FireFailedToConnect());
            // The lambda captures the server list and passes on that same List instance, not a
            // copy.
            connectionModule.ServerListChanged += servers => appWorker.Do(() => FireServerListChanged(servers));
            connectionModule.NotificationReceived += value => appWorker.Do(() => FireNotificationReceived(value));
            appWorker.Do(() => connectionModule.Initialize());
        }

        public void ConnectToMediaScape(Code code) {
            appWorker.Do(() => connectionModule.ConnectToMediaScape(code));
        }

        public void DisconnectFromMediaScape() {
            appWorker.Do(() => connectionModule.DisconnectFromMediaScape());
        }

        public void ShutdownServerConnection() {
            appWorker.Do(() => connectionModule.ShutdownServerConnection());
        }

        /// <summary>
        /// Registration bypasses appWorker.Do, so the handler is attached to the inner module at
        /// once. It is not re-raised through the worker the way the six events are.
        /// </summary>
        public void OnCurrentCodeChanged(Action<Code> handler) {
            connectionModule.OnCurrentCodeChanged(handler);
        }

        public void OnConnectedServerNameChanged(Action<string> handler) {
            connectionModule.OnConnectedServerNameChanged(handler);
        }

        public void OnAudioEnabledChanged(Action<bool> handler) {
            connectionModule.OnAudioEnabledChanged(handler);
        }

        public void OnUserLimitExceeded(Action<int> handler) {
            connectionModule.OnUserLimitExceeded(handler);
        }

        public void UpdateCode(Code code) {
            appWorker.Do(() => connectionModule.UpdateCode(code));
        }

        public void UpdateConnectedServerName(string serverName) {
            appWorker.Do(() => connectionModule.UpdateConnectedServerName(serverName));
        }

        public void UpdateAudioEnabled(bool audioEnabled) {
            appWorker.Do(() => connectionModule.UpdateAudioEnabled(audioEnabled));
        }

        public void ClientStatusReceived() {
            appWorker.Do(() => connectionModule.ClientStatusReceived());
        }

        public void DisplayCodeForServer(string serverId) {
            appWorker.Do(() => connectionModule.DisplayCodeForServer(serverId));
        }

        public void TrackServerHeartbeat() {
            appWorker.Do(() => connectionModule.TrackServerHeartbeat());
        }

        public void LoadServerList() {
            appWorker.Do(() => connectionModule.LoadServerList());
        }

        public void UserLimitExceeded(int limit) {
            appWorker.Do(() => connectionModule.UserLimitExceeded(limit));
        }

        public void ServerNotificationReceived(string notification) {
            appWorker.Do(() => connectionModule.ServerNotificationReceived(notification));
        }

        /// <summary>
        /// Raised inside appWorker.Do after the inner module's Connected event fires, once for each
        /// time Initialize has been called.
        /// </summary>
        public event Action Connected;

        public event Action Disconnected;

        public event Action InvalidCodeEntered;

        public event Action FailedToConnect;

        public event Action<List<ServerInfo>> ServerListChanged;

        public event Action<string> NotificationReceived;

        /// <summary>
        /// A C# event with no subscribers is null, so each Fire method checks before invoking to
        /// avoid a NullReferenceException. These methods run inside appWorker.Do through the
        /// forwarders set up in Initialize.
        /// </summary>
        private void FireConnected() {
            if (Connected != null) {
                Connected();
            }
        }

        private void FireDisconnected() {
            if (Disconnected != null) {
                Disconnected();
            }
        }

        private void FireInvalidCodeEntered() {
            if (InvalidCodeEntered != null) {
                InvalidCodeEntered();
            }
        }

        private void FireFailedToConnect() {
            if (FailedToConnect != null) {
                FailedToConnect();
            }
        }

        private void FireServerListChanged(List<ServerInfo> servers) {
            if (ServerListChanged != null) {
                ServerListChanged(servers);
            }
        }

        private void FireNotificationReceived(string value) {
            if (NotificationReceived != null) {
                NotificationReceived(value);
            }
        }
    }
}
