/*
 * Converts a repository username-and-password credential into Octokit credentials for GitHub
 * calls.
 */
using Octokit;

namespace Octopus.Git.Credentials
{
    public static class GithubCredentialExtensionMethods
    {
        public static Octokit.Credentials ToGitHubCredentials(this RepositoryUsernameAndPassword usernameAndPassword)
        {
            // Only the password is passed, so Octokit uses it as a token and the username is
            // ignored.
            return new Octokit.Credentials(usernameAndPassword.Password);
        }
    }
}
