using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    internal class ServiceDeskComment
    {
        public ServiceDeskComment(string body)
        {
            Body = body;
        }

        [JsonProperty("body")]
        public string Body { get; }

        // All work notes created via the API are publicly visible to customers in the customer portal.
        [JsonProperty("public")]
        public bool Public => true;
    }
}
