namespace Octopus.Core.Model.Feeds;

/// <summary>The base of the stored Feed kinds, told apart by their FeedType.</summary>
public abstract class Feed
{
}
