/*
 * Wraps a FieldRef as the value source of a field-based environment variable.
 */
namespace Octopus.Kubernetes.Resources
{
    class FieldRefEnvSource
    {
        public FieldRef? FieldRef { get; set; }
    }
}
