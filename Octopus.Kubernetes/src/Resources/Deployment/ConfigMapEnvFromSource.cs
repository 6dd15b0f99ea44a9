/*
 * Turns the inherited Key and Option into a ConfigMapRef, or null when Key is null.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    internal class ConfigMapEnvFromSource : EnvFromSourceBase
    {
        public EnvSource ConfigMapRef => Key == null ? null : new EnvSource
        {
            Name = Key,
            Optional = Option
        };
    }
}
