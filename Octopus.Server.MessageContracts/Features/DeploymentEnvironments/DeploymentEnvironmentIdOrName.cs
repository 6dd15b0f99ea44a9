using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>An environment named by its id or its name.</summary>
public class DeploymentEnvironmentIdOrName : CaseInsensitiveStringTinyType, IIdOrNameTinyType
{
    public DeploymentEnvironmentIdOrName(string value) : base(value)
    {
    }
}
