/*
 * Removes the stored live resources that belong to an Argo CD application within a space.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public interface IArgoCDLiveResourceDeleter
    {
        /// <summary>
        /// The scoping ids limit which stored resources are removed for the application.
        /// </summary>
        Task DeleteResourcesForApplication(SpaceId spaceId, ArgoCDApplicationId applicationId, IEnumerable<ArgoCDApplicationScopingIds> scopingIds, CancellationToken cancellationToken);
    }
}
