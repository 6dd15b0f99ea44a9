/*
 * Holds one update for an applied Kubernetes resource that is tied to a desired resource. The
 * update takes one of three shapes, and a factory method chooses which. A present resource carries
 * its monitored resource id, its identity, a manifest and a JSON patch. A missing one keeps its
 * name, namespace and group-version-kind but has no id, manifest or patch. An unknown one keeps
 * only the desired resource id, the health and sync statuses and the source fields, so for
 * factory-built instances Type tells which other properties are null.
 */
using System;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// As a record, two updates compare equal when every property below matches, including the nulls
/// the factories set.
/// </summary>
public record AppliedResourceUpdate
{
    /// <summary>
    /// Protected, so outside code must go through the factories, which keep Type and the null
    /// fields consistent; derived records can still call it. The parameter names are PascalCase so
    /// that named arguments such as ResourceId: null in the factories bind to them.
    /// </summary>
    protected AppliedResourceUpdate(
        DesiredResourceId DesiredResourceId,
        KubernetesMonitoredResourceId ResourceId,
        KubernetesResourceName Name,
        KubernetesNamespace KubernetesNamespace,
        GroupVersionKind GroupVersionKind,
        HealthStatus HealthStatus,
        SyncStatus SyncStatus,
        ApplicationInstanceId ApplicationInstanceId,
        ResourceSourceId ResourceSourceId,
        ResourceSourceType ResourceSourceType,
        ObservabilityDbContext.AppliedKubernetesMonitoredResourceType Type,
        ManifestWithSensitiveValues Manifest,
        JsonPatchWithSensitiveValues JsonPatch
    )
    {
        // Plain assignments with no argument checks, so any null a caller passes is stored as it
        // is.
        this.DesiredResourceId = DesiredResourceId;
        this.ResourceId = ResourceId;
        this.Name = Name;
        this.KubernetesNamespace = KubernetesNamespace;
        this.GroupVersionKind = GroupVersionKind;
        this.HealthStatus = HealthStatus;
        this.SyncStatus = SyncStatus;
        this.ApplicationInstanceId = ApplicationInstanceId;
        this.ResourceSourceId = ResourceSourceId;
        this.ResourceSourceType = ResourceSourceType;
        this.Type = Type;
        this.Manifest = Manifest;
        this.JsonPatch = JsonPatch;
    }

    /// <summary>
    /// The only factory that fills ResourceId, Manifest and JsonPatch; it passes them through
    /// unchecked, so a null manifest still yields an update whose Type is Present.
    /// </summary>
    public static AppliedResourceUpdate ForPresentResource(
        DesiredResourceId desiredResourceId,
        KubernetesMonitoredResourceId resourceId,
        KubernetesResourceName name,
        KubernetesNamespace kubernetesNamespace,
        GroupVersionKind groupVersionKind,
        HealthStatus healthStatus,
        SyncStatus syncStatus,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType,
        ManifestWithSensitiveValues manifest,
        JsonPatchWithSensitiveValues jsonPatch
    )
        => new(desiredResourceId,
               resourceId,
               name,
               kubernetesNamespace,
               groupVersionKind,
               healthStatus,
               syncStatus,
               applicationInstanceId,
               resourceSourceId,
               resourceSourceType,
               ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Present,
               manifest,
               jsonPatch);

    /// <summary>
    /// Keeps the resource's name, namespace and group-version-kind but passes null for ResourceId,
    /// Manifest and JsonPatch, and marks Type as Missing.
    /// </summary>
    public static AppliedResourceUpdate ForMissingResource(
        DesiredResourceId desiredResourceId,
        KubernetesResourceName name,
        KubernetesNamespace kubernetesNamespace,
        GroupVersionKind groupVersionKind,
        HealthStatus healthStatus,
        SyncStatus syncStatus,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType
    )
        => new(desiredResourceId,
               ResourceId: null,
               name,
               kubernetesNamespace,
               groupVersionKind,
               healthStatus,
               syncStatus,
               applicationInstanceId,
               resourceSourceId,
               resourceSourceType,
               ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Missing,
               Manifest: null,
               JsonPatch: null);

    /// <summary>
    /// Also drops every Kubernetes identity field, so an Unknown update has Name,
    /// KubernetesNamespace and GroupVersionKind null alongside the id, manifest and patch.
    /// </summary>
    public static AppliedResourceUpdate ForUnknownResource(
        DesiredResourceId desiredResourceId,
        HealthStatus healthStatus,
        SyncStatus syncStatus,
        ApplicationInstanceId applicationInstanceId,
        ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType
    )
        => new(desiredResourceId,
               ResourceId: null,
               Name: null,
               KubernetesNamespace: null,
               GroupVersionKind: null,
               healthStatus,
               syncStatus,
               applicationInstanceId,
               resourceSourceId,
               resourceSourceType,
               ObservabilityDbContext.AppliedKubernetesMonitoredResourceType.Unknown,
               Manifest: null,
               JsonPatch: null);

    /// <summary>
    /// Every factory sets this, so it is the one identity field present in all three shapes.
    /// </summary>
    public DesiredResourceId DesiredResourceId { get; init; }
    public KubernetesMonitoredResourceId ResourceId { get; init; }
    public KubernetesResourceName Name { get; init; }
    public KubernetesNamespace KubernetesNamespace { get; init; }
    public GroupVersionKind GroupVersionKind { get; init; }
    public HealthStatus HealthStatus { get; init; }
    public SyncStatus SyncStatus { get; init; }
    public ApplicationInstanceId ApplicationInstanceId { get; init; }
    public ResourceSourceId ResourceSourceId { get; init; }
    public ResourceSourceType ResourceSourceType { get; init; }
    /// <summary>
    /// Present, Missing or Unknown, depending on which factory built the record; because it is
    /// init-only, a with-expression can change it without changing the other fields.
    /// </summary>
    public ObservabilityDbContext.AppliedKubernetesMonitoredResourceType Type { get; init; }
    /// <summary>
    /// Can hold a value only when built by ForPresentResource; the other two factories pass null
    /// here.
    /// </summary>
    public ManifestWithSensitiveValues Manifest { get; init; }
    public JsonPatchWithSensitiveValues JsonPatch { get; init; }
}
