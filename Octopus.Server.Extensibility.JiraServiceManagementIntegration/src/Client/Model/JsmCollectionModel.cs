/*
 * Wraps JSM list responses: Size is the count reported by the service, and Values holds the
 * deserialized items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model
{
    public class JsmCollectionModel<TValue>
    {
        [JsonProperty("size")]
        public int Size { get; set; }
        [JsonProperty("values")]
        public IEnumerable<TValue> Values { get; set; }
    }
}
