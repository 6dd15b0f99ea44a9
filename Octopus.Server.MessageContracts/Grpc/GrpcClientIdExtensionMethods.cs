/*
 * Turns a string into a GrpcClientId; a null string gives null, which the attribute tells the
 * compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Grpc;

public static class GrpcClientIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static GrpcClientId? ToGrpcClientId(this string? value) => value == null ? null : new GrpcClientId(value);
}
