using System.Collections.Generic;
using VirtualPuck.Application.Data;

namespace VirtualPuck.Application
{
    /// <summary>
    /// State changes arrive both as events and through On… callback registrations, so listeners may
    /// need both.
    /// </summary>
    public interface IConnectionModule
    {
        event System.Action Connected;
        event System.Action Disconnected;
        event System.Action InvalidCodeEntered;
        event System.Action FailedToConnect;
        event System.Action<List<ServerInfo>> ServerListChanged;
        event System.Action<string> NotificationReceived;
        void Initialize();

        // Attempts to (re-)connect to the MediaScape server
        void ConnectToMediaScape(Code code);

        // Disconnects from the MediaScape. Any active sharing sessions and audio connection will
        // be terminated as well
        void DisconnectFromMediaScape();

        // Sends a disconnect message to the server that has the current code. This should be
        // called before closing VirtualPuck.
        void ShutdownServerConnection();

        void OnCurrentCodeChanged(System.Action<Code> handler);
        void OnConnectedServerNameChanged(System.Action<string> handler);
        /// <summary>
        /// The Update… methods pair with the On… registrations above them; code and server name
        /// changes are pushed through them.
        /// </summary>
        void UpdateCode(Code code);
        void UpdateConnectedServerName(string serverName);
        /// <summary>
        /// Gets the status of the clients (what sub-clients *should* be running) and reports back
        /// to StatusModule.
        /// </summary>
        void ClientStatusReceived();
        void DisplayCodeForServer(string serverId);

        void TrackServerHeartbeat();

        void LoadServerList();
        /// <summary>
        /// limit is the user count reported as exceeded; OnUserLimitExceeded handlers receive it.
        /// </summary>
        void UserLimitExceeded(int limit);
        void OnUserLimitExceeded(System.Action<int> action);
        void ServerNotificationReceived(string notification);
        /// <summary>
        /// Pairs with UpdateAudioEnabled below.
        /// </summary>
        void OnAudioEnabledChanged(System.Action<bool> handler);
        void UpdateAudioEnabled(bool audioEnabled);
    }

    /// <summary>The module's own side of the worker pattern: the same members as IConnectionModule.</summary>
    public interface IConnectionModuleInterface : IConnectionModule
    {
    }
}
