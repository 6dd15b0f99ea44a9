using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Features.Approvals
{
    /// <summary>
    /// Finds the approval policy configured for a project and environment, or null when none is.
    /// </summary>
    public interface IApprovalsConfigurationPolicyRetriever
    {
        Task<ResultantApprovalPolicy?> GetConfiguredApprovalPolicy(ProjectId projectId, DeploymentEnvironmentId environmentId, CancellationToken ct);
    }
}
