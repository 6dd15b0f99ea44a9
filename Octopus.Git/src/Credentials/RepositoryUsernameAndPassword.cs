/*
 * Adapts a username and password record to the credential forms of several clients: an HTTP Basic
 * header, an Octokit credential, a libgit2 handler and a GitLab client.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using LibGit2Sharp;
using LibGit2Sharp.Handlers;

namespace Octopus.Git.Credentials
{
    public record RepositoryUsernameAndPassword(string Username, string Password);

    public static class RepositoryUsernameAndPasswordExtensionMethods
    {
        /// <summary>
        /// The header value is base64 of "username:password" encoded as ASCII, so non-ASCII
        /// characters become '?' before encoding.
        /// </summary>
        public static void AuthorizeHttpClientUsingBasic(this RepositoryUsernameAndPassword credentials,
            System.Net.Http.HttpClient httpClient)
        {
            // Don't need any fancy auth here, just basic auth
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Basic",
                Convert.ToBase64String(
                    Encoding.ASCII.GetBytes(
                        $"{credentials.Username}:{credentials.Password}")));
        }

        /// <summary>
        /// Only the password is passed, and Octokit uses it as a token; the username is dropped.
        /// </summary>
        public static Octokit.Credentials ToGitHubCredentials(this RepositoryUsernameAndPassword credentials) => new(credentials.Password);

        /// <summary>
        /// Answers libgit2's credential requests with the username and password, or with the default
        /// credentials when there is none.
        /// </summary>
        public static CredentialsHandler ToLibGit2SharpCredentialHandler(this RepositoryUsernameAndPassword? credentials) =>
            (_, _, _) => credentials is null
                ? new DefaultCredentials()
                : new UsernamePasswordCredentials { Username = credentials.Username, Password = credentials.Password };

        /// <summary>
        /// The password is passed to the GitLab client as its token, and the username is not used.
        /// </summary>
        public static NGitLab.IGitLabClient CreateAuthenticatedGitLabClient(this RepositoryUsernameAndPassword credentials, string hostUrl) =>
            new NGitLab.GitLabClient(hostUrl, credentials.Password);
    }
}
