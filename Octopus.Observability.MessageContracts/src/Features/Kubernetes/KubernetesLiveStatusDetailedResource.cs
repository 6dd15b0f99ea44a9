/*
 * Describes one live-status resource, with its children nested as instances of the same type so
 * that they form a tree. The constructor sets the required fields: name, kind, health, source,
 * last update and children. Namespace, sync status, the two status messages, manifest summary and
 * external link are not constructor parameters and are set afterwards through public setters.
 * DesiredResourceId and ResourceId can be given either way.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using NodaTime;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// One resource of the live status with its whole tree of children, its manifest summary and its
/// status messages, as the resource view shows it.
/// </summary>
public class KubernetesLiveStatusDetailedResource
{
    /// <summary>
    /// Leaves every required reference property at its null! default, so whatever builds the object
    /// this way must fill them before it is read.
    /// </summary>
    protected KubernetesLiveStatusDetailedResource()
    {
    }

    public KubernetesLiveStatusDetailedResource(KubernetesResourceName name, string kind, KubernetesResourceHealthStatus healthStatus,
        ResourceSourceId resourceSourceId, ResourceSourceType sourceType, Instant lastUpdated,
        IReadOnlyCollection<KubernetesLiveStatusDetailedResource> children, DesiredResourceId? desiredResourceId,
        KubernetesMonitoredResourceId? resourceId = null)
    {
        Name = name;
        Kind = kind;
        HealthStatus = healthStatus;
        ResourceSourceId = resourceSourceId;
        SourceType = sourceType;
        LastUpdated = lastUpdated;
        // The collection reference is stored as given, so changes the caller later makes to it
        // show through here. Leaves are expressed by whatever collection the caller passes.
        Children = children;
        DesiredResourceId = desiredResourceId;
        ResourceId = resourceId;
    }

    [Required] public KubernetesResourceName Name { get; private set; } = null!;

    [Optional] public KubernetesNamespace? Namespace { get; set; }

    [Required] public string Kind { get; private set; } = null!;

    [Required] public KubernetesResourceHealthStatus HealthStatus { get; private set; } = null!;

    [Optional] public KubernetesResourceSyncStatus? SyncStatus { get; set; }

    [Optional] public string? HealthStatusMessage { get; set; }

    [Optional] public string? SyncStatusMessage { get; set; }

    [Optional] public ManifestSummaryResource? ManifestSummary { get; set; }

    [Optional] public ExternalLinkResource? ExternalLink { get; set; }

    [Required] public ResourceSourceId ResourceSourceId { get; private set; } = null!;

    [Required] public ResourceSourceType SourceType { get; private set; }

    [Required] public Instant LastUpdated { get; private set; }

    [Required] public IReadOnlyCollection<KubernetesLiveStatusDetailedResource> Children { get; private set; } = null!;

    [Optional] public DesiredResourceId? DesiredResourceId { get; set; }

    [Optional] public KubernetesMonitoredResourceId? ResourceId { get; set; }
}
