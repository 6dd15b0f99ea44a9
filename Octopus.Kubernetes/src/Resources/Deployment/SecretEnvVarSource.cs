/*
 * Wraps a single name-and-key reference to a secret entry used by an environment variable.
 */
namespace Octopus.Kubernetes.Resources.Deployment;

internal class SecretEnvVarSource
{
    public NameKey SecretKeyRef { get; set; }
}
