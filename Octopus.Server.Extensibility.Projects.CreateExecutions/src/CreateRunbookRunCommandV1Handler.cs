/*
 * Runs a runbook that is not stored in Git, optionally from a named snapshot. Handle passes the
 * command to the base class's CreateRunbookRuns, and the overrides here fill in its steps. They
 * look up the runbook by project name and runbook name, then send a single RunRunbookCommandV1
 * that covers every target environment. Each returned run is mapped to its run id and task id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks;
using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;
using Octopus.Server.MessageContracts.Features.Tenants;
using Serilog;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions;

public class CreateRunbookRunCommandV1Handler(IMediator mediator, ILogger log)
    : CreateRunbookRunCommandV1HandlerBase<CreateRunbookRunCommandV1, CreateRunbookRunResponseV1>(mediator, log), IHandleCommand<CreateRunbookRunCommandV1, CreateRunbookRunResponseV1>
{
    public async Task<CreateRunbookRunResponseV1> Handle(CreateRunbookRunCommandV1 command, CancellationToken cancellationToken)
    {
        return new CreateRunbookRunResponseV1(await CreateRunbookRuns(command, cancellationToken));
    }

    /// <summary>
    /// The lookup uses only the project name and the runbook name, because this route has no Git
    /// ref.
    /// </summary>
    protected override async Task<RunbookResource> GetRunbook(CreateRunbookRunCommandV1 command, CancellationToken cancellationToken)
    {
        var request = new GetRunbookByNameRequestV1(command.ProjectName, command.RunbookName);
        var result = await mediator.Request(request, cancellationToken);
        return result.Resource;
    }

    protected override async Task<List<RunRunbookServerTask>> RunRunbookAndReturnServerTasks(CreateRunbookRunCommandV1 command, ProjectResource project, RunbookResource runbook,
        TenantResource tenant, DeploymentEnvironmentId[] environmentIds, CancellationToken cancellationToken)
    {
        // All environments go into one command, unlike the Git handler, which builds one entry per
        // environment. Each run in the response's RunbookRuns list becomes one
        // RunRunbookServerTask.
        var runRunbookCommand = CreateRunRunbookCommandV1(command, project, runbook, tenant, environmentIds);
        var response = await mediator.Do(runRunbookCommand, cancellationToken);
        return response.RunbookRuns
            .Select(runRunbook => new RunRunbookServerTask(runRunbook.Id.ToRunbookRunId(), runRunbook.TaskId))
            .ToList();
    }

    /// <summary>
    /// Null name lists become empty arrays, and a null tenant gives a null TenantId.
    /// UseGuidedFailure is passed through as given, with no false default.
    /// </summary>
    private static RunRunbookCommandV1 CreateRunRunbookCommandV1(CreateRunbookRunCommandV1 command, ProjectResource project, RunbookResource runbook, TenantResource tenant,
        DeploymentEnvironmentId[] environmentIds)
    {
        return new RunRunbookCommandV1(runbook.SpaceId, runbook.Id.ToRunbookId())
        {
            TenantId = tenant?.Id.ToTenantId(),

            UseDefaultSnapshot = string.IsNullOrWhiteSpace(command.Snapshot),
            RunbookSnapshotNameOrId = command.Snapshot,
            EnvironmentIds = environmentIds,
            ForcePackageDownload = command.ForcePackageDownload ?? false,
            SkipActions = command.SkipStepNames?.ToArray() ?? Array.Empty<string>(),
            SpecificMachineIds = command.SpecificMachineNames?.ToArray() ?? Array.Empty<string>(),
            ExcludedMachineIds = command.ExcludedMachineNames?.ToArray() ?? Array.Empty<string>(),

            Priority = command.Priority,
            ProjectId = project.Id.ToProjectId(),

            UseGuidedFailure = command.UseGuidedFailure,
            DebugMode = command.DebugMode,

            FormValues = command.Variables,

            QueueTime = command.RunAt,
            QueueTimeExpiry = command.NoRunAfter
        };
    }
}
