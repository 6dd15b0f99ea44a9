/*
 * Refers to a named object; the name is trimmed on read.
 */
namespace Octopus.Kubernetes.Resources
{
    class LocalObjectReference
    {
        private string? name;

        public string? Name
        {
            get => name.GetTrimmedField();
            set => name = value;
        }
    }
}
