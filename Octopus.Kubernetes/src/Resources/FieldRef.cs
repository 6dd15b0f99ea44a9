/*
 * Carries the pod field path that a field-based environment variable reads.
 */
namespace Octopus.Kubernetes.Resources
{
    class FieldRef
    {
        public string? FieldPath { get; set; }
    }
}
