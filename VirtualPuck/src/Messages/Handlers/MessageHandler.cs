/*
 * Routes each message the server raises to the handler for its type. The constructor subscribes to
 * the server's MessageReceived event, so routing starts as soon as the object exists. RouteMessage
 * switches on the message_type string, casts the message to the matching class and calls that
 * handler's Handle synchronously on the thread that raised the event. Null messages and
 * unrecognised types are dropped without error.
 */
using VirtualPuck.Model;

namespace VirtualPuck.Messages.Handlers
{
    public class MessageHandler
    {
        private readonly IServer server;

        private readonly ClientStatusHandler clientStatusHandler;
        private readonly StartStreamingHandler startStreamingHandler;
        private readonly StopStreamingHandler stopStreamingHandler;
        private readonly DisconnectHandler disconnectHandler;
        private readonly HeartbeatHandler heartbeatHandler;
        private readonly NotConnectedHandler notConnectedHandler;
        private readonly InvalidCodeHandler invalidCodeHandler;
        private readonly MaxClientCountExceededHandler maxClientCountExceededHandler;
        private readonly ServerNotificationHandler serverNotificationHandler;
        private readonly ConnectConfirmedHandler connectConfirmedHandler;

        public MessageHandler(IServer server,
            ClientStatusHandler clientStatusHandler,
            StartStreamingHandler startStreamingHandler,
            StopStreamingHandler stopStreamingHandler,
            DisconnectHandler disconnectHandler,
            HeartbeatHandler heartbeatHandler,
            NotConnectedHandler notConnectedHandler,
            InvalidCodeHandler invalidCodeHandler,
            MaxClientCountExceededHandler maxClientCountExceededHandler,
            ServerNotificationHandler serverNotificationHandler,
            ConnectConfirmedHandler connectConfirmedHandler)
        {
            this.server = server;
            this.clientStatusHandler = clientStatusHandler;
            this.startStreamingHandler = startStreamingHandler;
            this.stopStreamingHandler = stopStreamingHandler;
            this.disconnectHandler = disconnectHandler;
            this.heartbeatHandler = heartbeatHandler;
            this.notConnectedHandler = notConnectedHandler;
            this.invalidCodeHandler = invalidCodeHandler;
            this.maxClientCountExceededHandler = maxClientCountExceededHandler;
            this.serverNotificationHandler = serverNotificationHandler;
            this.connectConfirmedHandler = connectConfirmedHandler;

            // Subscribing only after every handler field is assigned means RouteMessage never runs
            // with an unassigned handler.
            this.server.MessageReceived += RouteMessage;
        }

        /// <summary>
        /// Nothing here catches exceptions, so one thrown by a handler, such as
        /// StartStreamingHandler's InvalidOperationException, propagates back to whoever raised
        /// MessageReceived.
        /// </summary>
        private void RouteMessage(IVirtualPuckMessage msg)
        {
            if (msg == null) return;

            // The tag alone selects the cast. A message whose tag does not match its class, such
            // as a Heartbeat object carrying "disconnect", throws InvalidCastException here. A tag
            // with no case, such as "connect_request", falls out of the switch and nothing
            // happens.
            switch (msg.message_type)
            {
                case "client_status":
                    clientStatusHandler.Handle((ClientStatus) msg);
                    break;
                case "start_streaming":
                    startStreamingHandler.Handle((StartStreaming) msg);
                    break;
                case "stop_streaming":
                    stopStreamingHandler.Handle((StopStreaming) msg);
                    break;
                case "disconnect":
                    disconnectHandler.Handle((Disconnect) msg);
                    break;
                case "heartbeat":
                    heartbeatHandler.Handle((Heartbeat) msg);
                    break;
                case "not_connected":
                    notConnectedHandler.Handle((NotConnected) msg);
                    break;
                case "invalid_code":
                    invalidCodeHandler.Handle((InvalidCode) msg);
                    break;
                case "max_client_count_exceeded":
                    maxClientCountExceededHandler.Handle((MaxClientCountExceeded) msg);
                    break;
                // The tag and the class name differ here ("server_notice" versus
                // ServerNotification), as they do for "confirm_connection" below; only the tag
                // decides the route.
                case "server_notice":
                    serverNotificationHandler.Handle((ServerNotification) msg);
                    break;
                case "confirm_connection":
                    connectConfirmedHandler.Handle((ConfirmConnection) msg);
                    break;
            }
        }
    }
}
