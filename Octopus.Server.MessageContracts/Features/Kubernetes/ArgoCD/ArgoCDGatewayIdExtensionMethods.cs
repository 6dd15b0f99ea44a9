/*
 * Wraps a string as an ArgoCDGatewayId; null gives null, while NotNullIfNotNull lets callers with
 * a non-null string skip a null check.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

public static class ArgoCDGatewayIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ArgoCDGatewayId? ToArgoCDGatewayId(this string? value) => value == null ? null : new ArgoCDGatewayId(value);
}
