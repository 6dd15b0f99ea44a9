/*
 * Holds the three parts of a Kubernetes API type, group, version and kind, as strings set once in
 * the constructor, with no checks on null or empty values.
 */
namespace Octopus.Observability.Models
{
    public class GroupVersionKind
    {
        public GroupVersionKind(string group, string version, string kind)
        {
            Group = group;
            Version = version;
            Kind = kind;
        }
        
        public string Group { get; private set; }
        public string Version { get; private set; }
        public string Kind { get; private set; }
    }
}
