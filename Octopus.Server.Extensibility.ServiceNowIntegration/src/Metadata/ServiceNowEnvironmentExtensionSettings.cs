/*
 * Holds one per-environment flag, serialized by Newtonsoft under the JSON key
 * ServiceNowChangeControlled.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Metadata
{
    public class ServiceNowEnvironmentExtensionSettings
    {
        [JsonProperty("ServiceNowChangeControlled")]
        public bool ChangeControlled { get; set; }
    }
}
