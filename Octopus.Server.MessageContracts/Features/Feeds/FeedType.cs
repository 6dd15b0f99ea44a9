namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The kinds of package feed.</summary>
public enum FeedType
{
    Unknown,
    Nuget,
    BuiltIn,
    OctopusProject,
    Docker,
    Maven,
    GitHub,
    ArtifactoryGeneric
}
