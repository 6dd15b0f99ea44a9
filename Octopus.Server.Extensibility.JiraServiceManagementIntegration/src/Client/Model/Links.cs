/*
 * Carries the self and web URLs returned in a JSM entity's _links object.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    public class Links
    {
        [JsonProperty("self")]
        public string Self { get; set; }

        [JsonProperty("web")]
        public string Web { get; set; }
    }
}
