/*
 * Facade between the view and the application modules. Command methods connect and disconnect,
 * start and stop sharing per screen, finish the welcome flow and begin shutdown. Each On method
 * registers a handler for a matching change or event, such as screen count, sharing status (an
 * array of screen numbers), code, server name, server list or user limit. LoadServerList and
 * DisplayCodeForServer fetch or show server data, and their results arrive through the registered
 * handlers.
 */
using System;
using System.Collections.Generic;
using VirtualPuck.Application.Data;

namespace VirtualPuck.Application
{
    public interface IAppFacade
    {
        /// <summary>
        /// Expected to run before the other commands, so register handlers first if early events
        /// matter.
        /// </summary>
        void Initialize();
        void ConnectToMediaScape(Code code);
        void DisconnectFromMediaScape();
        void StartSharingToScreen(int screen);
        void StopSharingToScreen(int screen);

        void BeginShutdown();

        void OnScreensAvailableChanged(Action<int> handler);
        void OnScreenOffsetChanged(Action<int> handler);
        void OnConnected(Action handler);
        void OnDisconnected(Action handler);
        void OnSharingStatusChanged(Action<int[]> handler);
        void OnCurrentCodeChanged(Action<Code> handler);
        void OnConnectedServerNameChanged(Action<string> handler);
        void OnAudioEnabledChanged(Action<bool> handler);
        void OnServerNotificationReceived(Action<string> handler);
        void LoadServerList();
        void OnShutdown(Action handler);
        void OnInvalidCode(Action action);
        void OnFailedToConnect(Action action);
        void OnUserLimitExceeded(Action<int> handler);
        void OnNeedsWelcome(Action action);
        void OnNoWantWelcome(Action action);
        void OnFinishWelcome(Action action);
        void FinishWelcoming(bool dontShowAgain);
        void OnServerListChanged(Action<List<ServerInfo>> handler);
        void DisplayCodeForServer(string serverId);
        void OnShuttingDown(Action handler);
        void OnDontShowFinishedSharingPopup(Action handler);
        /// <summary>
        /// The flag comes from the finished-sharing reminder's choice.
        /// </summary>
        void DismissFinishedSharingReminder(bool flag);
        void OnRemindFinishedSharing(Action<bool> handler);
    }
}
