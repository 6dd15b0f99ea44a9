/*
 * Describes a Kubernetes resource found below a monitored root, linked by id to its direct parent
 * and its root parent, together with where its manifest is kept in the encrypted attachment store.
 * The store path is built by ManifestFilePath from the monitored-resources directory plus the
 * resource source, application instance and resource ids. AttachmentReferences and both
 * GetManifestAttachmentKey overloads use that same path, so they always name the same stored file.
 * The extension class builds a ResourceKey from name, namespace, group and kind.
 */
using System.Collections.Generic;
using System.IO;
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model;
using Octopus.Core.Model.Attachments;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models;

public class ChildKubernetesMonitoredResource : IHaveEncryptedAttachments, IHaveKubernetesManifest
{
    /// <summary>
    /// Takes the SqlResourceKey as given instead of deriving it, and leaves GroupVersionKind and
    /// HealthStatus null.
    /// </summary>
    private ChildKubernetesMonitoredResource(KubernetesMonitoredResourceId id, KubernetesMonitoredResourceId rootParentResourceId,
        KubernetesResourceName name,
        KubernetesNamespace kubernetesNamespace,
        ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId,
        ResourceSourceType resourceSourceType,
        KubernetesMonitoredResourceId parentResourceId, Instant lastUpdated, SqlResourceKey sqlResourceKey, ManifestId manifestId)
    {
        Id = id;
        RootParentResourceId = rootParentResourceId;
        Name = name;
        KubernetesNamespace = kubernetesNamespace;
        GroupVersionKind = null;
        HealthStatus = null;
        ParentResourceId = parentResourceId;
        ApplicationInstanceId = applicationInstanceId;
        ResourceSourceId = resourceSourceId;
        ResourceSourceType = resourceSourceType;
        LastUpdated = lastUpdated;
        SqlResourceKey = sqlResourceKey;
        ManifestId = manifestId;
    }

    /// <summary>
    /// Derives SqlResourceKey from the arguments, so groupVersionKind must not be null or reading
    /// its Group throws a NullReferenceException.
    /// </summary>
    public ChildKubernetesMonitoredResource(KubernetesMonitoredResourceId id, KubernetesMonitoredResourceId rootParentResourceId,
        KubernetesResourceName name,
        KubernetesNamespace kubernetesNamespace,
        GroupVersionKind groupVersionKind, HealthStatus? status, KubernetesMonitoredResourceId parentResourceId, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ResourceSourceType resourceSourceType, Instant lastUpdated, ManifestId manifestId)
    {
        Id = id;
        RootParentResourceId = rootParentResourceId;
        Name = name;
        KubernetesNamespace = kubernetesNamespace;
        GroupVersionKind = groupVersionKind;
        HealthStatus = status;
        ParentResourceId = parentResourceId;
        ApplicationInstanceId = applicationInstanceId;
        ResourceSourceId = resourceSourceId;
        ResourceSourceType = resourceSourceType;
        LastUpdated = lastUpdated;
        ManifestId = manifestId;
        // The version part of groupVersionKind is not passed, so it cannot affect this key; two
        // resources that differ only in API version get the same key.
        SqlResourceKey = SqlResourceKey.FromProperties(name, kubernetesNamespace, groupVersionKind.Group, groupVersionKind.Kind);
    }
    
    public KubernetesMonitoredResourceId Id { get; private set; }
    public KubernetesMonitoredResourceId RootParentResourceId { get; private set; }
    public KubernetesMonitoredResourceId? ParentResourceId { get; private set; }
    public HealthStatus? HealthStatus { get; private set; }
    
    public KubernetesResourceName Name { get; private set; }
    public KubernetesNamespace KubernetesNamespace { get; private set; }
    public GroupVersionKind GroupVersionKind { get; private set; }
    public ApplicationInstanceId ApplicationInstanceId { get; private set; }
    public ResourceSourceId ResourceSourceId { get; private set; }
    public ResourceSourceType ResourceSourceType { get; private set; }

    public Instant LastUpdated { get; private set; }
    
    public byte[] DataVersion { get; private set; }
    public SqlResourceKey SqlResourceKey { get; private set; }
    public ManifestId ManifestId { get; private set; }
    /// <summary>
    /// Builds a new one-element array on each read; its single key is the same path that
    /// GetManifestAttachmentKey uses.
    /// </summary>
    public IEnumerable<AttachmentReference> AttachmentReferences => new[]
    {
        GetAttachmentReference()
    };
    
    private AttachmentReference GetAttachmentReference()
    {
        return new AttachmentReference
        {
            Key = ManifestFilePath(ResourceSourceId, ApplicationInstanceId, Id),
        };
    }

    /// <summary>
    /// Adds "/MonitoredResources" to the shared root, which keeps these manifests apart from
    /// desired-resource manifests, whose directory ends in "/DesiredResources".
    /// </summary>
    public static string EncryptedAttachmentDirectoryName => AttachmentStoreManifestRepository.LiveObjectStatusRootEncryptedAttachmentDirectoryName + "/MonitoredResources";
    
    private static string ManifestFilePath(ResourceSourceId resourceSourceId,
        ApplicationInstanceId applicationInstanceId,
        KubernetesMonitoredResourceId id)
    {
        // For resource source id S, application instance id A and resource id R, the result is the
        // directory name, then S, then A, then R, joined by Path.Combine with the platform's
        // directory separator.
        return Path.Combine(EncryptedAttachmentDirectoryName,  resourceSourceId.Value.ToString(), applicationInstanceId.Value.ToString(),id.Value.ToString());
    }

    public ManifestAttachmentKey GetManifestAttachmentKey()
    {
        // Passes this instance's own ids and ManifestId to the static overload, so instance and
        // static callers get identical keys.
        return GetManifestAttachmentKey(ResourceSourceId, ApplicationInstanceId, Id, ManifestId);
    }
    
    /// <summary>
    /// Lets callers compute the key from ids alone, without loading a resource; pairs the store
    /// path with the manifest id.
    /// </summary>
    public static ManifestAttachmentKey GetManifestAttachmentKey(ResourceSourceId resourceSourceId,
        ApplicationInstanceId applicationInstanceId,
        KubernetesMonitoredResourceId id, ManifestId manifestId)
    {
        return new ManifestAttachmentKey(ManifestFilePath(resourceSourceId, applicationInstanceId, id), manifestId);
    }
}

public static class KubernetesMonitoredResourceExtensionMethods
{
    /// <summary>
    /// Throws a NullReferenceException if GroupVersionKind is null, as it is after the private
    /// constructor. Unlike SqlResourceKey, this key is built here from the current property values.
    /// </summary>
    public static ResourceKey ResourceKey(this ChildKubernetesMonitoredResource k)
    {
        return new ResourceKey(k.Name, k.KubernetesNamespace, k.GroupVersionKind.Group, k.GroupVersionKind.Kind);
    }
}
