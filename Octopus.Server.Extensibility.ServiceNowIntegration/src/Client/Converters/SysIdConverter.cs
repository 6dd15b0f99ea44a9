/*
 * Converts between JSON and ServiceNowSysId. Reading accepts only the object form and takes its
 * "value" field. Writing emits just the bare string, so the output is not the same shape as the
 * input.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Converters
{
    public class SysIdConverter : JsonConverter<ServiceNowSysId>
    {
        public override void WriteJson(JsonWriter writer, ServiceNowSysId value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value?.Value);
        }

        public override ServiceNowSysId ReadJson(JsonReader reader, Type objectType, ServiceNowSysId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Any token other than an object start, such as a bare string or null, yields a null
            // sys id.
            if (reader.TokenType == JsonToken.StartObject)
            {
                var sysIdJObject = (JObject)JToken.ReadFrom(reader);
                if (sysIdJObject == null)
                {
                    throw new JsonSerializationException("SysId field was null or empty");
                }

                // If the "value" key is missing, the sys id's Value and DisplayValue are both
                // null.
                var sysId = sysIdJObject.GetValue("value")?.Value<string>();

                return new ServiceNowSysId(sysId);
            }
            else
            {
                return null;
            }
        }
    }
}
