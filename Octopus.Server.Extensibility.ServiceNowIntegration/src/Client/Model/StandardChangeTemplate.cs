/*
 * Models a ServiceNow standard change template record, carrying its name and active flag as value
 * and display pairs.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    // https://developer.servicenow.com/dev.do#!/reference/api/tokyo/rest/c_TableAPI#table-schema-api

    public class StandardChangeTemplate : ServiceNowApiResultModelBase  // this is based on the table "std_change_producer_version"
    {
        public StandardChangeTemplate(ServiceNowSysId sysId) : base(sysId)
        {
        }

        [JsonProperty("name")]
        public ServiceNowValueString Name { get; set; }

        [JsonProperty("active")]
        public ServiceNowValue<bool> Active { get; set; }

        /// <summary>
        /// A missing active field counts as inactive, so only an explicit true returns true.
        /// </summary>
        public bool IsActive()
        {
            return Active?.Value ?? false;
        }
    }
}
