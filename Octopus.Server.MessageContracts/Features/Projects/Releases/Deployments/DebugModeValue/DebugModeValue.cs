using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DebugModeValue;

/// <summary>Whether an execution runs in debug mode.</summary>
public class DebugModeValue : CaseInsensitiveStringTinyType
{
    public DebugModeValue(string value) : base(value)
    {
    }
}
