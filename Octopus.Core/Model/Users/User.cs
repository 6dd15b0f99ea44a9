using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Model.Users;

/// <summary>A user of the server; the guest and the system user have fixed ids.</summary>
public class User(UserId id, string username) : IId<UserId>
{
    public static readonly UserId GuestUserId = new("users-guest");
    public static readonly User SystemUser = new(new UserId("users-system"), "system");

    public UserId Id { get; private set; } = id;
    public string Username { get; private set; } = username;
    public string? DisplayName { get; set; }
}
