/*
 * Wraps a string as a MachineId; null gives null, and NotNullIfNotNull marks non-null input as
 * giving non-null output.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Server.MessageContracts.Features.Machines;

public static class MachineIdExtensionMethods
{
    [return: NotNullIfNotNull(nameof(value))]
    public static MachineId? ToMachineId(this string? value) => value == null ? null : new MachineId(value);
}
