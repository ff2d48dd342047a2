/*
 * Imitates a server connection locally. Connect fills a ClientStatus record from the code.
 * ShareToScreen and UnshareToScreen edit the record's screen list, start or stop local streaming
 * through the ISharingModule taken from the service locator, and then push the record through
 * ClientStatusHandler as if the server had sent it. The constructor creates one clientStatus, and
 * every call shares it. Connect must run before sharing, because it creates the screen array that
 * the share methods read. The other calls only log, except Disconnect, which also raises
 * Disconnected.
 */
using System;
using System.Linq;
using VirtualPuck.Application.Data;
using VirtualPuck.Messages;
using VirtualPuck.Messages.Handlers;
using VirtualPuck.Utils;
using CommonServiceLocator;
using System.Collections.Generic;
using NLog;
using VirtualPuck.View;
using VirtualPuck.Application;

namespace VirtualPuck.Server
{
    /// <summary>
    /// Simulated Server. This class responds the same way the real server would,
    /// but does not attempt to connect to a remote server.
    /// </summary>
    public class SimServer: Model.IServer
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created once and never replaced, so the handler receives the same object on every
        /// update.
        /// </summary>
        private ClientStatus clientStatus;

        public SimServer()
        {
            clientStatus = new ClientStatus();
            clientStatus.client_id = "Sim Client";
        }

        public void Connect(string theAddress, int port, Code code)
        {
            Logger.Info("PRETENDING to connect address={0} port={1} code={2}", theAddress, port, code.Value);
            clientStatus.code = code.Value;
            // The screen count comes from the code: "2222" gives 2, "3333" gives 3, "4444" gives
            // 4, and any other value, including "1111", keeps 1.
            clientStatus.number_of_screens = 1;

            if (code.Value == "2222")
            {
                clientStatus.number_of_screens = 2;
            }
            if (code.Value == "3333")
            {
                clientStatus.number_of_screens = 3;
            }
            if (code.Value == "4444")
            {
                clientStatus.number_of_screens = 4;
            }

            // The name includes the count; for example, code "3333" gives "Sim Server au 3".
            clientStatus.server_name = "Sim Server au " + clientStatus.number_of_screens;
            // Each connect starts with no shared screens.
            clientStatus.sharing_to_screens = new int[0];
            
            // Reports straight away, so listeners see the connected state just as they would after
            // a real connect.
            SimulateClientStatusUpdate();
        }

        /// <summary>
        /// The handler is resolved from ServiceLocator.Current on every call, so the locator must
        /// be configured before Connect runs.
        /// </summary>
        private void SimulateClientStatusUpdate()
        {
            ClientStatusHandler handler = ServiceLocator.Current.GetInstance<ClientStatusHandler>();
            handler.Handle(clientStatus);
        }

        private void SimulateStartStreaming(int port, int mouseUdpPort, StreamingMode mode)
        {
            ISharingModule sharingModule = ServiceLocator.Current.GetInstance<ISharingModule>();
            sharingModule.StartStreamingToPort(port, mouseUdpPort, mode);
        }

        private void SimulateStopStreaming()
        {
            ISharingModule sharingModule = ServiceLocator.Current.GetInstance<ISharingModule>();
            sharingModule.StopStreaming();
        }

        public void RequestDisconnect()
        {
            Logger.Info("PRETENDING to request disconnect");
        }

        public void DisconnectQuietly()
        {
            Logger.Info("PRETENDING to disconnect quietly");
        }

        public event Action Disconnected;

        public void Disconnect()
        {
            Logger.Info("PRETENDING to disconnect");
            // With no subscribers the event field is null, so the event is invoked only when
            // someone is listening.
            if (Disconnected != null)
            {
                Disconnected.Invoke();
            }
        }

        public void Ping()
        {
            /// no-op
        }

        /// <summary>
        /// A screen that is already shared does not restart streaming, but a status update is still
        /// sent. Each newly added screen calls StartStreamingToPort again with the same ports and
        /// mode, so sharing screen 1 and then screen 2 starts it twice.
        /// </summary>
        public void ShareToScreen(int screen)
        {
            Logger.Info("PRETENDING to share to screen {0}", screen);

            /// if not already sharing to this screen, add it and start streaming
            if (!clientStatus.sharing_to_screens.Contains(screen))
            {
                // Work with a copy so the array never gets mutated
                List<int> screens = new List<int>(clientStatus.sharing_to_screens);
                screens.Add(screen);
                clientStatus.sharing_to_screens = screens.ToArray();

                // Uses the fixed simulated ports defined on MainWindow.
                SimulateStartStreaming(MainWindow.SIM_STREAMING_PORT, MainWindow.SIM_MOUSE_SYNC_PORT, StreamingMode.COMBINED_AV_V1);
            }

            SimulateClientStatusUpdate();
        }

        public void UnshareToScreen(int screen)
        {
            Logger.Info("PRETENDING to unshare from screen {0}", screen);

            // Removing any shared screen stops streaming, whatever remains. For example, with [1,
            // 2] shared, unsharing 1 leaves [2] and still calls StopStreaming. An unknown screen
            // only triggers a status update.
            if (clientStatus.sharing_to_screens.Contains(screen))
            {
                // Work with a copy so the array never gets mutated
                List<int> screens = new List<int>(clientStatus.sharing_to_screens);
                screens.Remove(screen);
                clientStatus.sharing_to_screens = screens.ToArray();
                
                SimulateStopStreaming();
            }
            
            SimulateClientStatusUpdate();
        }

        public void Heartbeat()
        {
            Logger.Info("PRETENDING to heartbeat");
        }

        public event Action<IVirtualPuckMessage> MessageReceived;
    }
}
