/*
 * Queues runs of a database-stored runbook, one in each environment of the command. Handle loads
 * the runbook, picks one snapshot for every run, then calls Queue once per environment. Queue is
 * also called by RunGitRunbookCommandHandler, which passes its own snapshot and argument builder.
 * Queue stores the server task before the runbook run, so the run can record the task's id. The
 * task's arguments already carry the run id, because that id is allocated first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Tenants;

namespace Octopus.Core.Features.Runbooks;

/// <summary>
/// Runs a runbook in each environment given: a runbook run of its snapshot (the one named, by id
/// or name, or else the published one) with its queued "RunbookRun" server task, whose arguments
/// carry the command's choices.
/// </summary>
public class RunRunbookCommandV1Handler(
    IReadOnlyDocumentStore<Runbook, RunbookIdentifier> runbooks,
    IReadOnlyDocumentStore<RunbookSnapshot, string> snapshots,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments,
    IDocumentStore<RunbookRun, string> runbookRuns,
    IDocumentStore<ServerTask, string> tasks)
    : IHandleCommand<RunRunbookCommandV1, RunRunbookResponseV1>
{
    public async Task<RunRunbookResponseV1> Handle(RunRunbookCommandV1 command, CancellationToken cancellationToken)
    {
        var runbook = await runbooks.GetAsync(new RunbookDatabaseId(command.RunbookId.Value), cancellationToken);
        // UseDefaultSnapshot overrides any snapshot named: passing null makes FindSnapshot take
        // the published snapshot.
        var snapshot = FindSnapshot(runbook, command.UseDefaultSnapshot ? null : command.RunbookSnapshotNameOrId);

        var runs = new List<RunbookRunResource>();
        // Every run shares the snapshot, tenant and queue time, and an empty EnvironmentIds list
        // queues nothing and returns an empty array. The argument lambda receives each run's own
        // id, so each task's arguments name its own run; the tenant goes in as its plain string
        // value.
        foreach (var environmentId in command.EnvironmentIds)
            runs.Add(await Queue(runbook, snapshot, environmentId, command.TenantId, command.QueueTime, runId => new { RunbookRunId = runId, TenantId = command.TenantId?.Value, command.SkipActions, command.SpecificMachineIds, command.ExcludedMachineIds, command.ForcePackageDownload, command.UseGuidedFailure, DebugMode = command.DebugMode?.Value, Priority = command.Priority?.Value, command.FormValues, command.QueueTimeExpiry },
                environments, runbookRuns, tasks, cancellationToken));

        return new RunRunbookResponseV1(runs.ToArray());
    }

    /// <summary>
    /// A runbook run of the snapshot in the environment, with its queued "RunbookRun" server task
    /// (carrying the tenant), whose arguments are made from the run's id.
    /// </summary>
    internal static async Task<RunbookRunResource> Queue(Runbook runbook, RunbookSnapshot snapshot, DeploymentEnvironmentId environmentId, TenantId? tenantId, DateTimeOffset? queueTime, Func<string, object> arguments,
        IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environments, IDocumentStore<RunbookRun, string> runbookRuns, IDocumentStore<ServerTask, string> tasks, CancellationToken cancellationToken)
    {
        // The environment is read only for its name in the task description.
        var environment = await environments.GetAsync(environmentId.Value, cancellationToken);
        // The run id is allocated before the task exists so the task's arguments can carry it and
        // the run can be stored under it afterwards.
        var runId = await runbookRuns.AllocateId(cancellationToken);
        // JObject.FromObject serializes the anonymous arguments, so their property names, such as
        // RunbookRunId, become the task's argument keys; a null queueTime queues the task for the
        // current UTC time.
        var task = new ServerTask(await tasks.AllocateId(cancellationToken), "RunbookRun", JObject.FromObject(arguments(runId)), queueTime ?? DateTimeOffset.UtcNow)
        {
            ProjectId = runbook.ProjectId,
            EnvironmentId = environmentId,
            SpaceId = runbook.SpaceId,
            TenantId = tenantId,
            Description = $"Run {runbook.Name} in {environment.Name}"
        };
        // The task is added before the run because the run is constructed with task.Id.
        await tasks.Add(task, cancellationToken);

        // For a runbook named "Restart" in environment "Production", the run is named "Run
        // Restart" and the task is described "Run Restart in Production".
        var run = new RunbookRun(runId, $"Run {runbook.Name}", runbook.Name, snapshot.Id, runbook.ProjectId, environmentId, task.Id) { RunbookId = runbook.Id.Value, TenantId = tenantId };
        await runbookRuns.Add(run, cancellationToken);
        // FrozenRunbookProcessId is read from the run as constructed, not from the snapshot, and
        // the task id is converted to the message contract's server task id.
        return new RunbookRunResource { Id = run.Id, SpaceId = runbook.SpaceId, ProjectId = run.ProjectId, RunbookSnapshotId = run.RunbookSnapshotId, FrozenRunbookProcessId = run.FrozenRunbookProcessId, TaskId = task.Id.ToServerTaskId() };
    }

    RunbookSnapshot FindSnapshot(Runbook runbook, string? nameOrId)
    {
        // A null, empty or whitespace name means the published snapshot; a runbook with none fails
        // with a DomainException that asks to publish one or name one.
        if (string.IsNullOrWhiteSpace(nameOrId))
            return snapshots.Query().AsEnumerable().FirstOrDefault(s => s.Id == runbook.PublishedRunbookSnapshotId)
                   ?? throw new DomainException($"The runbook '{runbook.Name}' has no published snapshot to run: publish one, or name the snapshot to run.");

        // Otherwise the first snapshot of the runbook's project whose id matches exactly or whose
        // name matches in any case is used; no match throws EntityNotFoundException.
        return snapshots.Query().AsEnumerable().FirstOrDefault(s => s.ProjectId == runbook.ProjectId && (s.Id == nameOrId || string.Equals(s.Name, nameOrId, StringComparison.OrdinalIgnoreCase)))
               ?? throw new EntityNotFoundException($"The snapshot '{nameOrId}' of runbook '{runbook.Name}' was not found.");
    }
}
