namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The document of a feed; its id prefix is that of the non-abstract documents that implement it.</summary>
public interface IFeed
{
}
