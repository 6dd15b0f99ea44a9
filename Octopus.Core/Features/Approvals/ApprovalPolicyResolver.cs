/*
 * Finds the approval policy for a project in an environment by calling each injected retriever in
 * sequence with typed ids made from the model's string ids. The first retriever that returns a
 * policy wins.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Core.Features.Approvals
{
    /// <summary>
    /// Asks each configured policy source in turn and takes the first policy found.
    /// </summary>
    public class ApprovalPolicyResolver : IApprovalPolicyResolver
    {
        /// <summary>
        /// The order in which this collection enumerates decides priority, so an earlier
        /// retriever's policy hides any later one's.
        /// </summary>
        readonly IEnumerable<IApprovalsConfigurationPolicyRetriever> retrievers;

        public ApprovalPolicyResolver(IEnumerable<IApprovalsConfigurationPolicyRetriever> retrievers)
        {
            this.retrievers = retrievers;
        }

        public async Task<ResultantApprovalPolicy?> Resolve(Project project, DeploymentEnvironmentBase environment, CancellationToken cancellationToken)
        {
            // The loop stops at the first non-null policy, so retrievers after it are never
            // called.
            foreach (var retriever in retrievers)
            {
                var policy = await retriever.GetConfiguredApprovalPolicy(project.Id.ToProjectId(), environment.Id.ToDeploymentEnvironmentId(), cancellationToken);
                if (policy is not null)
                    return policy;
            }

            // Reached when every retriever returned null, or when the collection is empty.
            return null;
        }
    }
}
