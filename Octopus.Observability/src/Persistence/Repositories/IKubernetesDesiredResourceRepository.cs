/*
 * Declares the persistence contract for Kubernetes desired resources. It extends the generic
 * desired-resource repository with three Kubernetes-specific operations: an upsert described by
 * the resource's full identity, a query for resources not in a reference deployment, and analytics
 * grouped by application instance. Every member is asynchronous and accepts a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// Implementers must provide both these members and the generic base operations for
/// KubernetesDesiredResource.
/// </summary>
public interface IKubernetesDesiredResourceRepository : IDesiredResourceRepository<KubernetesDesiredResource>
{
    /// <summary>
    /// Takes the name, namespace, group-version-kind, application instance, source and deployment
    /// along with the manifest, and returns the stored resource.
    /// </summary>
    public Task<KubernetesDesiredResource> UpsertImmediately(KubernetesResourceName name,
                                                             KubernetesNamespace kubernetesNamespace,
                                                             GroupVersionKind groupVersionKind,
                                                             ApplicationInstanceId applicationInstanceId,
                                                             ResourceSourceId resourceSourceId,
                                                             DeploymentId deploymentId,
                                                             ManifestWithSensitiveValues manifest,
                                                             CancellationToken cancellationToken);

    /// <summary>
    /// The result type is nested in the concrete KubernetesDesiredResourceRepository class, so
    /// callers of this interface also depend on that class.
    /// </summary>
    public Task<KubernetesDesiredResourceRepository.PrunedDesiredResourcesResult> GetResourcesThatAreNotDeployedInTheLatestDeployment(DeploymentId referenceDeploymentId,
                                                                                                                                      CancellationToken cancellationToken);
    
    /// <summary>
    /// Results are keyed by application instance id.
    /// </summary>
    public Task<Dictionary<ApplicationInstanceId, DesiredResourcesAnalyticInformation>> GetAnalyticInformation(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken);
}
