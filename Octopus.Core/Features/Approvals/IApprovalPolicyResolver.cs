using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;

namespace Octopus.Core.Features.Approvals
{
    /// <summary>
    /// The approval policy that gates executions of a project into an environment; null when
    /// they are not change controlled.
    /// </summary>
    public interface IApprovalPolicyResolver
    {
        Task<ResultantApprovalPolicy?> Resolve(Project project, DeploymentEnvironmentBase environment, CancellationToken cancellationToken);
    }
}
