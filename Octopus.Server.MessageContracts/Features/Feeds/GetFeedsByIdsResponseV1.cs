/*
 * Holds the feeds found for a GetFeedsByIdsRequestV1, as an array.
 */
namespace Octopus.Server.MessageContracts.Features.Feeds;

public record GetFeedsByIdsResponseV1(FeedResource[] Feeds);
