/*
 * Removes the live-status records that one ArgoCD application contributed to application
 * instances, but leaves the instances in place. DeleteResourcesForApplication turns the
 * application id into a resource source id. For each scoping (project, environment, tenant) it
 * finds the matching instance and deletes, in order, its child monitored resources, applied
 * monitored resources and ArgoCD desired resources for that source, then bumps the instance's last
 * updated time. Instances already flagged as deleting are skipped because the cascading instance
 * deleter removes them in full.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class ArgoCDLiveResourceDeleter : IArgoCDLiveResourceDeleter
    {
        readonly ApplicationInstanceRepository appInstanceRepository;
        readonly ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository;
        readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
        readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;

        public ArgoCDLiveResourceDeleter(ApplicationInstanceRepository appInstanceRepository, ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository, AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository, ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.argoCDDesiredResourceRepository = argoCDDesiredResourceRepository;
            this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
            this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        }

        /// <summary>
        /// Each scoping is handled independently and in sequence. An empty scopingIds sequence does
        /// nothing.
        /// </summary>
        public async Task DeleteResourcesForApplication(SpaceId spaceId, ArgoCDApplicationId applicationId, IEnumerable<ArgoCDApplicationScopingIds> scopingIds, CancellationToken cancellationToken)
        {
            // Every repository call below filters by this source id, so records that other sources
            // put on the same instance are kept.
            var resourceSourceId = applicationId.ToResourceSourceId();

            foreach (var (projectId, deploymentEnvironmentId, tenantId) in scopingIds)
            {
                // A lookup needs both project and environment. tenantId may be null and is passed
                // to TryGet as it is.
                if (projectId == null || deploymentEnvironmentId == null)
                {
                    continue;
                }

                var instance = await appInstanceRepository.TryGet(spaceId, projectId, deploymentEnvironmentId, tenantId, cancellationToken);
                // With no instance there is nothing to clean for this scoping. An instance with
                // IsDeleting set was flagged by CascadingApplicationInstanceDeleter.FlagAsDeleting
                // and is being removed there.
                if (instance == null || instance.IsDeleting)
                {
                    continue;
                }

                var desiredResources = await argoCDDesiredResourceRepository.GetForResourceSource(instance.Id, resourceSourceId, cancellationToken);
                // ToList fixes the ids before any delete runs, so the same list feeds both the
                // applied-resource delete and the desired-resource delete below.
                var argoCDDesiredResourceIds = desiredResources.Select(r => r.Id).ToList();

                var childResources = await childKubernetesMonitoredResourceRepository.ListForResourceSource(instance.Id, resourceSourceId, cancellationToken);
                // Child resources are deleted by ResourceKey rather than by id, so they are listed
                // first and only their keys are passed on.
                await childKubernetesMonitoredResourceRepository.DeleteImmediately(instance.Id, resourceSourceId, childResources.Select(r => r.ResourceKey()).ToArray(), cancellationToken);
                await appliedKubernetesMonitoredResourceRepository.DeleteImmediately(instance.Id, resourceSourceId, argoCDDesiredResourceIds, cancellationToken);
                // Desired resources go after the applied resources, whose delete is driven by
                // these same ids.
                await argoCDDesiredResourceRepository.DeleteImmediately(instance.Id, argoCDDesiredResourceIds, cancellationToken);

                // Runs once per processed scoping, after that instance's records for this source
                // are gone.
                await appInstanceRepository.BumpLastUpdatedTime(instance.Id, cancellationToken);
            }
        }
    }
}
