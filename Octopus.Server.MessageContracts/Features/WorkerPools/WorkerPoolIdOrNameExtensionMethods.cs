/*
 * Turns a string into a WorkerPoolIdOrName; a null string gives null, which the attribute tells
 * the compiler.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.WorkerPools;

public static class WorkerPoolIdOrNameExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static WorkerPoolIdOrName? ToWorkerPoolIdOrName(this string? value) => value == null ? null : new WorkerPoolIdOrName(value);
}
