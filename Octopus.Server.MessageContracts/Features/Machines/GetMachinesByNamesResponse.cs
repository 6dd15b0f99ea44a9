/*
 * Holds the machines found for a GetMachinesByNamesRequest, as an array.
 */
namespace Octopus.Server.MessageContracts.Features.Machines;

public record GetMachinesByNamesResponse(MachineResource[] Machines);
