/*
 * Builds an approvals context for a deployment or a runbook run. It loads the linked environment,
 * project and manifest variable set, resolves the approval policy for that project and
 * environment, and reads the feature toggle. The deployment and runbook run stores go to the base
 * class. The two Create overloads differ in one way: a deployment reaches its project through its
 * release, while a runbook run names its project directly and passes no release, which sends
 * GenerateShortDescription down its runbook branch.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Approvals;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

class OctopusApprovalsContextBuilder : ItsmContextBuilderBase<OctopusApprovalsContext>
{
    readonly IReadOnlyDocumentStore<Project, string> projectDocumentStore;
    readonly IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore;
    readonly IReadOnlyDocumentStore<Core.Model.Environments.DeploymentEnvironmentBase, string> environmentDocumentStore;
    readonly IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore;
    readonly IApprovalPolicyResolver approvalPolicyResolver;
    readonly OctopusApprovalsFeatureToggle octopusApprovalsFeatureToggle;

    public OctopusApprovalsContextBuilder(
        IReadOnlyDocumentStore<Core.Model.Projects.Deployment, DeploymentId> deploymentDocumentStore,
        IReadOnlyDocumentStore<RunbookRun, string> runbookRunDocumentStore,
        IReadOnlyDocumentStore<Project, string> projectDocumentStore,
        IReadOnlyDocumentStore<Release, ReleaseId> releaseDocumentStore,
        IReadOnlyDocumentStore<Core.Model.Environments.DeploymentEnvironmentBase, string> environmentDocumentStore,
        IReadOnlyDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore,
        IApprovalPolicyResolver approvalPolicyResolver,
        OctopusApprovalsFeatureToggle octopusApprovalsFeatureToggle) : base(deploymentDocumentStore, runbookRunDocumentStore)
    {
        this.projectDocumentStore = projectDocumentStore;
        this.releaseDocumentStore = releaseDocumentStore;
        this.environmentDocumentStore = environmentDocumentStore;
        this.variableSetDocumentStore = variableSetDocumentStore;
        this.approvalPolicyResolver = approvalPolicyResolver;
        this.octopusApprovalsFeatureToggle = octopusApprovalsFeatureToggle;
    }

    protected override async Task<OctopusApprovalsContext> Create(Core.Model.Projects.Deployment deployment, CancellationToken cancellationToken)
    {
        // The release is loaded first because the project id is taken from it further down.
        var release = await releaseDocumentStore.GetAsync(deployment.ReleaseId, cancellationToken).ConfigureAwait(false);
        var environment = await environmentDocumentStore.GetAsync(deployment.EnvironmentId.Value, cancellationToken).ConfigureAwait(false);

        // An empty or null manifest variable set id gives a null variable set, so the context then
        // finds no user-specified change request number.
        VariableSet? deploymentVariableSet = string.IsNullOrEmpty(deployment.ManifestVariableSetId)
            ? null
            : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(deployment.ManifestVariableSetId), cancellationToken)
                .ConfigureAwait(false);

        var project = await projectDocumentStore.GetAsync(release.ProjectId.Value, cancellationToken);
        // The resolved policy may be null; the context then reports the execution as not change
        // controlled.
        var approvalPolicy = await approvalPolicyResolver.Resolve(project, environment, cancellationToken);
        // Awaited here and captured in a lambda, so the context's synchronous toggle func, called
        // once in its constructor, returns this already-fetched value.
        var isFeatureToggleEnabled = await octopusApprovalsFeatureToggle.IsEnabled(cancellationToken);

        // The task id becomes the server task id from which the factory later forms the change
        // number, such as OCT123.
        return new OctopusApprovalsContext(deployment, environment, release, project, deployment.TaskId.ToServerTaskId(), deploymentVariableSet, approvalPolicy, () => isFeatureToggleEnabled);
    }

    protected override async Task<OctopusApprovalsContext> Create(RunbookRun runbookRun, CancellationToken cancellationToken)
    {
        var environment = await environmentDocumentStore.GetAsync(runbookRun.EnvironmentId.Value, cancellationToken).ConfigureAwait(false);

        VariableSet? variableSet = string.IsNullOrEmpty(runbookRun.ManifestVariableSetId)
            ? null
            : await variableSetDocumentStore.GetAsync(new VariableSetDatabaseId(runbookRun.ManifestVariableSetId), cancellationToken).ConfigureAwait(false);

        var project = await projectDocumentStore.GetAsync(runbookRun.ProjectId.Value, cancellationToken);
        var approvalPolicy = await approvalPolicyResolver.Resolve(project, environment, cancellationToken);
        var isFeatureToggleEnabled = await octopusApprovalsFeatureToggle.IsEnabled(cancellationToken);

        return new OctopusApprovalsContext(runbookRun, environment, null, project, runbookRun.TaskId.ToServerTaskId(), variableSet, approvalPolicy, () => isFeatureToggleEnabled);
    }
}
