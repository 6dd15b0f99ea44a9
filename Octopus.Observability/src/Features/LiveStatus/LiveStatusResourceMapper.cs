/*
 * Turns monitored Kubernetes resources and Argo CD applications into live-status trees, grouped
 * either per deployment target or per Argo CD gateway instance. Each public entry point groups its
 * inputs by source, reduces the distinct health codes and earliest update time of each group to
 * one overall status via LiveStatusReducer, and then builds the group's resource tree. Tree nodes
 * come from overloaded MapRecursive methods, which descend into child resources through a lookup
 * keyed by parent id. Each public call reads the clock once and passes that instant everywhere, so
 * all nodes in one result are judged against the same moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using NodaTime.Extensions;
using Octopus.Core.Model;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Features.LiveStatus.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus;

/// <summary>
/// Holds no state; the only outside input is the system clock read in the two public methods.
/// </summary>
public static class LiveStatusResourceMapper
{
    /// <summary>
    /// Yields one entry per distinct ResourceSourceId found in appliedResources. A source that has
    /// only child or unknown desired resources produces no entry.
    /// </summary>
    public static IReadOnlyCollection<KubernetesMachineLiveStatusResource> MapLiveStatusForMachines(
        ApplicationInstanceDeploymentStatus applicationInstanceDeploymentStatus,
        IReadOnlyCollection<AppliedKubernetesMonitoredResource> appliedResources,
        IReadOnlyCollection<ChildKubernetesMonitoredResource> childResources,
        ICollection<KubernetesDesiredResource> unknownDesiredResources)
    {
        // ILookup returns an empty sequence for an absent key, so the indexing below never throws
        // for sources with no children or unknown resources.
        var appliedResourcesByMachine = appliedResources.ToLookup(r => r.ResourceSourceId);
        var childResourcesByMachine = childResources.ToLookup(r => r.ResourceSourceId);
        var unknownDesiredResourcesByMachine = unknownDesiredResources.ToLookup(r => r.ResourceSourceId);

        var targetIds = appliedResources.Select(r => r.ResourceSourceId).Distinct();

        // One instant is shared by the reducer and every node so that staleness checks agree
        // across the whole result.
        var now = SystemClock.Instance.GetCurrentInstant();
        return targetIds.Select(resourceSourceId =>
        {
            var appliedResourcesForMachine = appliedResourcesByMachine[resourceSourceId].ToList();

            // A set keeps only which codes occur, not how many; three healthy resources and one
            // healthy resource reduce the same way.
            var calculatedHealthStatuses = appliedResourcesForMachine.Select(r => r.HealthStatus.Code).ToHashSet();
            // Casting to Instant? lets DefaultIfEmpty(null) and Min return null instead of
            // throwing on an empty sequence. Here each group holds at least one resource, because
            // the ids come from appliedResources. Given instants t1 earlier than t2, the result is
            // t1, the stalest update.
            var lastUpdated = appliedResourcesForMachine.Select(r => r.LastUpdated).Cast<Instant?>().DefaultIfEmpty(null).Min();
            var liveStatus = LiveStatusReducer.CalculateHealthStatus(applicationInstanceDeploymentStatus, calculatedHealthStatuses, now, lastUpdated);
            return new KubernetesMachineLiveStatusResource(
                resourceSourceId.ToMachineId(),
                liveStatus.ToString(),
                BuildResourceTreeForMachine(
                    appliedResourcesForMachine,
                    childResourcesByMachine[resourceSourceId],
                    unknownDesiredResourcesByMachine[resourceSourceId],
                    now));
        }).ToArray();
    }

    /// <summary>
    /// Yields one entry per distinct ArgoCDGatewayId among the applications. Applied resources are
    /// tied to an application by converting its id to a ResourceSourceId, not by their own gateway.
    /// </summary>
    public static IReadOnlyCollection<KubernetesArgoCDInstanceLiveStatusResource> MapLiveStatusForArgoCDApplications(
        ApplicationInstanceDeploymentStatus applicationInstanceDeploymentStatus,
        IReadOnlyCollection<ArgoCDApplication> applications,
        IReadOnlyCollection<AppliedKubernetesMonitoredResource> appliedResources,
        IReadOnlyCollection<ChildKubernetesMonitoredResource> childResources,
        ICollection<ArgoCDDesiredResource> unknownDesiredResources,
        ISet<ArgoCDApplicationId> applicationIdsWithGitDrift)
    {
        var argoCDApplicationsByInstance = applications.ToLookup(app => app.ArgoCDGatewayId);

        var targetIds = applications.Select(app => app.ArgoCDGatewayId).Distinct();

        var currentTime = SystemClock.Instance.GetCurrentInstant();
        return targetIds.Select(instanceId =>
        {
            var argoCDApplicationsForInstance = argoCDApplicationsByInstance[instanceId].ToList();
            // Argo CD health codes are translated into the shared health code set before the
            // reducer combines them.
            var calculatedHealthStatuses = argoCDApplicationsForInstance.Select(app => app.HealthStatusCode.MapArgoCDApplicationHealthStatus()).ToHashSet();
            // Application ids are converted to the key type used on applied resources so they can
            // filter them below.
            var appIdAsResourceSourceIdLookup = argoCDApplicationsForInstance.Select(app => app.Id.ToResourceSourceId()).ToHashSet();
            // The earliest time is taken across both the filtered applied resources and the
            // applications' own LastModified values. This scans the whole appliedResources
            // collection once per instance.
            var lastModified = appliedResources.Where(ar => appIdAsResourceSourceIdLookup.Contains(ar.ResourceSourceId)).Select(ar => ar.LastUpdated)
                .Concat(argoCDApplicationsForInstance.Select(app => app.LastModified.ToInstant())).Cast<Instant?>().DefaultIfEmpty(null).Min();
            var liveStatus = LiveStatusReducer.CalculateHealthStatus(applicationInstanceDeploymentStatus, calculatedHealthStatuses, currentTime, lastModified);
            return new KubernetesArgoCDInstanceLiveStatusResource(
                instanceId,
                liveStatus.ToString(),
                BuildResourceTreeForArgoCDInstance(
                    argoCDApplicationsForInstance,
                    appliedResources,
                    childResources,
                    unknownDesiredResources,
                    currentTime,
                    applicationIdsWithGitDrift));
        }).ToArray();
    }

    /// <summary>
    /// Builds one root node per application, each owning only the resources whose source id matches
    /// that application's id.
    /// </summary>
    static IReadOnlyCollection<KubernetesLiveStatusResource> BuildResourceTreeForArgoCDInstance(
        IEnumerable<ArgoCDApplication> applications,
        IEnumerable<AppliedKubernetesMonitoredResource> appliedResources,
        IEnumerable<ChildKubernetesMonitoredResource> childResources,
        IEnumerable<DesiredResource> unknownDesiredResources,
        Instant now,
        ISet<ArgoCDApplicationId> applicationIdsWithGitDrift)
    {
        var appliedResourcesBySource = appliedResources.ToLookup(r => r.ResourceSourceId);
        var childResourcesBySource = childResources.ToLookup(r => r.ResourceSourceId);
        var unknownDesiredResourcesBySource = unknownDesiredResources.ToLookup(r => r.ResourceSourceId);

        return applications.Select(app =>
        {
            var sourceId = app.Id.ToResourceSourceId();
            return BuildResourceTreeForArgoCDApplication(
                app,
                appliedResourcesBySource[sourceId],
                childResourcesBySource[sourceId],
                unknownDesiredResourcesBySource[sourceId],
                now,
                applicationIdsWithGitDrift);
        }).ToArray();
    }

    /// <summary>
    /// The root is a synthetic node of kind Application in group argoproj.io, whose children are
    /// the application's applied resources. Its health comes from the application's code with an
    /// empty message, aged against LastModified. It has no monitored id because the application is
    /// not itself a monitored resource, and its desired id is built from the application's Uid.
    /// </summary>
    static KubernetesLiveStatusResource BuildResourceTreeForArgoCDApplication(
        ArgoCDApplication application,
        IEnumerable<AppliedKubernetesMonitoredResource> appliedResources,
        IEnumerable<ChildKubernetesMonitoredResource> childResources,
        IEnumerable<DesiredResource> unknownDesiredResources,
        Instant now,
        ISet<ArgoCDApplicationId> applicationIdsWithGitDrift)
    {
        var parentLookup = childResources.ToLookup(r => r.ParentResourceId);
        // ToDictionary throws if two unknown desired resources share an Id.
        var unknownDesiredResourceLookup = unknownDesiredResources.ToDictionary(r => r.Id);
        var resource = new KubernetesLiveStatusResource(
            application.Name.ToKubernetesResourceName(),
            "Application",
            "argoproj.io",
            new HealthStatus(
                application.HealthStatusCode.MapArgoCDApplicationHealthStatus(),
                string.Empty).MapHealthStatus(
                now,
                application.LastModified.ToInstant()),
            application.ArgoCDGatewayId.ToResourceSourceId(),
            appliedResources.Select(
                r => MapRecursive(
                    r,
                    parentLookup,
                    unknownDesiredResourceLookup,
                    now)).ToArray(),
            desiredResourceId: new DesiredResourceId(application.Uid),
            monitoredResourceId: null,
            ResourceSourceType.ArgoCDApplication,
            lastUpdated: application.LastModified.ToInstant())
        {
            // Root messages are set to null, unlike resource nodes, which copy them from their
            // health and sync status.
            SyncStatus = application.SyncStatusCode.MapArgoCDApplicationSyncStatus().ToKubernetesResourceSyncStatus(),
            Namespace = application.KubernetesNamespace,
            HealthStatusMessage = null,
            SyncStatusMessage = null
        };

        // The override runs after the tree is complete so it reaches every descendant, not just
        // the root.
        if (applicationIdsWithGitDrift.Contains(application.Id))
        {
            OverrideSyncStatusToUnknown(resource);
        }

        return resource;
    }

    /// <summary>
    /// Walks the whole subtree depth-first. Nodes whose SyncStatus is null stay null, since a null
    /// sync status is kept apart from an unknown one, but their children are still visited.
    /// </summary>
    static void OverrideSyncStatusToUnknown(KubernetesLiveStatusResource resource)
    {
        if (resource.SyncStatus != null)
        {
            resource.SyncStatus = SyncStatusCode.Unknown.ToKubernetesResourceSyncStatus();
            resource.SyncStatusMessage = null;
        }

        foreach (var child in resource.Children)
        {
            OverrideSyncStatusToUnknown(child);
        }
    }

    /// <summary>
    /// Returns a flat list of roots, one per applied resource, each carrying its own descendants.
    /// </summary>
    static IReadOnlyCollection<KubernetesLiveStatusResource> BuildResourceTreeForMachine(
        IEnumerable<AppliedKubernetesMonitoredResource> appliedResources,
        IEnumerable<ChildKubernetesMonitoredResource> childResources,
        IEnumerable<DesiredResource> unknownDesiredResources,
        Instant now)
    {
        var parentLookup = childResources.ToLookup(r => r.ParentResourceId);
        // Throws on duplicate desired ids, as in the Argo CD builder.
        var unknownDesiredResourceLookup = unknownDesiredResources.ToDictionary(r => r.Id);
        return appliedResources.Select(r => MapRecursive(
            r,
            parentLookup,
            unknownDesiredResourceLookup,
            now)).ToArray();
    }

    /// <summary>
    /// Each arm calls the overload matching the pattern's type, so this method never calls itself.
    /// A subtype not listed here throws NotImplementedException.
    /// </summary>
    static KubernetesLiveStatusResource MapRecursive(
        AppliedKubernetesMonitoredResource resource,
        ILookup<KubernetesMonitoredResourceId, ChildKubernetesMonitoredResource> parentLookup,
        IDictionary<DesiredResourceId, DesiredResource> unknownResourceLookup,
        Instant now) =>
        resource switch
        {
            PresentKubernetesMonitoredResource concreteResource => MapRecursive(
                concreteResource,
                parentLookup,
                unknownResourceLookup,
                now),
            MissingKubernetesMonitoredResource missingResource => MapRecursive(
                missingResource,
                parentLookup,
                unknownResourceLookup,
                now),
            UnknownKubernetesMonitoredResource unknownResource => MapRecursive(
                unknownResource,
                parentLookup,
                unknownResourceLookup,
                now
            ),
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// A present resource is the only applied kind that gets children, found by its monitored Id in
    /// parentLookup; each child is mapped by the ChildKubernetesMonitoredResource overload.
    /// </summary>
    static KubernetesLiveStatusResource MapRecursive(
        PresentKubernetesMonitoredResource resource,
        ILookup<KubernetesMonitoredResourceId, ChildKubernetesMonitoredResource> parentLookup,
        IDictionary<DesiredResourceId, DesiredResource> unknownResourceLookup,
        Instant now)
    {
        var children = parentLookup[resource.Id];
        return new KubernetesLiveStatusResource(
            resource.Name,
            resource.GroupVersionKind.Kind,
            resource.GroupVersionKind.Group,
            resource.HealthStatus.MapHealthStatus(
                now,
                resource.LastUpdated),
            resource.ResourceSourceId,
            children.Select(c => MapRecursive(c, parentLookup, unknownResourceLookup, now)).ToArray(),
            resource.DesiredResourceId,
            resource.Id,
            resource.ResourceSourceType,
            resource.LastUpdated)
        {
            Namespace = resource.KubernetesNamespace,
            SyncStatus = resource.SyncStatus.MapSyncStatus(),
            HealthStatusMessage = resource.HealthStatus?.Message,
            SyncStatusMessage = resource.SyncStatus?.Message
        };
    }

    /// <summary>
    /// A missing resource has no live object, so it gets no children and a null monitored id, but
    /// keeps its desired id so it can still be matched to what was intended.
    /// </summary>
    static KubernetesLiveStatusResource MapRecursive(
        MissingKubernetesMonitoredResource resource,
        ILookup<KubernetesMonitoredResourceId, ChildKubernetesMonitoredResource> parentLookup,
        IDictionary<DesiredResourceId, DesiredResource> unknownResourceLookup,
        Instant now) =>
        new(
            resource.Name,
            resource.GroupVersionKind.Kind,
            resource.GroupVersionKind.Group,
            resource.HealthStatus.MapHealthStatus(now, resource.LastUpdated),
            resource.ResourceSourceId,
            [],
            resource.DesiredResourceId,
            null,
            resource.ResourceSourceType,
            resource.LastUpdated)
        {
            Namespace = resource.KubernetesNamespace,
            SyncStatus = resource.SyncStatus.MapSyncStatus(),
            HealthStatusMessage = resource.HealthStatus?.Message,
            SyncStatusMessage = resource.SyncStatus?.Message
        };

    /// <summary>
    /// Name, kind, group and source come from the matching desired resource, since an unknown
    /// resource has nothing observed to describe it. The dictionary indexer throws
    /// KeyNotFoundException if that desired resource was not supplied. Namespace is not set here.
    /// </summary>
    static KubernetesLiveStatusResource MapRecursive(
        UnknownKubernetesMonitoredResource resource,
        ILookup<KubernetesMonitoredResourceId, ChildKubernetesMonitoredResource> parentLookup,
        IDictionary<DesiredResourceId, DesiredResource> unknownResourceLookup,
        Instant now)
    {
        var desiredResource = unknownResourceLookup[resource.DesiredResourceId];
        return new KubernetesLiveStatusResource(
            desiredResource.Name,
            desiredResource.GroupVersionKind.Kind,
            desiredResource.GroupVersionKind.Group,
            resource.HealthStatus.MapHealthStatus(now, resource.LastUpdated),
            desiredResource.ResourceSourceId,
            [],
            desiredResource.Id,
            null,
            resource.ResourceSourceType,
            resource.LastUpdated)
        {
            SyncStatus = resource.SyncStatus.MapSyncStatus(),
            HealthStatusMessage = resource.HealthStatus?.Message,
            SyncStatusMessage = resource.SyncStatus?.Message
        };
    }

    /// <summary>
    /// Child nodes get a null desired id and no SyncStatus or sync message, so the git-drift
    /// override passes over them. Recursion stops only where parentLookup has no entries; parent
    /// links that form a cycle would recurse without end.
    /// </summary>
    static KubernetesLiveStatusResource MapRecursive(
        ChildKubernetesMonitoredResource resource,
        ILookup<KubernetesMonitoredResourceId, ChildKubernetesMonitoredResource> parentLookup,
        IDictionary<DesiredResourceId, DesiredResource> unknownResourceLookup,
        Instant now)
    {
        var children = parentLookup[resource.Id];
        return new KubernetesLiveStatusResource(
                resource.Name,
                resource.GroupVersionKind.Kind,
                resource.GroupVersionKind.Group,
                resource.HealthStatus.MapHealthStatus(
                    now,
                    resource.LastUpdated),
                resource.ResourceSourceId,
                children.Select(c => MapRecursive(c, parentLookup, unknownResourceLookup, now)).ToArray(),
                null,
                resource.Id,
                resource.ResourceSourceType,
                resource.LastUpdated)
            {
                Namespace = resource.KubernetesNamespace,
                HealthStatusMessage = resource.HealthStatus?.Message,
            };
    }
}
