/*
 * Wraps a string as an ArgoCDApplicationId; null gives null, and any other string is passed to the
 * constructor unchanged, with no checks.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

public static class ArgoCDApplicationIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ArgoCDApplicationId? ToArgoCDApplicationId(this string? value) => value == null ? null : new ArgoCDApplicationId(value);
}
