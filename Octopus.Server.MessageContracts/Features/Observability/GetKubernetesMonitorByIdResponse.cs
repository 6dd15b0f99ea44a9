/*
 * Wraps the monitor resource found for a GetKubernetesMonitorByIdRequest.
 */
namespace Octopus.Server.MessageContracts.Features.Observability;

public class GetKubernetesMonitorByIdResponse(KubernetesMonitorResource resource)
{
    public KubernetesMonitorResource Resource { get; } = resource;
}
