/*
 * Translates between the agent's live status message contracts and the server's live status
 * commands and responses. Each MapCommand overload checks the application instance ID and converts
 * the cluster ID. It then maps each resource list element by element through the matching
 * MapMonitoredResource overload or the key mapper. Each MapResponse overload builds the agent-side
 * reply from a command result. Status and sync codes go through two switches that merge some agent
 * values and throw on any value they do not list. The class has no fields, so every call only
 * builds new objects from its input.
 */
using System;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Machines;
using ResourceKey = Octopus.Observability.MessageContracts.Features.Kubernetes.ResourceKey;

namespace Octopus.Observability.Mappers;

public static class LiveStatusServiceMapper
{
    /// <summary>
    /// Arguments are evaluated left to right, so a missing application instance ID throws
    /// ArgumentException before any resource is mapped. ToArray runs each lazy Select here, so a
    /// bad status code in any list throws during this call rather than later inside the command.
    /// </summary>
    public static UpdateLiveStatusResourcesCommand MapCommand(UpdateMonitoredResourcesRequest request)
    {
        return new UpdateLiveStatusResourcesCommand(
            request.ApplicationInstanceId.Value.ToApplicationInstanceId() ?? throw new ArgumentException("Missing application instance ID"),
            request.ClusterId.Value.ToMachineId(),
            request.PresentMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.ChildMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.MissingMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.UnknownMonitoredResources.Select(MapMonitoredResource).ToArray()
        );
    }
    
    /// <summary>
    /// Field for field this is the same as the update overload; only the request and command types
    /// differ.
    /// </summary>
    public static ReplaceLiveStatusResourcesCommand MapCommand(ReplaceMonitoredResourcesRequest request)
    {
        return new ReplaceLiveStatusResourcesCommand(
            request.ApplicationInstanceId.Value.ToApplicationInstanceId() ?? throw new ArgumentException("Missing application instance ID"),
            request.ClusterId.Value.ToMachineId(),
            request.PresentMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.ChildMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.MissingMonitoredResources.Select(MapMonitoredResource).ToArray(),
            request.UnknownMonitoredResources.Select(MapMonitoredResource).ToArray()
        );
    }

    /// <summary>
    /// Sync sends only desired resource IDs for present, missing and unknown resources, with no
    /// details, statuses or manifests. Child resources travel as bare keys, placed last in the
    /// argument list, unlike the update and replace commands where children come second.
    /// </summary>
    public static SyncLiveStatusResourcesCommand MapCommand(SyncMonitoredResourcesRequest request)
    {
        return new SyncLiveStatusResourcesCommand(
            request.ApplicationInstanceId.Value.ToApplicationInstanceId() ?? throw new ArgumentException("Missing application instance ID"),
            request.ClusterId.Value.ToMachineId(),
            request.PresentDesiredResourceIds.Select(id => id.Value.ToDesiredResourceId()).ToArray(),
            request.MissingDesiredResourceIds.Select(id => id.Value.ToDesiredResourceId()).ToArray(),
            request.UnknownDesiredResourceIds.Select(id => id.Value.ToDesiredResourceId()).ToArray(),
            request.ChildResourceKeys.Select(MapResourceKey).ToArray()
            
        );
    }
    
    /// <summary>
    /// Only identifiers cross here: the two IDs and the keys of the children to delete.
    /// </summary>
    public static DeleteChildKubernetesMonitoredResourcesCommand MapCommand(DeleteChildMonitoredResourcesRequest request)
    {
        return new DeleteChildKubernetesMonitoredResourcesCommand(
            request.ApplicationInstanceId.Value.ToApplicationInstanceId() ?? throw new ArgumentException("Missing application instance ID"),
            request.ClusterId.Value.ToMachineId(),
            request.ResourceKeys.Select(MapResourceKey).ToArray()
        );
    }
    
    /// <summary>
    /// Agent key to server key. An empty namespace becomes null rather than an empty namespace
    /// value, and group and kind are copied unchanged.
    /// </summary>
    static ResourceKey MapResourceKey(MessageContracts.ResourceKey k)
    {
        return new ResourceKey(new KubernetesResourceName(k.Name), k.KubernetesNamespace.IsNullOrEmpty() ? null : k.KubernetesNamespace.ToKubernetesNamespace(), k.Group, k.Kind);
    }

