/*
 * Pairs an application instance id with the desired resource id that was updated.
 */
namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public record UpdatedResource(ApplicationInstanceId ApplicationInstanceId, DesiredResourceId DesiredResourceId);
