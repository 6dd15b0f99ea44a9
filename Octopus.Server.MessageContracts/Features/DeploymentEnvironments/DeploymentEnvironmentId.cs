/*
 * Wraps an environment id string in its own type, which also implements IIdTinyType.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>The id of an environment.</summary>
public class DeploymentEnvironmentId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentEnvironmentId(string value) : base(value)
    {
    }
}
