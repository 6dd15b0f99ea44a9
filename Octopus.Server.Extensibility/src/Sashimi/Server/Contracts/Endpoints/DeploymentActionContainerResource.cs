/*
 * Carries a container image and feed for the API; here the feed property is named FeedId.
 */
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

public class DeploymentActionContainerResource
{
    public string? Image { get; set; }
    public FeedIdOrName? FeedId { get; set; }
}
