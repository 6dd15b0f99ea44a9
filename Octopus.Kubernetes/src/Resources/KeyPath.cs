/*
 * A key and path pair. The key is trimmed on read, while Path is bound from JSON "Value" and kept
 * exactly as given.
 */
using Newtonsoft.Json;

namespace Octopus.Kubernetes.Resources
{
    class KeyPath
    {
        private string? key;

        public string? Key
        {
            get => key.GetTrimmedField();
            set => key = value;
        }

        [JsonProperty("Value")]
        public string? Path { get; set; }
    }
}
