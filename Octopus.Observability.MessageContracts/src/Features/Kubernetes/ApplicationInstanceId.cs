/*
 * Wraps a Guid as a typed application instance id, with conversions to it from a string or a Guid.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Octopus.TinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class ApplicationInstanceId : GuidTinyType
{
    public ApplicationInstanceId(Guid value) : base(value)
    {
    }
}

public static class ApplicationInstanceIdExtensionMethods
{
    /// <summary>
    /// A null string gives null. Any other string must parse as a Guid or an ArgumentException is
    /// thrown, so an empty or malformed value fails loudly instead of becoming null.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static ApplicationInstanceId? ToApplicationInstanceId(this string? value)
    {
        if (value == null)
            return null;

        return Guid.TryParse(value, out var guid)
            ? new ApplicationInstanceId(guid)
            : throw new ArgumentException($"Failed to create {nameof(ApplicationInstanceId)}, {value} is not a guid");
    }

    /// <summary>
    /// Every Guid is accepted, including Guid.Empty.
    /// </summary>
    public static ApplicationInstanceId ToApplicationInstanceId(this Guid value) => new(value);
}
