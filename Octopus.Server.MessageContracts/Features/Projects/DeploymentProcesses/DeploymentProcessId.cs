using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;

/// <summary>The id of a deployment process, or of the snapshot of it that a release froze.</summary>
public class DeploymentProcessId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public DeploymentProcessId(string value) : base(value)
    {
    }
}
