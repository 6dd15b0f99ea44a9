/*
 * Reply to the delete command; it has no members and carries no data.
 */
namespace Octopus.Server.MessageContracts.Features.Observability;

public class DeleteKubernetesMonitorByIdResponse
{
}
