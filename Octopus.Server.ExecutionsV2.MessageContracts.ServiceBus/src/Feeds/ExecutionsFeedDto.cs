/*
 * Abstract base for feed details sent with executions: ID, name, username, password and the URI
 * used for acquisition. All are set once by a protected constructor that derived feed DTOs must
 * call.
 */
using Octopus.Data.Model;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Feeds;

public abstract class ExecutionsFeedDto
{
    protected ExecutionsFeedDto(string id, string name, string username, SensitiveString password, string feedUriForAcquisition)
    {
        Id = id;
        Name = name;
        Username = username;
        Password = password;
        FeedUriForAcquisition = feedUriForAcquisition;
    }

    public string Id { get; }
    public string Name { get; }
    public string Username { get; }
    public SensitiveString Password { get; }
    public string FeedUriForAcquisition { get; }
}