    /// <summary>
    /// Present resources are the only kind that carries a resource UUID, a sync status and a
    /// manifest converted with ToManifestWithSensitiveValues. The namespace is set after
    /// construction and is null when the agent sent an empty string.
    /// </summary>
    public static PresentMonitoredResourceResource MapMonitoredResource(MessageContracts.PresentMonitoredResource resource)
    {
        return new PresentMonitoredResourceResource(
            resource.DesiredResourceId.Value.ToDesiredResourceId(),
            resource.ResourceUuid.Value.ToKubernetesMonitoredResourceId(),
            resource.ResourceDetails.Name.ToKubernetesResourceName(),
            MapGroupVersionKind(resource.ResourceDetails),
            MapResourceStatus(resource.ResourceStatus),
            MapResourceSyncStatus(resource.ResourceSyncStatus),
            resource.Manifest.Value.ToManifestWithSensitiveValues()
        )
        {
            KubernetesNamespace = string.IsNullOrEmpty(resource.ResourceDetails.KubernetesNamespace) ? null : resource.ResourceDetails.KubernetesNamespace?.ToKubernetesNamespace()
        };
    }
    
    /// <summary>
    /// Children point at both their direct parent and the top-level parent by UUID. They have no
    /// desired resource ID and no sync status. Their manifest is passed as the raw value with no
    /// sensitive-value conversion, unlike present resources.
    /// </summary>
    public static ChildMonitoredResourceResource MapMonitoredResource(MessageContracts.ChildMonitoredResource resource)
    {
        return new ChildMonitoredResourceResource(
            resource.RootParentResourceUuid.Value.ToKubernetesMonitoredResourceId(),
            resource.ParentResourceUuid.Value.ToKubernetesMonitoredResourceId(),
            resource.ResourceUuid.Value.ToKubernetesMonitoredResourceId(),
            resource.ResourceDetails.Name.ToKubernetesResourceName(),
            MapGroupVersionKind(resource.ResourceDetails),
            MapResourceStatus(resource.ResourceStatus),
            resource.Manifest.Value
        )
        {
            KubernetesNamespace = string.IsNullOrEmpty(resource.ResourceDetails.KubernetesNamespace) ? null : resource.ResourceDetails.KubernetesNamespace?.ToKubernetesNamespace(),
        };
    }
    
    /// <summary>
    /// Missing resources keep their name, kind and namespace but have no UUID or manifest.
    /// </summary>
    public static MissingMonitoredResourceResource MapMonitoredResource(MessageContracts.MissingMonitoredResource resource)
    {
        return new MissingMonitoredResourceResource(
            resource.DesiredResourceId.Value.ToDesiredResourceId(),
            resource.ResourceDetails.Name.ToKubernetesResourceName(),
            MapGroupVersionKind(resource.ResourceDetails),
            MapResourceStatus(resource.ResourceStatus),
            MapResourceSyncStatus(resource.ResourceSyncStatus)
        )
        {
            KubernetesNamespace = string.IsNullOrEmpty(resource.ResourceDetails.KubernetesNamespace) ? null : resource.ResourceDetails.KubernetesNamespace?.ToKubernetesNamespace(),
        };
    }
    
    /// <summary>
    /// Unknown resources carry only the desired ID and the two statuses, with no name, kind or
    /// namespace.
    /// </summary>
    public static UnknownMonitoredResourceResource MapMonitoredResource(MessageContracts.UnknownMonitoredResource resource)
    {
        return new UnknownMonitoredResourceResource(
            resource.DesiredResourceId.Value.ToDesiredResourceId(),
            MapResourceStatus(resource.ResourceStatus),
            MapResourceSyncStatus(resource.ResourceSyncStatus)
        );
    }

    /// <summary>
    /// Group, version and kind are copied as given, with no checks or defaults.
    /// </summary>
    static GroupVersionKindResource MapGroupVersionKind(ResourceDetails details)
    {
        return new GroupVersionKindResource(details.GroupVersionKind.Group, details.GroupVersionKind.Version, details.GroupVersionKind.Kind);
    }

