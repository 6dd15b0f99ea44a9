/*
 * Exposes the inherited Key and Option as a secret reference, building a new EnvSource on every
 * read and returning null when Key is null.
 */
namespace Octopus.Kubernetes.Resources.Deployment;

internal class SecretEnvFromSource : EnvFromSourceBase
{
    public EnvSource SecretRef
    {
        get
        {
            if (Key == null) return null;

            return new EnvSource
            {
                Name = Key,
                Optional = Option
            };
        }
    }
}
