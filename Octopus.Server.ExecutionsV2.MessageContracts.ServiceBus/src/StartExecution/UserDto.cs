/*
 * User record: a required id plus optional username, display name and email.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution
{
    public record UserDto(
        string Id,
        string? Username,
        string? DisplayName,
        string? EmailAddress);
}
