/*
 * An environment variable whose value is read from a config map key. Value holds the map name and
 * Option holds the key, and both are hidden from YAML. They reach the manifest only through
 * ValueFrom, which nests them under a config map key reference.
 */
using Octopus.Kubernetes.Resources.Deployment;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class EnvFromSourceConfigMap : EnvVarBase
    {
        private string? value;
        private string? option;

        [YamlIgnore]
        public string? Value
        {
            get => value.GetTrimmedField();
            set => this.value = value;
        }

        [YamlIgnore]
        public string? Option
        {
            get => option.GetTrimmedField();
            set => option = value;
        }

        /// <summary>
        /// Creates a new object on every read and never returns null. Option becomes the key and
        /// Value becomes the map name. The ! operators only silence nullability warnings and do not
        /// check for null.
        /// </summary>
        public ConfigMapEnvVarSource? ValueFrom => new()
        {
            ConfigMapKeyRef = new NameKey()
            {
                Key = Option!,
                Name = Value!
            },
        };
    }
}
