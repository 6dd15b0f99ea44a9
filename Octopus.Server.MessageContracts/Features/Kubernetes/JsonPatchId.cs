/*
 * Defines a Guid-backed JsonPatchId and two conversions to it: from a nullable Guid, where null
 * maps to null, and from a plain Guid, which always yields an id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes;

public class JsonPatchId : GuidTinyType
{
    public JsonPatchId(Guid value) : base(value)
    {
    }
}

public static class JsonPatchIdExtensionMethods
{
    /// <summary>
    /// The is { } pattern reads the Guid only when the nullable holds one.
    /// </summary>
    [return: NotNullIfNotNull("value")]
    public static JsonPatchId? ToJsonPatchId(this Guid? value) => value is { } guid ? new JsonPatchId(guid) : null;

    /// <summary>
    /// A non-nullable Guid binds to this overload, so the result is non-nullable too.
    /// </summary>
    public static JsonPatchId ToJsonPatchId(this Guid value) => new(value);
}
