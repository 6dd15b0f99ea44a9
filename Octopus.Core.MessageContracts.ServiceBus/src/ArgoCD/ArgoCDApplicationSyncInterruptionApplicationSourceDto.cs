/*
 * Immutable record naming one application source, by gateway, application, index and commit SHA.
 */
namespace Octopus.Core.MessageContracts.ServiceBus.ArgoCD;

public record ArgoCDApplicationSyncInterruptionApplicationSourceDto(string GatewayId, string ApplicationId, int Index, string CommitSha);
