namespace Octopus.Core.Model.Feeds;

/// <summary>A feed reached at an address.</summary>
public interface IFeedWithUri
{
    string? FeedUri { get; }
}
