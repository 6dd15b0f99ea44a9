using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Git;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

namespace Octopus.Core.Features.Runbooks;

/// <summary>
/// Runs a runbook kept in Git as it is at the ref given: a snapshot of it at that ref (its process
/// as read there kept as the snapshot's frozen process), then for
/// each run a runbook run with its queued "RunbookRun" server task (carrying the run's tenant), whose
/// arguments carry the run's choices and the package versions and Git refs selected.
/// </summary>
public class RunGitRunbookCommandHandler(
    VersionControlledRunbookStore repository,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments,
    IDocumentStore<RunbookSnapshot, string> snapshots,
    IDocumentStore<RunbookProcess, RunbookProcessIdentifier> processes,
    IDocumentStore<RunbookRun, string> runbookRuns,
    IDocumentStore<ServerTask, string> tasks)
    : IHandleCommand<RunGitRunbookCommand, RunGitRunbookResponse>
{
    public async Task<RunGitRunbookResponse> Handle(RunGitRunbookCommand command, CancellationToken cancellationToken)
    {
        var (runbook, process) = await GetRunbookByNameInGitRequestV1Handler.Find(repository, command.ProjectId, command.GitRef, r => r.Id.Value == command.RunbookId.Value, command.RunbookId.Value, cancellationToken);
        var frozen = new RunbookProcess((await processes.AllocateId(cancellationToken)).Value, runbook.SpaceId, runbook.ProjectId) { OwnerId = runbook.Id.Value, RunbookId = runbook.Id.Value, IsFrozen = true, Steps = process.Steps };
        await processes.Add(frozen, cancellationToken);
        var snapshot = new RunbookSnapshot(await snapshots.AllocateId(cancellationToken), runbook.SpaceId, runbook.ProjectId, command.GitRef.Value) { GitRef = command.GitRef.Value, RunbookId = runbook.Id.Value, FrozenRunbookProcessId = frozen.Id };
        await snapshots.Add(snapshot, cancellationToken);

        var runs = new List<RunbookRunResource>();
        foreach (var item in command.Runs)
            runs.Add(await RunRunbookCommandV1Handler.Queue(runbook, snapshot, item.EnvironmentId, item.TenantId, item.QueueTime, runId => new { RunbookRunId = runId, TenantId = item.TenantId?.Value, item.SkipActions, item.SpecificMachineIds, item.ExcludedMachineIds, item.ForcePackageDownload, item.UseGuidedFailure, DebugMode = item.DebugMode?.Value, Priority = item.Priority?.Value, item.FormValues, item.QueueTimeExpiry, GitRef = command.GitRef.Value, command.SelectedPackages, command.SelectedGitResources },
                environments, runbookRuns, tasks, cancellationToken));

        return new RunGitRunbookResponse(runs.ToArray());
    }
}
