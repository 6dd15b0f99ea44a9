using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Model.Projects;

/// <summary>A package of an action of the process, named by the action and the package reference.</summary>
public class DeploymentActionPackage(DeploymentActionIdOrName deploymentActionId, PackageReferenceIdOrName? packageReferenceId)
{
    public DeploymentActionIdOrName DeploymentActionId { get; private set; } = deploymentActionId;
    public PackageReferenceIdOrName? PackageReferenceId { get; private set; } = packageReferenceId;
}
