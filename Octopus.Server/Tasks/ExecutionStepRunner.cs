// Stand-in for the engine that runs a deployment's or runbook run's steps on their targets through the
// script runner (it commands other machines and is not rebuilt here): it asks each step's handler for
// its command and sends the command to the script runner's stand-in, which records it.
using Newtonsoft.Json.Linq;
using Octopus.Core.Features.Deployments;
using Octopus.Core.Features.Tenants;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Variables;
using Octopus.Variables.Special;
using ScriptRunnerStandIn;

namespace Octopus.Server.Tasks;

/// <summary>
/// Runs a Deploy or RunbookRun task that the queue hands on. From the process snapshot of the
/// deployment's release (or of the run's runbook snapshot), each enabled action that is not skipped,
/// in order, is asked of the step handler whose id is the action's type for its command: once for each
/// target in the environment (of those the task names, less those it excludes) that carries one of the step's target tags, or once with no target for a
/// step that names none (it runs on the server). The handler sees the action's properties, the
/// project's variables in scope of the environment, tenant and target, and the ids of the execution.
/// Each step's outcome is written to the task's log; the task succeeds when every command was built,
/// and fails with the first error.
/// </summary>
public class ExecutionStepRunner(
    IEnumerable<IActionHandler> handlers,
    IReadOnlyDocumentStore<Deployment, DeploymentId> deployments,
    IReadOnlyDocumentStore<DeploymentProcess, DeploymentProcessIdentifier> deploymentProcesses,
    IReadOnlyDocumentStore<RunbookRun, string> runbookRuns,
    IReadOnlyDocumentStore<RunbookSnapshot, string> runbookSnapshots,
    IReadOnlyDocumentStore<RunbookProcess, RunbookProcessIdentifier> runbookProcesses,
    IReadOnlyDocumentStore<Project, string> projects,
    IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSets,
    IReadOnlyDocumentStore<Tenant, string> tenants,
    IReadOnlyDocumentStore<DeploymentTarget, string> targets,
    ITaskLogFactory taskLogFactory,
    ScriptRunner scriptRunner)
{
    public static bool Runs(ServerTask task) => task.Name is "Deploy" or "RunbookRun";

    public async Task Run(ServerTask task, CancellationToken cancellationToken)
    {
        var taskLog = taskLogFactory.Create(task.GetCorrelationId());
        try
        {
            var (execution, process, executionId) = await Execution(task, cancellationToken);
            var project = await projects.GetAsync(execution.ProjectId.Value, cancellationToken);
            var variables = project.VariableSetId is null ? null : await variableSets.GetOrNullAsync(new VariableSetDatabaseId(project.VariableSetId), cancellationToken);
            var tenant = task.TenantId is null ? null : await tenants.GetAsync(task.TenantId.Value, cancellationToken);
            var tags = new KnownTenantTags(GetTenantsByTagsRequestV1Handler.TagsCarriedBy(tenants.Query().AsEnumerable()));
            var specific = task.Arguments["SpecificMachineIds"]?.ToObject<string[]>() ?? [];
            var excluded = task.Arguments["ExcludedMachineIds"]?.ToObject<string[]>() ?? [];
            var environmentTargets = targets.Query().AsEnumerable().Where(t => t.EnvironmentIds.Contains(execution.EnvironmentId)
                && (specific.Length == 0 || specific.Contains(t.Id)) && !excluded.Contains(t.Id)).ToList();
            var skipped = task.Arguments["SkipActions"]?.ToObject<string[]>() ?? [];

            foreach (var step in process.Steps)
            foreach (var action in step.Actions.Where(a => !a.IsDisabled && !skipped.Contains(a.Id)))
            {
                var handler = handlers.FirstOrDefault(h => h.Id == action.ActionType)
                              ?? throw new InvalidOperationException($"No step handler runs the action type '{action.ActionType}' of step '{step.Name}'.");
                var roles = new ReferenceCollection(step.Properties.GetValueOrDefault(SpecialVariables.Action.TargetRoles)?.Value?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? []);
                foreach (var target in roles.Count == 0 ? [null] : environmentTargets.Where(t => t.AppliesToRoles(roles)).ToList<DeploymentTarget?>())
                {
                    var scenario = new ScopeSpecificationBuilder().Set(ScopeField.Environment, execution.EnvironmentId.Value).SetIfNotNull(ScopeField.Tenant, tenant?.Id);
                    if (tenant != null)
                        scenario.Set(ScopeField.TenantTag, tenant.TenantTags.Select(t => t.Id).ToArray());
                    if (target != null)
                        scenario.Set(ScopeField.Machine, target.Id).Set(ScopeField.Role, target.Roles.ToArray());
                    var dictionary = (variables?.Variables ?? new VariableCollection()).ToDictionary(new ScopeScenario(scenario), tags);
                    foreach (var (name, value) in action.Properties)
                        dictionary.Set(name, value.Value);
                    dictionary.Set(KnownVariables.Project.Id, project.Id);
                    dictionary.Set(KnownVariables.Environment.Id, execution.EnvironmentId.Value);
                    dictionary.Set(KnownVariables.Deployment.Tenant.Id, tenant?.Id);
                    dictionary.Set(executionId.Name, executionId.Value);
                    dictionary.Set(KnownVariables.Step.Id, step.Id);
                    dictionary.Set(KnownVariables.Action.Id, action.Id);

                    var where = target == null ? "on the server" : $"on {target.Name}";
                    try
                    {
                        var command = handler.GetCommand(new ActionHandlerContext(new ImmutableVariableDictionary(dictionary), target?.DeploymentTargetType, target?.Name), taskLog);
                        scriptRunner.Send(task.Id, target?.Name, command);
                        taskLog.Info($"Step '{step.Name}', action '{action.Name}' {where}: command sent to the script runner.");
                    }
                    catch (Exception)
                    {
                        taskLog.Error($"Step '{step.Name}', action '{action.Name}' {where} failed.");
                        throw;
                    }
                }
            }
            task.Complete(DateTimeOffset.UtcNow);
        }
        catch (Exception ex)
        {
            taskLog.Error(ex.Message);
            task.ErrorMessage = ex.Message;
            task.State = ServerTaskState.Failed;
        }
    }

    /// <summary>The deployment or runbook run the task executes, the process snapshot it runs, and the variable that names it.</summary>
    async Task<(IExecution Execution, IProcess Process, (string Name, string Value) Id)> Execution(ServerTask task, CancellationToken cancellationToken)
    {
        if (task.Name == "Deploy")
        {
            var deployment = await deployments.GetAsync(new DeploymentId(task.Arguments.Value<string>("DeploymentId")!), cancellationToken);
            return (deployment, await deploymentProcesses.GetAsync(new DeploymentProcessDatabaseId(deployment.DeploymentProcessId), cancellationToken), (KnownVariables.Deployment.Id, deployment.Id.Value));
        }
        var run = await runbookRuns.GetAsync(task.Arguments.Value<string>("RunbookRunId")!, cancellationToken);
        var snapshot = await runbookSnapshots.GetAsync(run.RunbookSnapshotId, cancellationToken);
        return (run, await runbookProcesses.GetAsync(snapshot.FrozenRunbookProcessId!, cancellationToken), (KnownVariables.RunbookRun.Id, run.Id));
    }

    /// <summary>The tags that scope selection knows: those the tenants carry, as the core's tenant lookup by tag takes them.</summary>
    class KnownTenantTags(AllTags tags) : BaseTagTesterFactory
    {
        protected override AllTags AllTags() => tags;
        protected override Task<AllTags> AllTagsAsync(CancellationToken cancellationToken) => Task.FromResult(tags);
    }
}
