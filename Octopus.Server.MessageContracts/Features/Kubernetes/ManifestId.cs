/*
 * Defines a Guid-backed ManifestId and two conversions: a nullable Guid maps null to null and
 * wraps any value, and a plain Guid always gives a ManifestId.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes;

public class ManifestId : GuidTinyType
{
    public ManifestId(Guid value) : base(value)
    {
    }
}

public static class ManifestIdExtensionMethods
{
    /// <summary>
    /// The is { } pattern reads the Guid only when the nullable holds one.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static ManifestId? ToManifestId(this Guid? value) => value is { } guid ? new ManifestId(guid) : null;

    /// <summary>
    /// Picked for non-nullable Guids, so callers get a non-nullable result.
    /// </summary>
    public static ManifestId ToManifestId(this Guid value) => new(value);
}
