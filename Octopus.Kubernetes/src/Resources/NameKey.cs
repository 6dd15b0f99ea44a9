/*
 * Names an object and one key within it, as used by config map and secret references. Both values
 * are trimmed on read.
 */
namespace Octopus.Kubernetes.Resources
{
    class NameKey
    {
        private string? name;
        private string? key;

        public string? Name
        {
            get => name.GetTrimmedField();
            set => name = value;
        }

        public string? Key
        {
            get => key.GetTrimmedField();
            set => key = value;
        }
    }
}
