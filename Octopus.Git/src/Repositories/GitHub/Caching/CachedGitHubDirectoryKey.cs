/*
 * Cache key for a directory listing at a commit; only the commit SHA is lowercased here, so paths
 * that differ in case get separate entries.
 */
namespace Octopus.Git.Repositories.GitHub.Caching;

record CachedGitHubDirectoryKey(string OrganisationName, string RepositoryName, string CommitSha, string Path) : CachedGitHubObjectKey(
    OrganisationName, RepositoryName)
{
    public string Path { get; init; } = Path;
    public string CommitSha { get; init; } = CommitSha.ToLowerInvariant();

    public override string ToString() => $"{base.ToString()}/{CommitSha}/{Path}";
}
