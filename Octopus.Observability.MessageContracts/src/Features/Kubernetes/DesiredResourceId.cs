/*
 * Wraps a Guid as a typed desired-resource id, with conversions from a string or a Guid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class DesiredResourceId : GuidTinyType
{
    public DesiredResourceId(Guid value) : base(value)
    {
    }
}

public static class DesiredResourceIdExtensionMethods
{
    /// <summary>
    /// Null maps to null. A non-null string that Guid.TryParse rejects, empty included, throws
    /// ArgumentException.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static DesiredResourceId? ToDesiredResourceId(this string? value)
    {
        if (value == null)
            return null;

        return Guid.TryParse(value, out var guid)
            ? new DesiredResourceId(guid)
            : throw new ArgumentException($"Failed to create {nameof(DesiredResourceId)}, {value} is not a guid");
    }

    /// <summary>
    /// Wraps any Guid unchecked, Guid.Empty too.
    /// </summary>
    public static DesiredResourceId ToDesiredResourceId(this Guid value) => new(value);
}
