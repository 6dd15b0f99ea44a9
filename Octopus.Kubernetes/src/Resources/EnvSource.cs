/*
 * A named source reference with an optional flag. Both values are trimmed on read and become null
 * when empty. The reference counts as set only when Name has content.
 */
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    public class EnvSource : IHasValue
    {
        private string? name;
        private string? optional;

        public string? Name
        {
            get => name.GetTrimmedOrNullField();
            set => name = value;
        }

        /// <summary>
        /// Plain style writes "true" or "false" unquoted, so YAML reads the flag as a boolean.
        /// </summary>
        [YamlMember(ScalarStyle = ScalarStyle.Plain)]
        public string? Optional
        {
            get => optional.GetTrimmedOrNullField();
            set => optional = value;
        }

        public bool HasValues()
        {
            return Name != null;
        }
    }
}
