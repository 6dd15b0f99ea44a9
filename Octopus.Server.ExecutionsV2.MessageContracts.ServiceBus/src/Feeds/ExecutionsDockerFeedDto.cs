/*
 * Feed DTO for Docker feeds. It passes the shared credentials and acquisition URI to the base,
 * then keeps an optional registry path and feed URI, either of which may be null.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Feeds;

public class ExecutionsDockerFeedDto : ExecutionsFeedDto
{
    public ExecutionsDockerFeedDto(string id, string name, string username, Data.Model.SensitiveString password, string feedUriForAcquisition, string? registryPath, string? feedUri) : base(id, name, username, password, feedUriForAcquisition)
    {
        RegistryPath = registryPath;
        FeedUri = feedUri;
    }

    public string? RegistryPath { get; }
    public string? FeedUri { get; }
}