    /// <summary>
    /// The message passes through unchanged; the JSON patch goes through
    /// ToJsonPatchWithSensitiveValues.
    /// </summary>
    static ResourceSyncStatusResource MapResourceSyncStatus(SyncStatus syncStatus)
    {
        return new ResourceSyncStatusResource(MapSyncStatusCode(syncStatus.SyncStatusCode), syncStatus.Message)
        {
            JsonPatch = syncStatus.JsonPatch.ToJsonPatchWithSensitiveValues()
        };
    }

    /// <summary>
    /// Unknown is merged into InSync, so a resource whose sync state the agent could not tell is
    /// shown as in sync. Any unlisted value, such as an undefined number, throws
    /// ArgumentOutOfRangeException with the enum type's name as the parameter name.
    /// </summary>
    public static SyncStatusCodeResource MapSyncStatusCode(SyncStatusCode code)
    {
        return code switch
        {
            SyncStatusCode.Insync => SyncStatusCodeResource.InSync,
            SyncStatusCode.Unknown => SyncStatusCodeResource.InSync,
            SyncStatusCode.Notapplicable => SyncStatusCodeResource.NotApplicable,
            SyncStatusCode.Outofsync => SyncStatusCodeResource.OutOfSync,
            _ => throw new ArgumentOutOfRangeException(nameof(SyncStatusCode), code, null)
        };
    }

    static ResourceStatusResource MapResourceStatus(ResourceStatus resourceStatus)
    {
        return new ResourceStatusResource(MapStatusCode(resourceStatus.ResourceStatusCode), resourceStatus.Message);
    }
    
    /// <summary>
    /// Suspended is merged into Unknown; the other five listed codes map one to one, and anything
    /// else throws.
    /// </summary>
    public static StatusCodeResource MapStatusCode(ResourceStatusCode code)
    {
        return code switch
        {
            ResourceStatusCode.Unknown => StatusCodeResource.Unknown,
            ResourceStatusCode.Suspended => StatusCodeResource.Unknown,
            ResourceStatusCode.Degraded => StatusCodeResource.Degraded,
            ResourceStatusCode.Progressing => StatusCodeResource.Progressing,
            ResourceStatusCode.Healthy => StatusCodeResource.Healthy,
            ResourceStatusCode.Notapplicable => StatusCodeResource.NotApplicable,
            ResourceStatusCode.Missing => StatusCodeResource.Missing,
            _ => throw new ArgumentOutOfRangeException(nameof(ResourceStatusCode), code, null)
        };
    }

    /// <summary>
    /// Update, replace and delete replies carry no data, so the command response is ignored.
    /// </summary>
    public static UpdateMonitoredResourcesResponse MapResponse(UpdateLiveStatusResourcesResponse response)
    {
        return new UpdateMonitoredResourcesResponse();
    }
    
    public static ReplaceMonitoredResourcesResponse MapResponse(ReplaceLiveStatusResourcesResponse response)
    {
        return new ReplaceMonitoredResourcesResponse();
    }

    /// <summary>
    /// The nested collection initializers add the projected items to the reply's existing
    /// collections rather than assigning new ones. Each missing desired resource ID is sent as the
    /// string form of its value, and missing child keys go back through the server-to-agent key
    /// mapper.
    /// </summary>
    public static SyncMonitoredResourcesResponse MapResponse(SyncLiveStatusResourcesResponse response)
    {
        return new MessageContracts.SyncMonitoredResourcesResponse
        {
            MissingDesiredResources =
            {
                response.MissingAppliedResources.Select(r => new MessageContracts.DesiredResourceId
                {
                    Value = r.DesiredResourceId.Value.ToString()
                })
            },
            MissingChildren =
            {
                response.MissingChildrenResources.Select(MapResourceKey)
            }
        };
    }

    public static DeleteChildMonitoredResourcesResponse MapResponse(DeleteChildKubernetesMonitoredResourcesResponse response)
    {
        return new DeleteChildMonitoredResourcesResponse();
    }

    /// <summary>
    /// Reverse of the other MapResourceKey; C# picks between them by parameter type. A null
    /// namespace stays null instead of becoming an empty string.
    /// </summary>
    static MessageContracts.ResourceKey MapResourceKey(MessageContracts.Features.Kubernetes.ResourceKey k)
    {
        return new MessageContracts.ResourceKey
        {
            Name = k.Name.Value,
            KubernetesNamespace = k.Namespace?.Value,
            Group = k.Group,
            Kind = k.Kind
        };
    }
}
