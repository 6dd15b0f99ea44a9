using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Core.Model.Kubernetes;

public static class KubernetesSensitiveValuesDocumentStoreExtensions
{
    /// <summary>
    /// The sensitive values of a deployment. Throws when it has none: what they would mask must not be shown.
    /// </summary>
    public static async Task<KubernetesDeploymentSensitiveValues> GetSensitiveValues(
        this IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> store, DeploymentId deploymentId, CancellationToken cancellationToken)
        => await store.Query().OfType<KubernetesDeploymentSensitiveValues>().SingleOrDefaultAsync(v => v.DeploymentId == deploymentId, cancellationToken)
           ?? throw new EntityNotFoundException($"The sensitive values of the deployment '{deploymentId}' were not found.");
}
