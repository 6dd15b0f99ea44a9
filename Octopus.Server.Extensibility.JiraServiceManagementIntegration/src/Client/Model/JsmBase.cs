/*
 * Holds the shape common to JSM request responses: the service desk id, the links and the list of
 * requested field values, with typed lookup by label or by field id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    internal class JsmBase
    {
        [JsonProperty("serviceDeskId")]
        public string ServiceDeskId { get; set; }

        [JsonProperty("requestFieldValues")]
        public List<JsmRequestedField> RequestFields { get; set; }

        [JsonProperty("_links")]
        public Links Links { get; set; }

        public T? GetRequestedFieldByLabel<T>(string label)
        {
            // Takes the first field whose label matches exactly and case-sensitively; a null
            // RequestFields or no match returns default, and a null label argument throws.
            var field = RequestFields?.FirstOrDefault(field => label.Equals(field.Label, StringComparison.InvariantCulture));
            if (field != null)
            {
                return field.GetAsType<T>();
            }
            return default;
        }
        
        public T? GetRequestedFieldByFieldId<T>(string fieldId)
        {
            // Follows the same first-match, case-sensitive rule as the label lookup, but compares
            // FieldId.
            var field = RequestFields?.FirstOrDefault(field => fieldId.Equals(field.FieldId, StringComparison.InvariantCulture));
            if (field != null)
            {
                return field.GetAsType<T>();
            }
            return default;
        }
    }

    internal class JsmRequestedField
    {
        [JsonProperty("fieldId")]
        public string FieldId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public JToken? Value { get; set; }

        public T? GetAsType<T>()
        {
            // Json.NET converts the raw value; a missing value yields default, and a value that
            // cannot convert to T throws.
            return Value != null ? Value.ToObject<T?>() : default;
        }
    }
}
