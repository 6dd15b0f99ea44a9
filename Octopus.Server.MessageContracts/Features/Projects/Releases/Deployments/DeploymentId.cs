/*
 * Gives deployment ids their own type, so another id type can't be passed in its place.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

/// <summary>The id of a deployment.</summary>
public class DeploymentId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentId(string value) : base(value)
    {
    }
}
