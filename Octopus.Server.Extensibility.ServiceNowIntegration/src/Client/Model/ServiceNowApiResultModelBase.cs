/*
 * Base for ServiceNow result records, holding each record's sys_id and marking entries that arrive
 * as a __meta object rather than data.
 */
using Newtonsoft.Json;
using NodaTime;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ServiceNowApiResultModelBase
    {
        [JsonConstructor]
        public ServiceNowApiResultModelBase(ServiceNowSysId sysId)
        {
            SysId = sysId;
        }

        [JsonProperty("sys_id")]
        public ServiceNowSysId SysId { get; set; }

        [JsonProperty("__meta")]
        public object? Meta { get; set; }

        /// <summary>
        /// Any non-null __meta value marks the entry as metadata, which RemoveMetaEntries drops
        /// from query results.
        /// </summary>
        [JsonIgnore]
        public bool IsMeta => Meta != null;
    }
}
