/*
 * Reads one Kubernetes monitor by id through a read-only document store and maps it to a resource
 * holding its id, space id, installation id and machine id.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Observability;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Observability;
using GetKubernetesMonitorByIdRequest = Octopus.Server.MessageContracts.Features.Observability.GetKubernetesMonitorByIdRequest;

namespace Octopus.Observability.Features.Monitor;

public class GetKubernetesMonitorByIdRequestHandler : IHandleRequest<GetKubernetesMonitorByIdRequest, GetKubernetesMonitorByIdResponse>
{
    /// <summary>
    /// A read-only store is enough here because the handler only fetches.
    /// </summary>
    private readonly IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore;

    public GetKubernetesMonitorByIdRequestHandler(
        IReadOnlyDocumentStore<KubernetesMonitor, KubernetesMonitorId> kubernetesMonitorDocumentStore)
    {
        this.kubernetesMonitorDocumentStore = kubernetesMonitorDocumentStore;
    }

    public async Task<GetKubernetesMonitorByIdResponse> Handle(GetKubernetesMonitorByIdRequest request, CancellationToken cancellationToken)
    {
        var monitor = await kubernetesMonitorDocumentStore.GetAsync(request.Id, cancellationToken);

        // Only these four fields are copied, so any other monitor data is left out of the
        // response.
        return new GetKubernetesMonitorByIdResponse(new KubernetesMonitorResource(monitor.Id, monitor.SpaceId,
            monitor.InstallationId,
            monitor.MachineId));
    }
}
