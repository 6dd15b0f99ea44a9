/*
 * Immutable positional record pairing an Argo CD gateway id with its name.
 */
using Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ActionCustomProperties;

public record ExecutionsArgoCDGatewayDto(ArgoCDGatewayId Id, string Name);
