using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Projects;

/// <summary>Which deployment targets a deployment may go on without, and whether it may have none.</summary>
public class DeploymentConnectivityPolicy
{
    public ReferenceCollection TargetRoles { get; set; } = new();
    public bool ExcludeUnhealthyTargets { get; set; }
    public bool AllowDeploymentsToNoTargets { get; set; }
    public SkipMachineBehavior SkipMachineBehavior { get; set; }
}
