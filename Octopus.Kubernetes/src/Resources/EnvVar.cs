/*
 * An environment variable with a literal value, bound from JSON "value" and always double-quoted
 * in YAML so inputs such as "true" or "8080" stay strings.
 */
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class EnvVar : EnvVarBase
    {
        [JsonProperty("value")]
        [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
        public string? Value { get; set; }
    }
}
