/*
 * Command to delete one Kubernetes monitor by id; the primary constructor value is kept in a
 * get-only property.
 */
namespace Octopus.Server.MessageContracts.Features.Observability;

public class DeleteKubernetesMonitorByIdCommand(KubernetesMonitorId id) : ICommand<DeleteKubernetesMonitorByIdCommand, DeleteKubernetesMonitorByIdResponse>
{
    public KubernetesMonitorId Id { get; } = id;
}
