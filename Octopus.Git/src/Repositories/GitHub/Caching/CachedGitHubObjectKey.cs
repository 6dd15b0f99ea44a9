/*
 * Base record for cache keys that lowercases organisation and repository names, so names differing
 * only in case map to one entry; ToString yields "org/repo".
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Git.Repositories.GitHub.Caching;

public abstract record CachedGitHubObjectKey(string OrganisationName, string RepositoryName)
{
    public string OrganisationName { get; init; } = OrganisationName.ToLowerInvariant();
    public string RepositoryName { get; init; } = RepositoryName.ToLowerInvariant();

    public override string ToString() => OrganisationName + "/" + RepositoryName;
}
