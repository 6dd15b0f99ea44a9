namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The kinds of package feed.</summary>
public enum FeedType
{
    Unknown,
    NuGet,
    BuiltIn,
    OctopusProject
}
