/*
 * Wraps a deployment tool id string in its own type, based on CaseInsensitiveStringTinyType.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;

public class DeploymentToolId : CaseInsensitiveStringTinyType
{
    public DeploymentToolId(string value) : base(value)
    {
    }
}
