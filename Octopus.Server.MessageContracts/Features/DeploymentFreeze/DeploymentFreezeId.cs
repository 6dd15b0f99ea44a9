/*
 * Wraps a deployment freeze id string in its own id type.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.DeploymentFreeze;

public class DeploymentFreezeId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentFreezeId(string value) : base(value)
    {
    }
}
