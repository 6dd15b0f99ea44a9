/*
 * Carries one deployment as read-only data: initializers must set the ids and the process id,
 * while the server task id and the guided-failure flag are optional.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Deployments;

public class DeploymentResource
{
    public required DeploymentId Id { get; init; }
    public required SpaceId SpaceId { get; init; }
    public required ProjectId ProjectId { get; init; }
    public required string DeploymentProcessId { get; init; }
    /// <summary>
    /// Null is allowed here, so readers must check before using it.
    /// </summary>
    public ServerTaskId? TaskId { get; init; }
    public bool UseGuidedFailure { get; init; }
}
