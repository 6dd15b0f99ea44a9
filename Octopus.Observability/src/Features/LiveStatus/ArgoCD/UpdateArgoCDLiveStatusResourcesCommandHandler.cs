/*
 * Applies a live-status report from an ArgoCD gateway to the stored Kubernetes resource records of
 * each application instance the reporting application feeds. The handler finds the gateway by its
 * client ID and the application by gateway and UID, then repeats the update for every project,
 * environment and tenant scope the application has. For each scope it prunes child records not
 * named in the report, matches present and missing resources against stored desired resources,
 * marks desired resources nobody matched as unknown, upserts child resources, records counts in
 * metrics and bumps the instance's last-updated time. The matched-ID set filled by the present and
 * missing passes is what the unknown pass reads, so those passes must run first.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Core.Persistence;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.MessageContracts.Features.Tenants;
using Serilog;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD;

/// <summary>
/// Keeps no fields beyond its primary-constructor dependencies, so each call works only from the
/// command and the stores.
/// </summary>
public class UpdateArgoCDLiveStatusResourcesCommandHandler(
    IReadOnlyDocumentStore<ArgoCDGateway, ArgoCDGatewayId> gatewayStore,
    AppliedKubernetesMonitoredResourceRepository appliedResourceRepository,
    ChildKubernetesMonitoredResourceRepository childResourceRepository,
    ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository,
    ApplicationInstanceRepository applicationInstanceRepository,
    IReadOnlyDocumentStore<ArgoCDApplication, ArgoCDApplicationId> applicationDocumentStore,
    ILogger logger,
    Octopus.Core.Infrastructure.OpenTelemetry.MetricProducers.LiveStatusMetricProducer liveStatusMetrics)
    : IHandleCommand<UpdateArgoCDLiveStatusResourcesCommand, UpdateArgoCDLiveStatusResourcesResponse>
{
    /// <summary>
    /// Throws EntityNotFoundException when the gateway or application cannot be found; in every
    /// other case it returns an empty response, whether or not any instance was updated.
    /// </summary>
    public async Task<UpdateArgoCDLiveStatusResourcesResponse> Handle(UpdateArgoCDLiveStatusResourcesCommand command, CancellationToken cancellationToken)
    {
        // SingleOrDefaultAsync yields null when no gateway has this client ID and throws if more
        // than one does.
        var gateway = await gatewayStore.Query()
                                        .SingleOrDefaultAsync(g => g.GrpcClientId == command.GatewayClientId, cancellationToken);

        if (gateway is null)
        {
            throw new EntityNotFoundException("Failed to find ArgoCD Gateway with the specified client ID.").WithEntityType(typeof(ArgoCDGateway));
        }

        // The UID is looked up only under the gateway found above, so the same UID reported
        // through another gateway is not matched here.
        var application = await applicationDocumentStore.Query()
                                                        .Where(a => a.ArgoCDGatewayId == gateway.Id && a.Uid == command.ArgoCDApplicationUid)
                                                        .SingleOrDefaultAsync(cancellationToken);

        if (application is null)
        {
            throw new EntityNotFoundException("Failed to find ArgoCD Application with the specified UID.").WithEntityType(typeof(ArgoCDApplication));
        }

        // Each tuple names one project, one environment and an optional tenant, so one application
        // can feed several application instances, each updated in turn below.
        var instanceScopingIds = application.GetApplicationScopingIds();

        // An application with no scopes ends the call with an empty response rather than an error;
        // only the verbose log records it.
        if (instanceScopingIds.Length == 0)
        {
            logger.Verbose("Application {Id} isn't scoped to a project and/or an environment", application.Id);
            return new UpdateArgoCDLiveStatusResourcesResponse();
        }

        foreach (var (projectId, environmentId, tenantId) in instanceScopingIds)
        {
            // Tenant may be null for an untenanted instance, but project and environment are both
            // required; a partly scoped tuple is skipped while the remaining tuples still run.
            if (projectId == null || environmentId == null)
            {
                logger.Verbose("Application {Id} isn't scoped to a project and/or an environment", application.Id);
                continue;
            }

            // Instances are updated one after another and exceptions are not caught here, so a
            // failure in one scope stops the scopes after it.
            await UpdateResourcesForApplicationInstance(command, application, application.SpaceId, projectId, environmentId, tenantId, cancellationToken);
        }

        return new UpdateArgoCDLiveStatusResourcesResponse();
    }

    /// <summary>
    /// Rewrites the live-status records of one application instance from the command, keying every
    /// record by the instance and by this application as resource source.
    /// </summary>
    async Task UpdateResourcesForApplicationInstance(UpdateArgoCDLiveStatusResourcesCommand command, ArgoCDApplication application,
                                                     SpaceId spaceId, ProjectId projectId, DeploymentEnvironmentId environmentId, TenantId? tenantId,
                                                     CancellationToken cancellationToken)
    {
        var appInstance = await applicationInstanceRepository.Get(spaceId, projectId, environmentId, tenantId, cancellationToken);
        // An instance being deleted receives no writes at all, not even the last-updated bump at
        // the end.
        if (appInstance.IsDeleting)
        {
            logger.Verbose("Attempted to replace resource attached to ApplicationInstance: {ApplicationInstanceId}, but it is currently being deleted", appInstance.Id);
            return;
        }

        // This source ID scopes every prune, query and upsert below to this application within the
        // instance.
        var appResourceId = application.Id.ToResourceSourceId();

        // The key holds name, namespace, group and kind but no version, so child records differing
        // only by API version count as the same resource for pruning.
        var histResources = command.ChildResources.Select(x => new ResourceKey(x.Name, x.KubernetesNamespace, x.GroupVersionKind.Group, x.GroupVersionKind.Kind))
                                   .ToArray();

        // Pruning runs before the child upserts below, and is given the keys of every child
        // resource in the report.
        await childResourceRepository.PruneOtherKubernetesMonitoredResources(appInstance.Id, appResourceId, histResources, cancellationToken);

        // Desired resources are loaded once and then searched in memory by the local function for
        // each reported resource.
        var desiredResources = await argoCDDesiredResourceRepository.GetForResourceSource(appInstance.Id, appResourceId, cancellationToken);

        // Shared by the present and missing passes; every desired resource they match is added
        // here so the unknown pass can pick out the rest.
        var matchedDesiredResourceIds = new HashSet<DesiredResourceId>();

        // Matches on name, namespace, group, version and kind, which is stricter than the prune
        // key; SingleOrDefault throws if two desired resources match the same values.
        ArgoCDDesiredResource? FindDesiredResourceAndMarkAsMatched(KubernetesTinyTypes.KubernetesResourceName name, KubernetesTinyTypes.KubernetesNamespace kubernetesNamespace, GroupVersionKind groupVersionKind)
        {
            var resource = desiredResources.SingleOrDefault(r => r.ApplicationInstanceId == appInstance.Id
                                                                 && r.ResourceSourceId == appResourceId
                                                                 && r.Name == name
                                                                 && r.KubernetesNamespace == kubernetesNamespace
                                                                 && r.GroupVersionKind.Group == groupVersionKind.Group
                                                                 && r.GroupVersionKind.Version == groupVersionKind.Version
                                                                 && r.GroupVersionKind.Kind == groupVersionKind.Kind);

            if (resource is null)
            {
                return null;
            }

            // A desired resource matched twice, for example reported both present and missing, is
            // stored once here, yet both passes still write a status for it, the missing pass
            // last.
            matchedDesiredResourceIds.Add(resource.Id);

            return resource;
        }

        // A present resource with no matching desired resource is logged and dropped; no applied
        // record is created for it.
        foreach (var presentResource in command.PresentResources)
        {
            var desiredResource = FindDesiredResourceAndMarkAsMatched(presentResource.Name, presentResource.KubernetesNamespace, new GroupVersionKind(presentResource.GroupVersionKind.Group, presentResource.GroupVersionKind.Version, presentResource.GroupVersionKind.Kind));
            if (desiredResource is null)
            {
                logger.Verbose("Could not find desired resource for present resource {ResourceName}", presentResource.Name);
                continue;
            }

            // Present resources carry their cluster UID and the reported health and sync status,
            // including the sync status's JSON patch.
            await appliedResourceRepository.UpsertImmediately(AppliedResourceUpdate.ForPresentResource(desiredResource.Id,
                                                                                                   presentResource.ResourceUid,
                                                                                                   presentResource.Name,
                                                                                                   presentResource.KubernetesNamespace,
                                                                                                   new GroupVersionKind(presentResource.GroupVersionKind.Group, presentResource.GroupVersionKind.Version, presentResource.GroupVersionKind.Kind),
                                                                                                   new HealthStatus(presentResource.Status.Code.ToHealthStatusCode(), presentResource.Status.Message),
                                                                                                   new SyncStatus(presentResource.SyncStatus.Code.ToSyncStatusCode(), presentResource.SyncStatus.Message),
                                                                                                   appInstance.Id,
                                                                                                   appResourceId,
                                                                                                   ResourceSourceType.ArgoCDApplication,
                                                                                                   null,
                                                                                                   presentResource.SyncStatus.JsonPatch),
                                                              cancellationToken);
        }

        // Matched the same way as present resources; unmatched entries are likewise logged and
        // skipped.
        foreach (var missingResource in command.MissingResources)
        {
            var desiredResource = FindDesiredResourceAndMarkAsMatched(missingResource.Name, missingResource.KubernetesNamespace, new GroupVersionKind(missingResource.GroupVersionKind.Group, missingResource.GroupVersionKind.Version, missingResource.GroupVersionKind.Kind));
            if (desiredResource is null)
            {
                logger.Verbose("Could not find desired resource for present resource {ResourceName}", missingResource.Name);
                continue;
            }

            // A missing resource has no cluster UID, so it is written with fixed Missing health
            // and OutOfSync sync status instead of values from the report.
            await appliedResourceRepository.UpsertImmediately(AppliedResourceUpdate.ForMissingResource(desiredResource.Id,
                                                                                                   missingResource.Name,
                                                                                                   missingResource.KubernetesNamespace,
                                                                                                   new GroupVersionKind(missingResource.GroupVersionKind.Group, missingResource.GroupVersionKind.Version, missingResource.GroupVersionKind.Kind),
                                                                                                   new HealthStatus(HealthStatusCode.Missing, "Resource is missing"),
                                                                                                   new SyncStatus(SyncStatusCode.OutOfSync, "Missing: Resource has not been created"),
                                                                                                   appInstance.Id,
                                                                                                   appResourceId,
                                                                                                   ResourceSourceType.ArgoCDApplication),
                                                              cancellationToken);
        }

        // Materialized with ToList because its count feeds the metric total. Example: 5 desired
        // resources with 3 matched as present and 1 as missing leaves 1 here.
        var unmatchedDesiredResources = desiredResources.Where(r => !matchedDesiredResourceIds.Contains(r.Id)).ToList();
        foreach (var unmatchedResource in unmatchedDesiredResources)
        {
            // Unmatched desired resources get Unknown health and sync with empty messages, so a
            // status left over from an earlier report is not kept as if it were current.
            await appliedResourceRepository.UpsertImmediately(AppliedResourceUpdate.ForUnknownResource(unmatchedResource.Id,
                                                                                                         new HealthStatus(HealthStatusCode.Unknown, ""),
                                                                                                         new SyncStatus(SyncStatusCode.Unknown, ""),
                                                                                                         appInstance.Id,
                                                                                                         appResourceId,
                                                                                                         ResourceSourceType.ArgoCDApplication),
                                                              cancellationToken);
        }

        // Child resources are written without matching against desired resources; each keeps its
        // parent and root-parent UIDs so it can be linked back to the resource it belongs to.
        foreach (var childResource in command.ChildResources)
        {
            await childResourceRepository.UpsertImmediately(new ChildResourceUpdate(childResource.ResourceUid,
                                                                                    childResource.RootParentResourceUid,
                                                                                    childResource.Name,
                                                                                    childResource.KubernetesNamespace,
                                                                                    new GroupVersionKind(childResource.GroupVersionKind.Group, childResource.GroupVersionKind.Version, childResource.GroupVersionKind.Kind),
                                                                                    new HealthStatus(childResource.Status.Code.ToHealthStatusCode(), childResource.Status.Message),
                                                                                    childResource.ParentResourceUid,
                                                                                    appInstance.Id,
                                                                                    appResourceId,
                                                                                    ResourceSourceType.ArgoCDApplication,
                                                                                    null),
                                                            cancellationToken);
        }

        // Counts reported resources, including those dropped for lacking a desired match, plus the
        // unknown ones. Example: 3 present, 4 children, 1 missing and 1 unmatched give 9.
        var total = command.PresentResources.Count + command.ChildResources.Count + command.MissingResources.Count + unmatchedDesiredResources.Count;
        // Recorded once per scope, so an application with two valid scopes records its counts
        // twice.
        liveStatusMetrics.LiveStatusUpdateResourceCount.Record(total);
        liveStatusMetrics.LiveStatusUpdateArgoCDResourceCount.Record(total);

        // Runs only after every upsert for this instance has finished without throwing.
        await applicationInstanceRepository.BumpLastUpdatedTime(appInstance.Id, cancellationToken);
    }
}
