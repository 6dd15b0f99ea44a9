/*
 * Contract for one remote Git repository, identified by its Uri: listing and resolving refs,
 * reading a commit as a read-only file system, creating branches, committing change sets and
 * comparing references. Nearly every operation takes an IRepositoryGitCredential, so a credential
 * is supplied on each call rather than held by the instance. The instance is disposable and
 * exposes a local clone directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Git.Credentials;
using Octopus.Git.Repositories.References;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git.Repositories
{
    public interface IRawGitRepository : IDisposable
    {
        Uri Uri { get; }
        /// <summary>
        /// Unlike the listing members, this takes no credential.
        /// </summary>
        Task InvalidateReferences(CancellationToken cancellationToken);
        Task<GitRef[]> ListReferences(IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitBranch[]> ListBranches(IRepositoryGitCredential credential, CancellationToken cancellationToken);
        /// <summary>
        /// The nullable result lets callers test for a branch without catching an exception; GetTag
        /// follows the same pattern.
        /// </summary>
        Task<GitBranch?> GetBranch(string branchName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitTag[]> ListTags(IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitTag?> GetTag(string tagName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitNamedRef?> GetExactNamedRef(string refName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitNamedRef?> SearchNamedGitRefOrNull(string refName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitRepositoryReference?> ResolveGitRef(string gitRefName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        /// <summary>
        /// Returns the ref together with its commit and a reader over that commit's files;
        /// GitCommitReader is one IReadOnlyFileSystem that can serve as such a reader.
        /// </summary>
        Task<(GitRef gitRef, GitCommit commit, IReadOnlyFileSystem fileSystem)> GetCommitReader(GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitCommit?> GetTipOfRef(GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<GitRepositoryReference?> ResolveGitRefOrNull(string gitRefName, IRepositoryGitCredential credential, CancellationToken cancellationToken);
        DirectoryInfo GetClonePath();
        /// <summary>
        /// The new branch starts from baseGitRef and is returned once it has been created.
        /// </summary>
        Task<GitBranch> CreateBranch(string newBranchName, GitRef baseGitRef, IRepositoryGitCredential credential,
            CancellationToken cancellationToken);

        /// <summary>
        /// Makes sure we can connect to the remote repository, attempting clones or fetches which will validate the credentials work
        /// </summary>
        Task EnsureCanConnectToRemote(IRepositoryGitCredential credential, CancellationToken cancellationToken);

        /// <summary>
        /// Applies the array of commit definitions onto the branch, starting from startingCommit,
        /// and returns one resulting GitCommit.
        /// </summary>
        Task<GitCommit> CommitChangeSets(GitCommit startingCommit, GitBranch gitBranch,
            GitCommitDefinition[] commitDefinitions, IRepositoryGitCredential credential, CancellationToken cancellationToken);

        Task<bool> IsCommitReachableFromReference(GitCommit gitCommit, GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken);

        /// <summary>
        /// Paths come back as strings, one for each file that differs between the two references.
        /// </summary>
        Task<IEnumerable<string>> GetFilePathsChangedBetween(GitRepositoryReference from, GitRepositoryReference to,
            IRepositoryGitCredential credential, CancellationToken cancellationToken);

        Task CloneRepository(IRepositoryGitCredential credential, CancellationToken cancellationToken);

        /// <summary>
        /// The result is nullable, so a repository may report no default branch.
        /// </summary>
        Task<GitBranch?> GetDefaultBranch(IRepositoryGitCredential credential, CancellationToken cancellationToken);
    }
}
