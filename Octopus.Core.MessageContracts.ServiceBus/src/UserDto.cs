/*
 * Plain user details, which interruption messages use to name the responsible user.
 */
namespace Octopus.Core.MessageContracts.ServiceBus
{
    public record UserDto(string Id, string Username, string DisplayName, string EmailAddress);
}
