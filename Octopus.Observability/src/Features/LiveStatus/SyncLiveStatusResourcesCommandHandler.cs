/*
 * Handles a sync command that reports which Kubernetes resources were seen for one application
 * instance on one machine, and reconciles the stored monitored-resource records against it. Stored
 * child resources outside the reported keys are pruned, and the prune also yields a list of
 * missing child resources. Applied resources are checked against the present, missing and unknown
 * desired ids. Both kinds of discrepancy are logged as warnings and returned in the response.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus
{
    public class SyncLiveStatusResourcesCommandHandler : IHandleCommand<SyncLiveStatusResourcesCommand, SyncLiveStatusResourcesResponse>
    {
        private readonly ILogger logger;
        private readonly IChildKubernetesMonitoredResourceRepository childResourceRepository;
        private readonly IAppliedKubernetesMonitoredResourceRepository appliedResourceRepository;

        public SyncLiveStatusResourcesCommandHandler(
            ILogger logger,
            IChildKubernetesMonitoredResourceRepository childResourceRepository,
            IAppliedKubernetesMonitoredResourceRepository appliedResourceRepository
            )
        {
            this.logger = logger;
            this.childResourceRepository = childResourceRepository;
            this.appliedResourceRepository = appliedResourceRepository;
        }

        public async Task<SyncLiveStatusResourcesResponse> Handle(SyncLiveStatusResourcesCommand command, CancellationToken cancellationToken)
        {
            // The first element of the returned tuple is discarded; only the missing child
            // resources are used. Records are scoped by the machine's resource source id, so other
            // machines' resources for the same instance are not compared here.
            var (_, missingChildrenResources) = await childResourceRepository.PruneOtherKubernetesMonitoredResources(
                command.ApplicationInstanceId,
                command.MachineId.ToResourceSourceId(),
                command.ChildMonitoredResourceKeys,
                cancellationToken);

            // Each result carries the desired resource id, the type it was expected to be stored
            // as, and the type actually found, which may be null.
            var unexpectedAppliedResources = await appliedResourceRepository.EnsureResourcesAreExpectedTypes(
                command.ApplicationInstanceId,
                command.MachineId.ToResourceSourceId(),
                command.PresentDesiredResourceIds,
                command.MissingDesiredResourceIds,
                command.UnknownDesiredResourceIds,
                cancellationToken);

            // Warnings are written only for non-empty lists, but both lists are always returned,
            // so callers get empty arrays rather than null when nothing is wrong.
            if (unexpectedAppliedResources.Length != 0)
            {
                logger.Warning("Found unexpected applied resource state during sync: \n{Errors}", string.Join("\n", unexpectedAppliedResources.Select(UnexpectedAppliedResourceError)));
            }
            if (missingChildrenResources.Length != 0)
            {
                logger.Warning("Found missing child resources during sync: \n{Errors}", string.Join("\n", missingChildrenResources.Select(r => r.ToString())));
            }

            return new SyncLiveStatusResourcesResponse(unexpectedAppliedResources, missingChildrenResources);

        }

        /// <summary>
        /// A null ActualType prints as 'None', giving for example: Expected applied live resource
        /// with ID 'x' to exist as 'Present', but found it as 'None'.
        /// </summary>
        public string UnexpectedAppliedResourceError(UnexpectedAppliedResource appliedResource) =>
            $"Expected applied live resource with ID '{appliedResource.DesiredResourceId}' to exist as '{appliedResource.ExpectedType}', but found it as '{appliedResource.ActualType ?? "None"}'";
    }
}
