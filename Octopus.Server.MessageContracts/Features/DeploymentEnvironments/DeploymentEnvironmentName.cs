/*
 * Wraps an environment name string in its own type; unlike the id type, it does not implement
 * IIdTinyType.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.DeploymentEnvironments;

/// <summary>The name of an environment.</summary>
public class DeploymentEnvironmentName : CaseInsensitiveStringTinyType
{
    public DeploymentEnvironmentName(string value) : base(value)
    {
    }
}
