using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.DeploymentTargetTag;

/// <summary>The id of a deployment target tag.</summary>
public class DeploymentTargetTagId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentTargetTagId(string value) : base(value)
    {
    }
}
