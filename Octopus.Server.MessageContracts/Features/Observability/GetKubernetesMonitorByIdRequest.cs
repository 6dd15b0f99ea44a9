/*
 * Asks for one Kubernetes monitor by id, kept in a get-only property fixed at construction.
 */
namespace Octopus.Server.MessageContracts.Features.Observability;

public class GetKubernetesMonitorByIdRequest(KubernetesMonitorId id) : IRequest<GetKubernetesMonitorByIdRequest, GetKubernetesMonitorByIdResponse>
{
    public KubernetesMonitorId Id { get; } = id;
}
