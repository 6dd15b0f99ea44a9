/*
 * A deployment process: its typed id, its project, and its list of steps.
 */
using System.Collections.Generic;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.MessageContracts.Features.Projects.DeploymentProcesses;

public class DeploymentProcessResource
{
    public required DeploymentProcessId Id { get; init; }
    public required ProjectId ProjectId { get; init; }
    /// <summary>
    /// Defaults to an empty list, so readers can enumerate it without a null check unless it is set
    /// to null.
    /// </summary>
    public List<DeploymentStepResource> Steps { get; init; } = [];
}
