/*
 * Models the JSM response for a single request by adding the issue id and key, the request type
 * and the current status to the base fields.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    internal class JsmChangeResponsePayload : JsmBase
    {
        [JsonProperty("issueId")]
        public string IssueId { get; set; }

        [JsonProperty("issueKey")]
        public string IssueKey { get; set; }
        
        [JsonProperty("requestTypeId")]
        public string RequestTypeId { get; set; }
        
        /// <summary>
        /// A nested object that carries the status name and its category.
        /// </summary>
        [JsonProperty("currentStatus")]
        public CurrentStatus CurrentStatus { get; set; }
    }

    internal class CurrentStatus
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusCategory")]
        public string StatusCategory { get; set; }
    }
}
