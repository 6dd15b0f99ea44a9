/*
 * Builds the context the recovery agent is given for one server task. The space name is always
 * read, and then the task's name picks a branch. A deployment task gives its project and the steps
 * of its process snapshot. A runbook run gives its project, runbook name, Git reference and
 * snapshot steps. Any other task leaves the project, steps and runbook fields unset, and the
 * project name is read last only if a branch set a project id.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.AI.Plugins;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Spaces;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Deployments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.AI;

/// <summary>
/// Tells the recovery agent what a server task ran: its space, and for a deployment or a runbook
/// run, its project and the frozen process, read through the same plugins the model calls.
/// </summary>
public class AIChatContextFactory(
    IMediator mediator,
    DeploymentProcessAIPlugin deploymentProcessAiPlugin,
    RunbookProcessAIPlugin runbookProcessAiPlugin,
    IReadOnlyDocumentStore<Space, string> spaces,
    IReadOnlyDocumentStore<Project, string> projects) : IAIChatContextFactory
{
    public async Task<AIChatProjectContext> GetProjectContextForServerTask(SpaceId spaceId, ServerTaskId serverTaskId, CancellationToken cancellationToken)
    {
        var space = await spaces.GetOrNullAsync(spaceId.Value, cancellationToken);
        // SpaceName stays null when no space has this id; the context is still built and returned.
        var context = new AIChatProjectContext { SpaceId = spaceId, SpaceName = space?.Name! };
        var task = (await mediator.Request(new GetServerTaskRequest(serverTaskId), cancellationToken)).Task;

        if (task.Name == "Deploy")
        {
            // The deployment id comes from the task's arguments, while the process snapshot is
            // read by server task id through the plugin the model also calls.
            var deployment = (await mediator.Request(new GetDeploymentByIdRequest(task.Arguments["DeploymentId"].ToString()!.ToDeploymentId(), spaceId), cancellationToken)).Deployment;
            context.ProjectId = deployment.ProjectId;
            var process = (await deploymentProcessAiPlugin.GetDeploymentProcessSnapshot(serverTaskId.Value, cancellationToken)).DeploymentProcess;
            context.Steps = process.Steps.Select(ToStepInfo).ToList();
        }
        else if (task.Name == "RunbookRun")
        {
            var run = (await mediator.Request(new GetRunbookRunByIdRequest(spaceId, task.Arguments["RunbookRunId"].ToString()!.ToRunbookRunId()), cancellationToken)).RunbookRun;
            var snapshot = (await mediator.Request(new GetRunbookSnapshotByIdRequest(spaceId, run.RunbookSnapshotId.ToRunbookSnapshotId()), cancellationToken)).RunbookSnapshot;
            context.ProjectId = run.ProjectId;
            context.IsRunbookContext = true;
            context.RunbookName = snapshot.Name;
            // GitRef stays null for a snapshot with no Git reference.
            context.GitRef = snapshot.GitReference?.GitRef.ToGitUnknownRef()!;
            var process = await runbookProcessAiPlugin.GetRunbookProcessSnapshot(serverTaskId.Value, cancellationToken);
            // Only steps that are DeploymentStepResource are kept; any other kind of step in the
            // runbook process is left out of the context.
            context.Steps = process.Steps.OfType<DeploymentStepResource>().Select(ToStepInfo).ToList();
        }

        // Null unless one of the two branches ran, so other tasks get no project lookup; a project
        // id that matches no project leaves ProjectName null.
        if (context.ProjectId != null)
            context.ProjectName = (await projects.GetOrNullAsync(context.ProjectId.Value, cancellationToken))?.Name!;
        return context;
    }

    /// <summary>
    /// Type lists each distinct action type once, in order of first appearance: actions of types A,
    /// B, A give "A, B".
    /// </summary>
    static DeploymentStepInfo ToStepInfo(DeploymentStepResource step) => new()
    {
        Name = step.Name,
        Type = string.Join(", ", step.Actions.Select(a => a.ActionType).Distinct()),
        Actions = step.Actions.Select(a => new DeploymentActionInfo { Name = a.Name, ActionType = a.ActionType }).ToList()
    };
}
