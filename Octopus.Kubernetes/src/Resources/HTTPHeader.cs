/*
 * One HTTP header pair. The name is bound from JSON "key", and both name and value are trimmed on
 * read.
 */
using Newtonsoft.Json;

namespace Octopus.Kubernetes.Resources
{
    class HTTPHeader
    {
        private string? name;
        private string? value;

        [JsonProperty("key")]
        public string? Name
        {
            get => name.GetTrimmedField();
            set => name = value;
        }

        public string? Value
        {
            get => value.GetTrimmedField();
            set => this.value = value;
        }
    }
}
