/*
 * Approvals task precondition built on the generic ITSM precondition base. AppliesToInternal
 * decides whether a server task needs approval. The feature toggle must be on, the task must name
 * a project and an environment that both exist, and a policy must resolve for them. The resolved
 * policy is kept in a field that LogCustomDetails and ContributeVariables read later. Those
 * methods therefore show policy details only after AppliesToInternal has reached the resolve step
 * on this instance.
 */
using Octopus.Core.Features.Approvals;
using Octopus.Core.Features.Licensing;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;
using Octopus.Server.Extensibility.OctopusApprovals.License;
using Octopus.Server.Extensibility.OctopusApprovals.Model;
using Octopus.CoreUtilities.Extensions;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

class OctopusApprovalsTaskPrecondition(
    IItsmContextBuilder<OctopusApprovalsContext> contextBuilder,
    IOctopusApprovalsConfigurationStore configStore,
    ILicenseChecker licenseChecker,
    IItsmExecutionAuditLogger auditLogger,
    ISystemLog systemLog,
    IServerTaskStatusMessageGenerator messageGenerator,
    IChangeRequestResolver<OctopusApprovalsCreateChangeRequest, OctopusApprovalsContext> changeRequestResolver,
    IOctopusApprovalsApprovalService approvalService,
    OctopusApprovalsProviderDescriptor providerDescriptor,
    IDocumentStore<VariableSet, VariableSetIdentifier> variableSetDocumentStore,
    ITaskLogFactory taskLogFactory,
    IApprovalPolicyResolver approvalPolicyResolver,
    IReadOnlyDocumentStore<Project, string> projectStore,
    IReadOnlyDocumentStore<DeploymentEnvironmentBase, string> environmentStore,
    OctopusApprovalsFeatureToggle octopusApprovalsFeatureToggle) : ItsmServerTaskPrecondition<OctopusApprovalsCreateChangeRequest, OctopusApprovalsLicense, OctopusApprovalsContext>(
    messageGenerator,
    systemLog,
    auditLogger,
    licenseChecker,
    configStore,
    contextBuilder,
    changeRequestResolver,
    approvalService,
    providerDescriptor,
    variableSetDocumentStore,
    taskLogFactory)
{
    /// <summary>
    /// Written only when AppliesToInternal gets as far as resolving; its earlier returns leave any
    /// previous value in place.
    /// </summary>
    ResultantApprovalPolicy? resultantApprovalPolicy;

    protected override async Task<bool> AppliesToInternal(ServerTask task, CancellationToken cancellationToken)
    {
        // no need to do anything if the feature is disabled
        if (!await octopusApprovalsFeatureToggle.IsEnabled(cancellationToken).ConfigureAwait(false))
        {
            return false;
        }

        // Tasks without a project id or an environment id never need approval.
        if (task.ProjectId == null || task.EnvironmentId == null)
        {
            return false;
        }

        var project = await projectStore.GetOrNullAsync(task.ProjectId.Value, cancellationToken);
        var environment = await environmentStore.GetOrNullAsync(task.EnvironmentId.Value, cancellationToken);

        // A null project or environment from these lookups is treated as not applicable rather
        // than as an error.
        if (project is null || environment is null)
        {
            return false;
        }

        var approvalPolicyResolved = await approvalPolicyResolver.Resolve(project, environment, cancellationToken);
        resultantApprovalPolicy = approvalPolicyResolved;

        // A null policy means no approval is required for this project and environment.
        return approvalPolicyResolved is not null;
    }

    protected override void LogCustomDetails(ITaskLog block, Change change)
    {
        var approvalPolicy = resultantApprovalPolicy;
        if (approvalPolicy is null)
        {
            return;
        }

        // The policy id is split on commas: a gives "Using approval policy: a", and a,b gives
        // "Using approval policies: a,b"; a null id logs nothing here.
        var approvalPolicies = resultantApprovalPolicy?.Id?.Split(",");
        if (approvalPolicies != null)
        {
            block.Verbose(approvalPolicies.Length switch {
                0 => "No approval policies found",
                1 => $"Using approval policy: {approvalPolicies.Single()}",
                _ => $"Using approval policies: {string.Join(",", approvalPolicies)}"
            });
        }

        // Team and user ids are comma-joined, or logged as none when the list is empty.
        var teams = resultantApprovalPolicy is not null ? approvalPolicy.ApprovingTeamIds.Any() ? string.Join(",", approvalPolicy.ApprovingTeamIds) : "none" : "none";
        block.Verbose($"Approval team ids: {teams}");
        var users = resultantApprovalPolicy is not null ? approvalPolicy.ApprovingUserIds.Any() ? string.Join(",", approvalPolicy.ApprovingUserIds) : "none" : "none";
        block.Verbose($"Approval user ids: {users}");
    }

    /// <summary>
    /// The change number and id are always written; the policy variables are added only when a
    /// policy was resolved.
    /// </summary>
    protected override void ContributeVariables(VariableSet variableSet, Change change, OctopusApprovalsContext context)
    {
        AddVariable(SpecialVariables.ChangeRequestNumber, change.Number);
        AddVariable(SpecialVariables.ChangeRequestId, change.Id);

        if (resultantApprovalPolicy is not null)
        {
            // A null policy id is written as an empty string, so the variable is present whenever
            // a policy was resolved.
            AddVariable("Octopus.Approvals.ApprovalPolicy.Id", resultantApprovalPolicy.Id?.ToString() ?? string.Empty);
            // An empty id list gives an empty string.
            AddVariable("Octopus.Approvals.ApprovalPolicy.ApprovingTeamIds", string.Join(",", resultantApprovalPolicy.ApprovingTeamIds));
            AddVariable("Octopus.Approvals.ApprovalPolicy.ApprovingUserIds", string.Join(",", resultantApprovalPolicy.ApprovingUserIds));
        }

        return;

        void AddVariable(string name, string valueString)
        {
            variableSet.AddOrReplaceVariable(name, valueString);
        }
    }
}
