/*
 * Holds an optional field reference with no emptiness check of its own.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class ObjectFieldEnvSource
    {
        public FieldRef? FieldRef { get; set; }
    }
}
