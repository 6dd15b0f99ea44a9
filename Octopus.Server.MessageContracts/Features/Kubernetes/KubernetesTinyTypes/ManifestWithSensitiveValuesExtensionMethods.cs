/*
 * Wraps a manifest string as ManifestWithSensitiveValues; null gives null, and the string is kept
 * whole, with nothing masked or checked in this conversion.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

public static class ManifestWithSensitiveValuesExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static ManifestWithSensitiveValues? ToManifestWithSensitiveValues(this string? value) => value == null ? null : new ManifestWithSensitiveValues(value);
}
