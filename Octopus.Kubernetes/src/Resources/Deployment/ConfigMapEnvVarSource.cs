/*
 * Wraps one NameKey under the ConfigMapKeyRef property.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class ConfigMapEnvVarSource
    {
        public NameKey ConfigMapKeyRef { get; set; }
    }
}
