/*
 * Represents a ServiceNow field as its raw value plus display text, matching the value and
 * display_value pair in JSON. The string and sys id subclasses narrow the type.
 */
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ServiceNowValue<T>
    {
        [JsonConstructor]
        public ServiceNowValue()
        {
        }

        public ServiceNowValue(T value, string displayValue = null)
        {
            // Without display text it falls back to the value's ToString, so true gives "True". A
            // null value with no display text leaves it null.
            DisplayValue = displayValue ?? value?.ToString();
            Value = value;
        }

        [JsonProperty("value")]
        public T Value { get; set; }

        [JsonProperty("display_value")]
        public string DisplayValue { get; set; }
    }

    public class ServiceNowValueString : ServiceNowValue<string>
    {
        [JsonConstructor]
        public ServiceNowValueString()
        {
        }

        public ServiceNowValueString(string value, string displayValue = null) : base(value, displayValue)
        {
        }
    }

    public class ServiceNowSysId : ServiceNowValueString
    {
        /// <summary>
        /// A sys id's display text is always the id itself, and there is no parameterless
        /// constructor, so JSON reading goes through the converter.
        /// </summary>
        public ServiceNowSysId(string value) : base(value, value)
        {
        }
    }
}
