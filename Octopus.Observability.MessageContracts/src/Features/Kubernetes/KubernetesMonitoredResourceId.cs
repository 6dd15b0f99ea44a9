/*
 * Guid-backed id for a monitored resource, with extension methods that build one from a string or
 * from a Guid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class KubernetesMonitoredResourceId : GuidTinyType
{
    public KubernetesMonitoredResourceId(Guid value) : base(value)
    {
    }
}

public static class KubernetesMonitoredResourceIdExtensionMethods
{
    /// <summary>
    /// Null gives null, and NotNullIfNotNull tells nullable analysis that a non-null input yields a
    /// non-null result; text that Guid.TryParse rejects, such as "abc", throws ArgumentException
    /// naming the value.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static KubernetesMonitoredResourceId? ToKubernetesMonitoredResourceId(this string? value)
    {
        if (value == null)
            return null;

        return Guid.TryParse(value, out var guid)
            ? new KubernetesMonitoredResourceId(guid)
            : throw new ArgumentException($"Failed to create {nameof(KubernetesMonitoredResourceId)}, {value} is not a guid");
    }

    /// <summary>
    /// Wraps the Guid directly with no checks.
    /// </summary>
    public static KubernetesMonitoredResourceId ToKubernetesMonitoredResourceId(this Guid value)
    {
        return new KubernetesMonitoredResourceId(value);
    }
}
