/*
 * Extends the desired resource store with an immediate upsert for Argo CD resources.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Observability.Persistence.Repositories;

public interface IArgoCDDesiredResourceRepository : IDesiredResourceRepository<ArgoCDDesiredResource>
{
    /// <summary>
    /// Identifies the resource by name, namespace, kind, instance and source, writes the manifest
    /// right away, and returns the saved resource.
    /// </summary>
    Task<ArgoCDDesiredResource> UpsertImmediately(KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ManifestWithSensitiveValues manifest, CancellationToken cancellationToken);
}
