/*
 * A bulk environment source entry with a prefix plus a key and option that are kept out of YAML.
 * Each value is trimmed on read and becomes null when empty. The entry counts as set only when Key
 * has content.
 */
using Newtonsoft.Json;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class EnvFromSourceBase : IHasValue
    {
        private string? prefix;
        private string? key;
        private string? option;

        /// <summary>
        /// JSON input binds its "value" property to Prefix, so the serialized name differs from the
        /// C# name.
        /// </summary>
        [JsonProperty("value")]
        public string? Prefix
        {
            get => prefix.GetTrimmedOrNullField();
            set => prefix = value;
        }

        [YamlIgnore]
        public string? Key
        {
            get => key.GetTrimmedOrNullField();
            set => key = value;
        }

        [YamlIgnore]
        public string? Option
        {
            get => option.GetTrimmedOrNullField();
            set => option = value;
        }

        /// <summary>
        /// Virtual so that derived types can widen the test; a prefix or option on its own does not
        /// make the entry count.
        /// </summary>
        public virtual bool HasValues()
        {
            return Key != null;
        }
    }
}
