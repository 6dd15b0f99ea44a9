/*
 * Finds the approval policy that applies when a project is deployed to an environment, using the
 * octopus-approvals extension settings of both. The project settings only decide whether a policy
 * applies. The policy id itself comes from the environment settings, and the policy document is
 * then loaded from the store.
 */
using Octopus.Core.Features.Approvals;
using Octopus.Core.Model.ApprovalPolicy;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.HostServices.Model.Environments;
using Octopus.Server.Extensibility.HostServices.Model.Projects;
using Octopus.Server.Extensibility.OctopusApprovals.Metadata;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

public class ConfiguredApprovalPolicyResolver(
    IReadOnlyDocumentStore<ApprovalPolicy, ApprovalPolicyId> approvalPolicyDocumentStore,
    IProvideDeploymentEnvironmentSettingsValues environmentExtensionSettingsProvider,
    IProvideProjectSettingsValues projectExtensionSettingsProvider)
    : IApprovalsConfigurationPolicyRetriever
{
    public async Task<ResultantApprovalPolicy?> GetConfiguredApprovalPolicy(
        ProjectId projectId,
        DeploymentEnvironmentId environmentId,
        CancellationToken ct)
    {
        // Both lookups use the same settings key, but the environment lookup takes the raw id
        // value while the project lookup takes the typed id.
        var projectExtensionSettings = projectExtensionSettingsProvider.GetSettings<OctopusApprovalsProjectExtensionSettings>("octopus-approvals", projectId);
        var environmentExtensionSettings = environmentExtensionSettingsProvider.GetSettings<OctopusApprovalsEnvironmentExtensionSettings>("octopus-approvals", environmentId.Value);
        
        // If one or both don't exist, then there's not policy configured
        if (projectExtensionSettings == null || environmentExtensionSettings == null)
        {
            return null;
        }
        
        // If the project or environment aren't change controlled, then there's not policy configured
        if (!projectExtensionSettings.ChangeControlled || !environmentExtensionSettings.ChangeControlled || environmentExtensionSettings.ApprovalPolicyId is null)
        {
            return null;
        }
        
        // A stale id still ends in null: if both sides are change controlled and a policy id is
        // set but no stored document has that id, the lookup gives null and so does the method.
        var approvalPolicy = await approvalPolicyDocumentStore.GetOrNullAsync(environmentExtensionSettings.ApprovalPolicyId.ToApprovalPolicyId(), ct);

        return approvalPolicy?.ToResultantApprovalPolicy();
    }
}
