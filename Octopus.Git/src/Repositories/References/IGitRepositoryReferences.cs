/*
 * Contracts for getting a repository's references. IGitReferenceRetriever returns the raw
 * reference list and can discard it so it will be fetched again. IGitRepositoryReferences builds
 * on the same two operations and adds typed views of branches, tags and named refs, plus
 * single-item lookups with nullable results. Every query takes an IRepositoryGitCredential, while
 * invalidation does not.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Git.Credentials;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git.Repositories.References
{
    public interface IGitReferenceRetriever
    {
        Task InvalidateReferences(CancellationToken cancellationToken);
        Task<IEnumerable<GitRepositoryReference>> References(IRepositoryGitCredential credential,
            CancellationToken cancellationToken);
    }

    public interface IGitRepositoryReferences : IDisposable
    {
        Task InvalidateReferences(CancellationToken cancellationToken);
        /// <summary>
        /// Answers only whether any reference exists, without returning the list.
        /// </summary>
        Task<bool> HasReferences(IRepositoryGitCredential credential, CancellationToken cancellationToken);
        Task<IEnumerable<GitRepositoryReference>> References(IRepositoryGitCredential credential,
            CancellationToken cancellationToken);
        Task<IEnumerable<GitRepositoryReference<GitBranch>>> Branches(IRepositoryGitCredential credential,
            CancellationToken cancellationToken);
        /// <summary>
        /// Looks up a branch by name; the nullable result lets callers handle a missing branch
        /// without an exception, and TagOrNull does the same for tags.
        /// </summary>
        Task<GitRepositoryReference<GitBranch>?> BranchOrNull(string branchName, IRepositoryGitCredential credential,
            CancellationToken cancellationToken);
        Task<IEnumerable<GitRepositoryReference<GitTag>>> Tags(IRepositoryGitCredential credential,
            CancellationToken cancellationToken);
        Task<GitRepositoryReference<GitTag>?> TagOrNull(string tagName, IRepositoryGitCredential credential,
            CancellationToken cancellationToken);

        /// <summary>
        /// Exact and searching lookups are kept as separate members, and both declare a nullable
        /// result.
        /// </summary>
        Task<GitRepositoryReference<GitNamedRef>?> ExactNamedReferenceOrNull(string reference,
            IRepositoryGitCredential credential, CancellationToken cancellationToken);

        Task<GitRepositoryReference<GitNamedRef>?> SearchNamedGitRefOrNull(string reference, IRepositoryGitCredential credential, CancellationToken cancellationToken);
    }
}
