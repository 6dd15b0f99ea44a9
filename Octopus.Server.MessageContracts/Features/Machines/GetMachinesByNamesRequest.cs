/*
 * Asks for machines by name; the IRequest arguments pair it with GetMachinesByNamesResponse.
 */
namespace Octopus.Server.MessageContracts.Features.Machines;

public record GetMachinesByNamesRequest(string[] Names) : IRequest<GetMachinesByNamesRequest, GetMachinesByNamesResponse>;
