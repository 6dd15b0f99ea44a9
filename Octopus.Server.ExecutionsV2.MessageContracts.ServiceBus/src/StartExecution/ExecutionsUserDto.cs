/*
 * Positional record of a user's id, username, display name and email address; record equality
 * compares all four values.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public record ExecutionsUserDto(
    string Id,
    string Username,
    string DisplayName,
    string EmailAddress);
