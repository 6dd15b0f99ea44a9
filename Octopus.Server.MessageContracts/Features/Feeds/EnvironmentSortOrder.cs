namespace Octopus.Server.MessageContracts.Features.Feeds;

/// <summary>The orders that the versions of an Octopus project feed can be listed in.</summary>
public enum EnvironmentSortOrder
{
    VersionAscending,
    VersionDescending,
    AlphabeticallyAscending,
    AlphabeticallyDescending,
    Manual
}
