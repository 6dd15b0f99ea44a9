using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;

/// <summary>The deployment process as a release froze it.</summary>
public record GetDeploymentProcessSnapshotRequest(SpaceId SpaceId, DeploymentProcessId DeploymentProcessId)
    : IRequest<GetDeploymentProcessSnapshotRequest, GetDeploymentProcessSnapshotResponse>;
