/*
 * Supplies the shared variable name. The name is bound from JSON "key", trimmed on read and always
 * double-quoted in YAML.
 */
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class EnvVarBase
    {
        private string? name;

        [JsonProperty("key")]
        [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
        public string? Name
        {
            get => name.GetTrimmedField();
            set => name = value;
        }
    }
}
