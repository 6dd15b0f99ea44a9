/*
 * Removes an application instance together with every record attached to it. DeleteInstanceWithId
 * first flags the instance as deleting, then reads the ids of its Kubernetes and ArgoCD desired
 * resources. It deletes child monitored resources, applied monitored resources, both kinds of
 * desired resources and finally the instance row. The deployment-environment, project, space and
 * tenant deletion handlers all route each matched instance through this method.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;

namespace Octopus.Observability.Features.LiveStatus.Rules.WhenADeletionHappens
{
    public class CascadingApplicationInstanceDeleter : ICascadeDeleteApplicationInstances
    {
        private readonly ApplicationInstanceRepository appInstanceRepository;
        private readonly KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository;
        private readonly ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository;
        private readonly AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
        private readonly ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;

        public CascadingApplicationInstanceDeleter(ApplicationInstanceRepository appInstanceRepository, KubernetesDesiredResourceRepository kubernetesDesiredResourceRepository, ArgoCDDesiredResourceRepository argoCDDesiredResourceRepository, AppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository, ChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository)
        {
            this.appInstanceRepository = appInstanceRepository;
            this.kubernetesDesiredResourceRepository = kubernetesDesiredResourceRepository;
            this.argoCDDesiredResourceRepository = argoCDDesiredResourceRepository;
            this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
            this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        }

        public async Task DeleteInstanceWithId(ApplicationInstanceId id, CancellationToken cancellationToken)
        {
            // Flagging comes before any read or delete, so ArgoCDLiveResourceDeleter, which skips
            // instances with IsDeleting set, leaves this instance alone while it is torn down.
            await appInstanceRepository.FlagAsDeleting(id, cancellationToken);

            var kubernetesDesiredResources = await kubernetesDesiredResourceRepository.List(id, cancellationToken);
            var kubernetesDesiredResourceIds = kubernetesDesiredResources.Select(r => r.Id).ToList();

            var argoCDDesiredResources = await argoCDDesiredResourceRepository.List(id, cancellationToken);
            var argoCDDesiredResourceIds = argoCDDesiredResources.Select(r => r.Id).ToList();

            // The applied-resource delete takes desired ids of both kinds, so the two lists are
            // joined. For example, 3 Kubernetes ids and 2 ArgoCD ids give one list of 5.
            var combinedDesiredResourceIds = kubernetesDesiredResourceIds.Concat(argoCDDesiredResourceIds).ToList();

            // Child resources are removed by instance id, so no listing step is needed for them.
            await childKubernetesMonitoredResourceRepository.DeleteForApplicationInstance(id, cancellationToken);
            await appliedKubernetesMonitoredResourceRepository.DeleteImmediately(id, combinedDesiredResourceIds, cancellationToken);
            await kubernetesDesiredResourceRepository.DeleteImmediately(id, kubernetesDesiredResourceIds, cancellationToken);
            await argoCDDesiredResourceRepository.DeleteImmediately(id, argoCDDesiredResourceIds, cancellationToken);
            // The instance row is deleted last, after every record that refers to it.
            await appInstanceRepository.Delete(id, cancellationToken);
        }
    }
}
