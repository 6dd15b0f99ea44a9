/*
 * Holds one DNS option as a name and a value, trimming both when they are set rather than when
 * they are read.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodDNSConfigOption : IHasValue
    {
        string? name;

        /// <summary>
        /// JSON uses "key" for this property; a null name stays null after the trim.
        /// </summary>
        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        [JsonProperty("key")]
        public string? Name
        {
            get => name;
            set => name = value?.Trim();
        }

        [YamlIgnore]
        public bool NameValid => !string.IsNullOrWhiteSpace(Name);

        string? value;

        [YamlMember(ScalarStyle = ScalarStyle.DoubleQuoted)]
        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        public string? Value
        {
            get => value;
            set => this.value = value?.Trim();
        }

        /// <summary>
        /// True when either side is non-blank, so an option with only a value has values yet fails
        /// NameValid.
        /// </summary>
        public bool HasValues() => !string.IsNullOrWhiteSpace(Name) || !string.IsNullOrWhiteSpace(Value);
    }
}
