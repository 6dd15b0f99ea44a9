using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Model.Users;

/// <summary>An API key of a user; only its hash is kept.</summary>
public class ApiKey(string id, UserId userId, string apiKeyHashed) : IId
{
    public string Id { get; private set; } = id;
    public UserId UserId { get; private set; } = userId;
    public string ApiKeyHashed { get; private set; } = apiKeyHashed;

    public void ChangeUser(UserId userId) => UserId = userId;
}
