namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The feeds of the ids given that exist.</summary>
public record GetFeedsByIdsRequestV1(FeedId[] Ids) : IRequest<GetFeedsByIdsRequestV1, GetFeedsByIdsResponseV1>;
