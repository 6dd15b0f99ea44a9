/*
 * A machine's id and name, both plain strings that initializers must set.
 */
namespace Octopus.Server.MessageContracts.Features.Machines;

public class MachineResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
