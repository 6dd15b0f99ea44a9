/*
 * Wraps a patch string as JsonPatchWithSensitiveValues; null stays null, and a non-null string is
 * wrapped as is, with nothing masked or checked here.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class JsonPatchWithSensitiveValuesExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static JsonPatchWithSensitiveValues? ToJsonPatchWithSensitiveValues(this string? value) => value == null ? null : new JsonPatchWithSensitiveValues(value);
}
