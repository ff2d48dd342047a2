/*
 * Turns one JSON text into the matching message object. It reads the message_type field first,
 * then deserializes the whole text again into the class chosen for that type. Unknown types are
 * logged and yield null, so code that calls this, such as the channel or the REST client, can
 * receive null as a message. The method is virtual, so a subclass can replace it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
namespace VirtualPuck.Messages {
    public class MessageParser {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public virtual IVirtualPuckMessage ParseJson(string json) {
            // The cast expects a JSON object at the top level. An array or a scalar fails with
            // InvalidCastException. An object without a message_type property fails on .Value with
            // a NullReferenceException. These inputs throw instead of returning null.
            var jobject = (JObject) JsonConvert.DeserializeObject(json);
            var type = jobject.Property("message_type").Value.ToString();
            switch (type) {
                case "ping_response":
                    return JsonConvert.DeserializeObject<PingResponse>(json);
                case "client_status":
                    return JsonConvert.DeserializeObject<ClientStatus>(json);
                case "start_streaming":
                    return JsonConvert.DeserializeObject<StartStreaming>(json);
                case "stop_streaming":
                    return JsonConvert.DeserializeObject<StopStreaming>(json);
                case "server_location":
                    return JsonConvert.DeserializeObject<ServerLocation>(json);
                case "invalid_code":
                    return JsonConvert.DeserializeObject<InvalidCode>(json);
                case "disconnect":
                    return JsonConvert.DeserializeObject<Disconnect>(json);
                case "heartbeat":
                    return JsonConvert.DeserializeObject<Heartbeat>(json);
                case "server_list":
                    return JsonConvert.DeserializeObject<ServerList>(json);
                case "max_client_count_exceeded":
                    return JsonConvert.DeserializeObject<MaxClientCountExceeded>(json);
                // The wire name server_notice maps to the ServerNotification class, so the switch
                // label, not the class name, must match what the server sends.
                case "server_notice":
                    return JsonConvert.DeserializeObject<ServerNotification>(json);
                case "confirm_connection":
                    return JsonConvert.DeserializeObject<ConfirmConnection>(json);
                case "not_connected":
                    return JsonConvert.DeserializeObject<NotConnected>(json);
                // No exception is thrown here. An unmatched type, for example "ping_request",
                // returns null after the type and the full JSON are logged.
                default:
                    logger.Error("No handler defined for message_type={0}. JSON={1}", type, json);
                    return null;
            }
        }
    }
}
