/*
 * Runs a runbook stored in Git, at a given Git ref. Handle passes the command to the base class's
 * CreateRunbookRuns, and the overrides here supply the Git-specific steps. They check that the
 * project keeps its runbooks in Git, look up the runbook by name at the command's GitRef, and
 * start the run. Starting the run means building a RunGitRunbookCommand, sending it through the
 * mediator and mapping each returned run to its run id and task id.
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

public class CreateGitRunbookRunCommandV1Handler(
    IMediator mediator,
    ILogger log,
    IGitRunbookRunPlanBuilder runbookRunPlanBuilder,
    IGitResourceGitRefResolver gitResourceGitRefResolver,
    IPackageVersionResolver packageVersionResolver)
    : CreateRunbookRunCommandV1HandlerBase<CreateGitRunbookRunCommandV1, CreateGitRunbookRunResponseV1>(mediator, log), IHandleCommand<CreateGitRunbookRunCommandV1, CreateGitRunbookRunResponseV1>
{
    public async Task<CreateGitRunbookRunResponseV1> Handle(CreateGitRunbookRunCommandV1 command, CancellationToken cancellationToken)
    {
        return new CreateGitRunbookRunResponseV1(await CreateRunbookRuns(command, cancellationToken));
    }

    /// <summary>
    /// Rejects projects whose runbooks are not stored in Git and points the caller to the route
    /// without a Git ref. Nothing is created for such projects.
    /// </summary>
    protected override void ValidateProjectState(ProjectResource project)
    {
        if (!project.AreRunbooksStoredInGit())
        {
            throw new InvalidOperationException($"Received a request for a Runbook on a version-controlled route for project '{project.Name}' that does not have Runbooks in Git. To access this resource, use the route without a Git ref instead.");
        }
    }

    protected override async Task<RunbookResource> GetRunbook(CreateGitRunbookRunCommandV1 command, CancellationToken cancellationToken)
    {
        // The lookup uses the project name, the runbook name and the Git ref, so the same runbook
        // name can resolve to different runbooks on different refs.
        var request = new GetRunbookByNameInGitRequestV1(command.ProjectName, command.RunbookName, command.GitRef);
        var result = await mediator.Request(request, cancellationToken);
        return result.Resource;
    }

    /// <summary>
    /// Turns each run in the response into one RunRunbookServerTask, which pairs the run id with
    /// its server task id.
    /// </summary>
    protected override async Task<List<RunRunbookServerTask>> RunRunbookAndReturnServerTasks(CreateGitRunbookRunCommandV1 command, ProjectResource project, RunbookResource runbook, TenantResource tenant, DeploymentEnvironmentId[] environmentIds, CancellationToken cancellationToken)
    {
        var runGitRunbookCommand = await CreateRunGitRunbookCommand(command, project, runbook, tenant, environmentIds, cancellationToken);
        var response = await mediator.Do(runGitRunbookCommand, cancellationToken);
        return response.Resources
            .Select(runRunbook => new RunRunbookServerTask(runRunbook.Id.ToRunbookRunId(), runRunbook.TaskId))
            .ToList();
    }

    private async Task<RunGitRunbookCommand> CreateRunGitRunbookCommand(CreateGitRunbookRunCommandV1 command, ProjectResource project, RunbookResource runbook, TenantResource tenant, DeploymentEnvironmentId[] environmentIds, CancellationToken cancellationToken)
    {
        // Builds one run entry for each environment, and every entry gets the same options. Two
        // environment ids give two RunGitRunbookRun entries, and an empty environment array gives
        // an empty run list.
        var runs = environmentIds.Select(environmentId => new RunGitRunbookRun(environmentId)
        {
            TenantId = tenant?.Id.ToTenantId(),
            ForcePackageDownload = command.ForcePackageDownload ?? false,
            SkipActions = command.SkipStepNames?.ToArray() ?? Array.Empty<string>(),
            SpecificMachineIds = command.SpecificMachineNames?.ToArray() ?? Array.Empty<string>(),
            ExcludedMachineIds = command.ExcludedMachineNames?.ToArray() ?? Array.Empty<string>(),

            Priority = command.Priority,
            UseGuidedFailure = command.UseGuidedFailure ?? false,
            DebugMode = command.DebugMode,

            FormValues = command.Variables,

            QueueTime = command.RunAt,
            QueueTimeExpiry = command.NoRunAfter

        })
        .ToArray();

        // The package and Git resource choices from the command go to the resolvers before the run
        // plan is built. Collections that are absent are skipped and are not treated as errors.
        if (command.PackageVersion is not null)
        {
            packageVersionResolver.Default(command.PackageVersion);
        }

        if (command.Packages is not null)
        {
            foreach (var package in command.Packages)
            {
                packageVersionResolver.Add(package);
            }
        }

        if (command.GitResources is not null)
        {
            foreach (var gitResource in command.GitResources)
            {
                gitResourceGitRefResolver.Add(gitResource);
            }
        }

        // The plan is built for the same GitRef that was used to fetch the runbook, and its
        // selected packages and Git resources are attached to the command. The plan gets the
        // command's SpaceId, while the run command uses the runbook's SpaceId.
        var runbookRunPlan = await runbookRunPlanBuilder.Build(command.SpaceId, mediator, project, runbook, command.GitRef, cancellationToken);
        return new RunGitRunbookCommand(runbook.SpaceId, project.Id.ToProjectId(), command.GitRef, runbook.Id.ToRunbookId(), runs)
        {
            SelectedPackages = runbookRunPlan.GetSelectedPackages(),
            SelectedGitResources = runbookRunPlan.GetSelectedGitResources()
        };
    }
}
