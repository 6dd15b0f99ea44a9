/*
 * Cached GitHub commit that holds only its SHA; Size counts two bytes per character, so a
 * 40-character SHA costs 80.
 */
using Octokit;

namespace Octopus.Git.Repositories.GitHub.Caching;

class CachedGitHubCommit : ICachedGitHubObject
{
    public string Sha { get; }

    public int Size => Sha.Length * 2;

    internal CachedGitHubCommit(Commit commit)
    {
        Sha = commit.Sha;
    }

    internal CachedGitHubCommit(string sha)
    {
        Sha = sha.ToLowerInvariant();
    }
}
