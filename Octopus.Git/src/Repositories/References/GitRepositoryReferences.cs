/*
 * Wraps a reference retriever with a one-at-a-time gate and layers typed lookups over its raw
 * list. Every query funnels through References, which holds a single-slot semaphore for one
 * retrieval, so concurrent fetches and invalidations on the same instance run in sequence. Branch
 * and tag lookups filter that list by type, then match a name against either the canonical or the
 * short form. When both forms hit, an exact canonical match is preferred. The instance owns the
 * semaphore and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Git.Credentials;
using Octopus.Git.Telemetry;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git.Repositories.References
{
    /// <summary>
    /// Non-generic base, so a mixed list of branches, tags and named refs can be held together.
    /// Reference here is the untyped view of the same object the generic subclass exposes.
    /// </summary>
    public abstract class GitRepositoryReference
    {
        public readonly GitRef Reference;
        public readonly GitCommit Target;

        protected GitRepositoryReference(GitRef reference, GitCommit target)
        {
            Reference = reference;
            Target = target;
        }
    }

    public class GitRepositoryReference<T> : GitRepositoryReference where T : GitRef
    {
        /// <summary>
        /// Hides the base field with a typed one. Both fields are assigned the same instance, so
        /// callers see the same ref through either type.
        /// </summary>
        public new readonly T Reference;

        public GitRepositoryReference(T reference, GitCommit target)
            : base(reference, target)
        {
            Reference = reference;
        }
    }

    public class GitRepositoryReferences : IGitRepositoryReferences, IDisposable
    {
        private readonly IGitReferenceRetriever retriever;
        /// <summary>
        /// Initial and maximum count of one makes this a mutual-exclusion lock across the async
        /// calls below.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new(1, 1);

        public GitRepositoryReferences(IGitReferenceRetriever retriever)
        {
            this.retriever = retriever;
        }

        public async Task InvalidateReferences(CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken);
            try
            {
                await retriever.InvalidateReferences(cancellationToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Performs a full retrieval and returns true when any reference of any kind comes back.
        /// </summary>
        public async Task<bool> HasReferences(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            return (await References(credential, cancellationToken)).Any();
        }

        public async Task<IEnumerable<GitRepositoryReference>> References(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            // The activity spans only the wait, so time queued behind another caller is measured
            // separately from the fetch. If the wait is cancelled it throws before the try, so no
            // release is attempted.
            using (this.StartGitActivity("References.WaitForSemaphore"))
            {
                await semaphore.WaitAsync(cancellationToken);
            }
            try
            {
                return await retriever.References(credential, cancellationToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<IEnumerable<GitRepositoryReference<GitBranch>>> Branches(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            return (await References(credential, cancellationToken)).OfType<GitRepositoryReference<GitBranch>>();
        }

        public async Task<GitRepositoryReference<GitBranch>> BranchOrNull(string branchName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            return await LookupReferenceOrNull(Branches, branchName, credential, cancellationToken);
        }

        public async Task<IEnumerable<GitRepositoryReference<GitTag>>> Tags(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            return (await References(credential, cancellationToken)).OfType<GitRepositoryReference<GitTag>>();
        }

        public async Task<GitRepositoryReference<GitTag>> TagOrNull(string tagName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            return await LookupReferenceOrNull(Tags, tagName, credential, cancellationToken);
        }

        public async Task<GitRepositoryReference<GitNamedRef>> ExactNamedReferenceOrNull(string reference, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            // Compares against the full Value; SingleOrDefault throws if two named refs share it.
            return (await References(credential, cancellationToken)).OfType<GitRepositoryReference<GitNamedRef>>().SingleOrDefault(b => b.Reference.Value == reference);
        }

        public async Task<GitRepositoryReference<GitNamedRef>> SearchNamedGitRefOrNull(string gitRefName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            // Tags are checked before branches, so a name that is both a tag and a branch resolves
            // to the tag. Each step triggers its own retrieval through References. Hits are
            // rewrapped as GitNamedRef with the same ref and target.
            var tagOrNull = await this.TagOrNull(gitRefName, credential, cancellationToken);
            if (tagOrNull != null) return new GitRepositoryReference<GitNamedRef>(tagOrNull.Reference, tagOrNull.Target);

            var branchOrNull = await this.BranchOrNull(gitRefName, credential, cancellationToken);
            if (branchOrNull != null) return new GitRepositoryReference<GitNamedRef>(branchOrNull.Reference, branchOrNull.Target);

            return await this.ExactNamedReferenceOrNull(gitRefName, credential, cancellationToken);
        }

        private async Task<GitRepositoryReference<T>> LookupReferenceOrNull<T>(Func<IRepositoryGitCredential, CancellationToken, Task<IEnumerable<GitRepositoryReference<T>>>> lookup, string referenceName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
            where T : GitRef
        {
            var matches = await lookup(credential, cancellationToken);

            return MatchReferenceOrNull(matches, referenceName);
        }

        private GitRepositoryReference<T> MatchReferenceOrNull<T>(IEnumerable<GitRepositoryReference<T>> references, string referenceName) where T : GitRef
        {
            var matches = references.Where(
                b => b.Reference.ToCanonicalName() == referenceName || b.Reference.ToShortName() == referenceName)
                                    .ToArray();
            // Zero matches yields null and one match is returned as is.
            if (matches.Length <= 1) return matches.SingleOrDefault();

            // Suppose one ref's canonical name equals the input and another's short name also
            // equals it: the canonical one is returned. Two short-name matches with no single
            // canonical match fall through to the exception.
            var exactlyMatch = matches.Where(b => b.Reference.ToCanonicalName() == referenceName).ToArray();
            if (exactlyMatch.Length == 1) return exactlyMatch.Single();

            throw new GitException(new[] { $"More than 1 matching {typeof(T).Name} references found for '{referenceName}'." });            
        }

        public void Dispose()
        {
            // After this, References and InvalidateReferences would wait on a disposed semaphore
            // and throw.
            semaphore.Dispose();
        }
    }
}
