using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using NodaTime;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

/// <summary>
/// A node in a resource tree; Children holds nested resources of the same type.
/// </summary>
public class KubernetesLiveStatusResource
{
    protected KubernetesLiveStatusResource()
    {
    }

    /// <summary>
    /// Namespace, sync status and the two status messages are not taken here; callers set them
    /// afterwards.
    /// </summary>
    public KubernetesLiveStatusResource(KubernetesResourceName name, string kind, string group, KubernetesResourceHealthStatus healthStatus,
        ResourceSourceId resourceSourceId, IReadOnlyCollection<KubernetesLiveStatusResource> children,
        DesiredResourceId desiredResourceId, KubernetesMonitoredResourceId monitoredResourceId, ResourceSourceType sourceType,
        Instant lastUpdated)
    {
        Name = name;
        Kind = kind;
        Group = group;
        HealthStatus = healthStatus;
        ResourceSourceId = resourceSourceId;
        Children = children;
        DesiredResourceId = desiredResourceId;
        // The monitored id parameter is stored as ResourceId.
        ResourceId = monitoredResourceId;
        SourceType = sourceType;
        LastUpdated = lastUpdated;
    }

    [Required]
    public KubernetesResourceName Name { get; private set; }

    [Optional]
    public KubernetesNamespace? Namespace { get; set; }

    [Required]
    public string Kind { get; private set; }

    [Required]
    public string Group { get; private set; }

    [Required]
    public KubernetesResourceHealthStatus HealthStatus { get; private set; }

    [Optional]
    public KubernetesResourceSyncStatus? SyncStatus { get; set; }

    [Optional]
    public string? HealthStatusMessage { get; set; }

    [Optional]
    public string? SyncStatusMessage { get; set; }

    /// <summary>
    /// Computed on every read from ResourceSourceId and has no setter, so it always matches.
    /// Reading it before ResourceSourceId is set throws NullReferenceException.
    /// </summary>
    [Required]
    [Obsolete("Machine ID is obsolete and will now contain either a Machine ID or an Argo CD Application ID. Use ResourceSourceId instead")]
    public string MachineId => ResourceSourceId.Value;

    /// <summary>
    /// The id of the machine or Argo CD Application that this resource was obtained from 
    /// </summary>
    [Required]
    public ResourceSourceId ResourceSourceId { get; private set; }


    /// <summary>
    /// Required, so a resource with no nested resources has an empty collection.
    /// </summary>
    [Required]
    public IReadOnlyCollection<KubernetesLiveStatusResource> Children { get; private set; }

    /// <summary>
    /// Once added to Octopus, these resources
    /// will have a unique Octopus ID associated with it.
    /// Each time a live status snapshot is taken, we try to
    /// map that resource to an existing Octopus ID 
    /// </summary>
    [Optional]
    public DesiredResourceId? DesiredResourceId { get; set; }
    
    /// <summary>
    /// Once it has been sent to Octopus, an Octopus internal id will be assigned to the resource.
    /// </summary>
    [Optional]
    public KubernetesMonitoredResourceId? ResourceId { get; set; }

    [Required]
    public ResourceSourceType SourceType { get; private set; }

    /// <summary>
    /// A NodaTime Instant, a point on the global timeline with no time zone attached.
    /// </summary>
    [Required]
    public Instant LastUpdated { get; private set; }
}
