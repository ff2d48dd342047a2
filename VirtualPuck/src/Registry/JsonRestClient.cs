/*
 * Sends a JSON body by HTTP POST and returns the raw response text. Transport errors are turned
 * into RegistryCommunicationException.
 */
using NLog;
using RestSharp;
using StringUtils;
namespace VirtualPuck.Registry {
    public class JsonRestClient {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public virtual string Post(string baseUrl, string resource, string jsonText) {
            // Each call creates a new client with a 4000 ms timeout.
            var restClient = new RestClient {
                Timeout = 4000
            };
            restClient.BaseUrl = new System.Uri(baseUrl);
            var request = new RestRequest(Method.POST);
            request.Resource = resource;
            logger.Debug("Posting to baseUrl {0}/{1}: {2}", baseUrl, resource, jsonText);
            request.AddParameter("application/json", jsonText, ParameterType.RequestBody);
            IRestResponse response = restClient.Execute(request);
            logger.Debug("Response: {0}", response.Content);
            // Only ErrorException is checked. A reply with an HTTP error status but no exception
            // returns its Content, which then goes to the parser.
            if (response.ErrorException != null) {
                throw new RegistryCommunicationException("Error posting to {0}/{1} body={2}".Fuse(baseUrl, resource, jsonText), response.ErrorException);
            }
            return response.Content;
        }
    }
}
