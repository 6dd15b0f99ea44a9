/*
 * An environment variable whose value comes from a pod field. Value holds the field path and is
 * hidden from YAML. It is emitted only as ValueFrom.FieldRef.FieldPath.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    /// <summary>
    /// structure from https://kubernetes.io/docs/tasks/configure-pod-container/environment-variable-expose-pod-information/#use-pod-fields-as-values-for-environment-variables
    /// </summary>
    class EnvVarFromSourceFieldRef : EnvVarBase
    {
        private string? value;

        [YamlIgnore]
        public string? Value
        {
            get => value.GetTrimmedField();
            set => this.value = value;
        }

        /// <summary>
        /// Creates a new wrapper on every read, so the reference is present even when Value is
        /// empty.
        /// </summary>
        public FieldRefEnvSource ValueFrom => new()
        {
            FieldRef = new FieldRef()
            {
                FieldPath = Value
            },
        };
    }
}
