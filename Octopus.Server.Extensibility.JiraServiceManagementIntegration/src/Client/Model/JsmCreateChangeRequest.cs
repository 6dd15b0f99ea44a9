/*
 * Shapes the JSON body posted to create a JSM request: the desk and request type ids plus the
 * field values, where fixed summary and description fields sit beside arbitrary extra fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    internal class JsmCreateChangeRequestPayload
    {
        public JsmCreateChangeRequestPayload(string serviceDeskId, string requestTypeId)
        {
            ServiceDeskId = serviceDeskId;
            RequestTypeId = requestTypeId;
        }

        [JsonProperty("serviceDeskId")]
        public string ServiceDeskId { get; set; }
        
        [JsonProperty("requestTypeId")]
        public string RequestTypeId { get; set; }
        
        [JsonProperty("requestFieldValues")]
        public RequestFieldValues RequestFieldValues { get; set; }
    }

    internal class RequestFieldValues
    {
        [JsonProperty("summary")]
        public string Summary { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Json.NET writes each entry as a sibling property, so an entry keyed 'priority' is
        /// serialized next to summary and description rather than as a nested object.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object?> AdditionalFields { get; set; }
    }
}
