/*
 * Builds a deployment and its server task from the release, project and environment loaded from
 * their stores. The deployment id is allocated before the task because the task's arguments must
 * name the deployment, while the deployment must name the task's id. The task is stored first,
 * then the deployment, and a resource describing both is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.Deployments;

/// <summary>
/// Creates the deployment of a release to an environment and queues its "Deploy" server task
/// (at the queue time asked for, or now), with the command's choices as the task's arguments.
/// </summary>
public class CreateDeploymentCommandHandler(
    IReadOnlyDocumentStore<Release, ReleaseId> releases,
    IReadOnlyDocumentStore<Project, string> projects,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments,
    IDocumentStore<Deployment, DeploymentId> deployments,
    IDocumentStore<ServerTask, string> tasks)
    : IHandleCommand<CreateDeploymentCommand, CreateDeploymentResponse>
{
    public async Task<CreateDeploymentResponse> Handle(CreateDeploymentCommand command, CancellationToken cancellationToken)
    {
        // The release is loaded first because the project is found through the release's
        // ProjectId.
        var release = await releases.GetAsync(command.ReleaseId, cancellationToken);
        var project = await projects.GetAsync(release.ProjectId.Value, cancellationToken);
        // The environment is loaded only for its name, which is used in the task description and
        // the deployment name.
        var environment = await environments.GetAsync(command.EnvironmentId.Value, cancellationToken);
        // Allocating this id now resolves the mutual reference: the task arguments carry it, and
        // the deployment made later uses it as its key.
        var deploymentId = await deployments.AllocateId(cancellationToken);

        // The anonymous object becomes the task's JSON arguments, with its property names as keys.
        // For example, with no tenant, TenantId is null. A null QueueTime falls back to the
        // current UTC time, so the task can run at once.
        var task = new ServerTask(await tasks.AllocateId(cancellationToken), "Deploy", JObject.FromObject(new { DeploymentId = deploymentId.Value, TenantId = command.TenantId?.Value, command.SkipActions, command.SpecificMachineIds, command.ExcludedMachineIds, command.ForcePackageDownload, command.ForcePackageRedeployment, command.UseGuidedFailure, Priority = command.Priority?.Value, command.FormValues, command.QueueTimeExpiry }), command.QueueTime ?? DateTimeOffset.UtcNow)
        {
            // The task's space comes from the project, not from the command.
            ProjectId = release.ProjectId,
            EnvironmentId = command.EnvironmentId,
            SpaceId = project.SpaceId,
            TenantId = command.TenantId,
            Description = $"Deploy {project.Name} release {release.Version} to {environment.Name}"
        };
        // Stored before the deployment, so the task id the deployment refers to already exists.
        await tasks.Add(task, cancellationToken);

        // For example, an environment named "Production" gives the name "Deploy to Production".
        var deployment = new Deployment(deploymentId, $"Deploy to {environment.Name}", release.ProjectId, release.Id, command.EnvironmentId, task.Id)
        {
            SpaceId = project.SpaceId,
            TenantId = command.TenantId,
            DeploymentProcessId = release.ProjectDeploymentProcessSnapshotId?.Value ?? string.Empty
        };
        await deployments.Add(deployment, cancellationToken);

        // The task's string id is converted to a ServerTaskId, and UseGuidedFailure is echoed back
        // from the command.
        return new CreateDeploymentResponse(new DeploymentResource
        {
            Id = deployment.Id,
            SpaceId = project.SpaceId,
            ProjectId = deployment.ProjectId,
            DeploymentProcessId = deployment.DeploymentProcessId,
            TaskId = task.Id.ToServerTaskId(),
            UseGuidedFailure = command.UseGuidedFailure
        });
    }
}
