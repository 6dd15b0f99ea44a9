using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>How a deployment's priority is chosen, e.g. "LifecycleDefault".</summary>
public class PriorityModeValue : CaseInsensitiveStringTinyType
{
    public PriorityModeValue(string value) : base(value)
    {
    }
}
