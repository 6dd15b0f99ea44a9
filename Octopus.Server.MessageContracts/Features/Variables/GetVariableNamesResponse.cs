/*
 * Carries the variable names found for a GetVariableNamesRequest.
 */
namespace Octopus.Server.MessageContracts.Features.Variables;

public record GetVariableNamesResponse(string[] VariableNames);
