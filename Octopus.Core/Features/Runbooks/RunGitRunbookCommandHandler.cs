using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Git;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Features.Runbooks;

/// <summary>
/// Runs a runbook kept in Git as it is at the ref given: a snapshot of it at that ref, then for
/// each run a runbook run with its queued "RunbookRun" server task, whose arguments carry the run's
/// choices and the package versions and Git refs selected.
/// </summary>
public class RunGitRunbookCommandHandler(
    VersionControlledRunbookStore repository,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments,
    IDocumentStore<RunbookSnapshot, string> snapshots,
    IDocumentStore<RunbookRun, string> runbookRuns,
    IDocumentStore<ServerTask, string> tasks)
    : IHandleCommand<RunGitRunbookCommand, RunGitRunbookResponse>
{
    public async Task<RunGitRunbookResponse> Handle(RunGitRunbookCommand command, CancellationToken cancellationToken)
    {
        var (runbook, _) = GetRunbookByNameInGitRequestV1Handler.Find(repository, command.ProjectId, command.GitRef, r => r.Id.Value == command.RunbookId.Value, command.RunbookId.Value);
        var snapshot = new RunbookSnapshot(await snapshots.AllocateId(cancellationToken), runbook.SpaceId, runbook.ProjectId, command.GitRef.Value) { GitRef = command.GitRef.Value, RunbookId = runbook.Id.Value };
        await snapshots.Add(snapshot, cancellationToken);

        var runs = new List<RunbookRunResource>();
        foreach (var item in command.Runs)
        {
            var environment = await environments.GetAsync(item.EnvironmentId.Value, cancellationToken);
            var runId = await runbookRuns.AllocateId(cancellationToken);
            var task = new ServerTask(await tasks.AllocateId(cancellationToken), "RunbookRun", JObject.FromObject(new { RunbookRunId = runId, TenantId = item.TenantId?.Value, item.SkipActions, item.SpecificMachineIds, item.ExcludedMachineIds, item.ForcePackageDownload, item.UseGuidedFailure, DebugMode = item.DebugMode?.Value, Priority = item.Priority?.Value, item.FormValues, item.QueueTimeExpiry, GitRef = command.GitRef.Value, command.SelectedPackages, command.SelectedGitResources }), item.QueueTime ?? DateTimeOffset.UtcNow)
            {
                ProjectId = runbook.ProjectId,
                EnvironmentId = item.EnvironmentId,
                SpaceId = runbook.SpaceId,
                Description = $"Run {runbook.Name} in {environment.Name}"
            };
            await tasks.Add(task, cancellationToken);

            var run = new RunbookRun(runId, $"Run {runbook.Name}", runbook.Name, snapshot.Id, runbook.ProjectId, item.EnvironmentId, task.Id) { RunbookId = runbook.Id.Value, TenantId = item.TenantId };
            await runbookRuns.Add(run, cancellationToken);
            runs.Add(new RunbookRunResource { Id = run.Id, SpaceId = runbook.SpaceId, ProjectId = run.ProjectId, RunbookSnapshotId = run.RunbookSnapshotId, FrozenRunbookProcessId = run.FrozenRunbookProcessId, TaskId = task.Id.ToServerTaskId() });
        }

        return new RunGitRunbookResponse(runs.ToArray());
    }
}
