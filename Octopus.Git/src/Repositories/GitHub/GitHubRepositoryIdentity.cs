/*
 * Parses an absolute URL into lowercased GitHub organisation and repository names and a rebuilt
 * github.com URI; the host of the input is not read. Key joins the two names with a slash.
 */
using System.Diagnostics.CodeAnalysis;

namespace Octopus.Git.Repositories.GitHub;

public class GitHubRepositoryIdentity
{
    public Uri Uri { get; }
    // GitHub is not case sensitive
    // https://docs.github.com/en/repositories/creating-and-managing-repositories/about-repositories#about-repositories
    public string Key => OrganisationName + "/" + RepositoryName;
    public string OrganisationName { get; }
    public string RepositoryName { get; }
    GitHubRepositoryIdentity(Uri uri, string organisationName, string repositoryName)
    {
        Uri = uri;
        OrganisationName = organisationName;
        RepositoryName = repositoryName;
    }

    public static bool TryFromGitHubUrl(string url, [NotNullWhen(true)] out GitHubRepositoryIdentity identity)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            identity = null;
            return false;
        }

        // Note: Paths can be case-sensitive but GitHub returns a redirect (301) when it's not.
        // See https://docs.github.com/en/repositories/creating-and-managing-repositories/transferring-a-repository#redirects-for-renamed-repositories for more info.
        var segments = uri.AbsolutePath.Trim('/').Split('/');
        // Only the first two path segments are used: "/Org/Repo.git/tree/main" gives "org" and
        // "repo.git", then "repo"; "/org" alone fails here.
        if (segments.Length < 2)
        {
            identity = null;
            return false;
        }

        var organisationName = segments[0].ToLowerInvariant();
        var repositoryName = segments[1].ToLowerInvariant();
        
        // Catches empty segments from doubled slashes, such as "/a//b", where the repository
        // segment is "".
        if (string.IsNullOrEmpty(organisationName) || string.IsNullOrEmpty(repositoryName))
        {
            identity = null;
            return false;
        }

        // Clean the repository name of .git declaration if present
        var dotGitDeclarationToRemove = ".git";
        // This runs after lowercasing, so ".GIT" is already ".git"; the suffix is removed only
        // once.
        if (repositoryName.EndsWith(dotGitDeclarationToRemove, StringComparison.OrdinalIgnoreCase))
            repositoryName = repositoryName[..^dotGitDeclarationToRemove.Length];

        // Rebuilding the URI drops any scheme, host, port, query or extra path from the input.
        var normalisedUri = new Uri($"https://github.com/{organisationName}/{repositoryName}");
        
        identity = new GitHubRepositoryIdentity(normalisedUri, organisationName, repositoryName);
        return true;
    }
}
