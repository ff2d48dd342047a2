/*
 * Sends one message to the registry and returns the parsed reply: serialize to JSON, POST, then
 * parse. Errors from posting or parsing pass through to the caller, and a reply of unknown type
 * comes back as null.
 */
using VirtualPuck.Messages;
namespace VirtualPuck.Registry {
    public class MessageRestClient {
        private readonly JsonRestClient jsonRestClient;
        private readonly MessageParser messageParser;

        public MessageRestClient(JsonRestClient jsonRestClient, MessageParser messageParser) {
            this.jsonRestClient = jsonRestClient;
            this.messageParser = messageParser;
        }

        public virtual IVirtualPuckMessage SendMessage(string baseUrl, string resource, IVirtualPuckMessage msg) {
            string requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(msg);
            string responseJson = jsonRestClient.Post(baseUrl, resource, requestJson);
            return messageParser.ParseJson(responseJson);
        }
    }
}
