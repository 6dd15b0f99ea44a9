/*
 * Turns a string into a WorkerPoolId; a null string gives null, which the attribute tells the
 * compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.WorkerPools;

public static class WorkerPoolIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static WorkerPoolId? ToWorkerPoolId(this string? value) => value == null ? null : new WorkerPoolId(value);
}
