using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>An action of a process, named by its id or by its name.</summary>
public class DeploymentActionIdOrName : CaseInsensitiveStringTinyType
{
    public DeploymentActionIdOrName(string value) : base(value)
    {
    }
}
