/*
 * Cache key for a blob: the SHA is lowercased, so keys that differ only in hex case are equal.
 */
namespace Octopus.Git.Repositories.GitHub.Caching;

record CachedGitHubBlobKey(string OrganisationName, string RepositoryName, string Sha) : CachedGitHubObjectKey(OrganisationName, RepositoryName)
{
    public string Sha { get; init; } = Sha.ToLowerInvariant();

    public override string ToString() => base.ToString() + "/" + Sha;
}
