using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects;

/// <summary>The id of an action of a deployment process.</summary>
public class DeploymentActionId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentActionId(string value) : base(value)
    {
    }
}
