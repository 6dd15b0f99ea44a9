/*
 * Models a change request record returned by ServiceNow. Each field is held as a value and
 * display-value pair, mapped from its JSON name. Derived accessors and ToString read those pairs
 * without throwing when a field is absent.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    [DebuggerDisplay("{ToString()}")]
    public class ServiceNowChangeResponsePayload : ServiceNowApiResultModelBase
    {
        /// <summary>
        /// Newtonsoft deserializes through this constructor, so the sys id arrives through its
        /// parameter and every other field is set afterwards through its setter.
        /// </summary>
        [JsonConstructor]
        public ServiceNowChangeResponsePayload(ServiceNowSysId sysId) : base(sysId)
        {
        }

        /// <summary>
        /// Builds a payload locally rather than from JSON. The sys id is a fresh random GUID
        /// string, and only the short description is set, so Number, State and the other fields
        /// stay null.
        /// </summary>
        public ServiceNowChangeResponsePayload(string shortDescription) : base(new ServiceNowSysId(Guid.NewGuid().ToString()))
        {
            ShortDescription = new ServiceNowValueString(shortDescription);
        }

        [JsonProperty("number")]
        public ServiceNowValueString Number { get; set; }

        [JsonProperty("short_description")]
        public ServiceNowValueString ShortDescription { get; set; }

        [JsonProperty("state")]
        public ServiceNowValue<decimal> State { get; set; }

        [JsonProperty("active")]
        public ServiceNowValue<bool> Active { get; set; }

        [JsonProperty("type")]
        public ServiceNowValueString Type { get; set; }
        
        [JsonProperty("start_date")]
        public ServiceNowValue<DateTime?> PlannedStart { get; set; }

        [JsonProperty("end_date")]
        public ServiceNowValue<DateTime?> PlannedEnd { get; set; }

        /// <summary>
        /// Returns null rather than throwing when Number is absent.
        /// </summary>
        [JsonIgnore]
        public string ChangeNumber => Number?.Value;

        [JsonIgnore]
        public string ChangeStateDisplayValue => State?.DisplayValue;

        public override string ToString()
        {
            // A missing number or state prints as "none".
            return $"CR: {Number?.DisplayValue ?? "none"}, State: {State?.DisplayValue ?? "none"}, IsMeta: {IsMeta}";
        }
    }
}
