/*
 * Holds the API group, version and kind that identify a Kubernetes resource type; all three are
 * set once by the constructor and marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class GroupVersionKindResource
{
    public GroupVersionKindResource(string group, string version, string kind)
    {
        Group = group;
        Version = version;
        Kind = kind;
    }

    [Required]
    public string Group { get; private set; }

    [Required]
    public string Version { get; private set; }

    [Required]
    public string Kind { get; private set; }
}
