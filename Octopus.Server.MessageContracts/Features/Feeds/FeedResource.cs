namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>A package feed, as the API shows it.</summary>
public class FeedResource
{
    public required string Id { get; init; }
    public required string Name { get; init; }
}
