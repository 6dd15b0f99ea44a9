/*
 * Declares the kinds of repository connection and the contracts for getting read and write
 * credentials for a repository URI and for caching validated credentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Git.Credentials
{
    public enum GitRepositoryConnectionType
    {
        Generic,
        /// <summary>
        /// Generic takes the implicit value 0.
        /// </summary>
        GitHub = 1
    }

    public interface IRepositoryGitCredential
    {
        GitRepositoryConnectionType ConnectionType { get; }
        /// <summary>
        /// The result is nullable, so callers must handle having no credential.
        /// </summary>
        Task<RepositoryUsernameAndPassword?> GetReadCredential(Uri uri, CancellationToken cancellationToken);
        Task<RepositoryUsernameAndPassword?> GetWriteCredential(Uri uri, CancellationToken cancellationToken);
    }


    public interface IGitCredentialValidationCache
    {
        void UpdateAsValid(RepositoryUsernameAndPassword gitCredential, Uri repositoryUrl);
        bool IsStillValid(RepositoryUsernameAndPassword gitCredential, Uri repositoryUrl);
    }
}
