/*
 * Implements the raw Git repository operations against the GitHub REST API through Octokit, so
 * nothing is ever cloned locally. Reference listing and lookup are delegated to the injected
 * GitRepositoryReferences, which holds a cached view of the remote refs; every write path
 * invalidates that view afterwards. Commits and directory listings go through the shared
 * GitHubContentCache, which both the commit readers and the commit paths use. Each API call builds
 * a fresh Octokit client from the caller's read or write credential. A change set holding exactly
 * one file goes through the contents API; anything larger is built as trees and commits, and then
 * the branch is moved to the last commit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octokit;
using Octokit.Internal;
using Octopus.Core.Git.Repositories.Remotes.GitHub;
using Octopus.Git.Credentials;
using Octopus.Git.Repositories.GitHub.Caching;
using Octopus.Git.Repositories.References;
using Octopus.Git.Telemetry;
using Octopus.Server.MessageContracts.Git;
using GitTag = Octopus.Server.MessageContracts.Git.GitTag;

namespace Octopus.Git.Repositories.GitHub
{
    public class GitHubGitRepository : IRawGitRepository
    {
        /// <summary>
        /// Built from this assembly's name and handed to every Octokit Connection created below,
        /// which uses it as the product part of the request's user agent.
        /// </summary>
        static readonly ProductHeaderValue ProductHeader = new(typeof(GitHubGitRepository).Assembly.GetName().Name);
        /// <summary>
        /// Only its BaseAddress is read; requests go through new connections built per call with
        /// the caller's credential.
        /// </summary>
        readonly IConnection connection;
        readonly GitHubRepositoryIdentity identity;
        /// <summary>
        /// Cached view of the remote refs. All lookups by name go through it, and it is invalidated
        /// after branch creation, after commits and before resolving a ref's tip.
        /// </summary>
        readonly GitRepositoryReferences references;
        /// <summary>
        /// Shared by the commit readers made here and by the commit paths, so a commit created or
        /// cached here can later be read without another API call.
        /// </summary>
        readonly GitHubContentCache cache;

        public GitHubGitRepository(
            IConnection connection,
            GitHubRepositoryIdentity identity,
            GitRepositoryReferences references,
            GitHubContentCache cache
        )
        {
            this.identity = identity;
            this.connection = connection;
            this.references = references;
            this.cache = cache;
        }

        /// <summary>
        /// The URI used to request read and write credentials for this repository.
        /// </summary>
        public Uri Uri => this.identity.Uri;

        /// <summary>
        /// Clients are built per call and never stored in fields, so there is nothing owned here to
        /// release.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public async Task InvalidateReferences(CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            await references.InvalidateReferences(cancellationToken);
        }

        public async Task<GitRef[]> ListReferences(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            // The references object wraps each ref with extra data; only the ref itself is
            // returned.
            return (await references.References(credential, cancellationToken))
                .Select(b => b.Reference)
                .ToArray();
        }

        public async Task<GitBranch[]> ListBranches(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            return (await references.Branches(credential, cancellationToken))
                .Select(b => b.Reference)
                .ToArray();
        }

        public async Task<GitBranch> GetBranch(string branchName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            // Returns null when no branch by that name is known, even after the references
            // object's own lookup.
            return (await references.BranchOrNull(branchName, credential, cancellationToken))?.Reference;
        }

        public async Task<GitTag[]> ListTags(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            return (await references.Tags(credential, cancellationToken))
                .Select(b => b.Reference)
                .ToArray();
        }

        public async Task<GitTag> GetTag(string tagName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            return (await references.TagOrNull(tagName, credential, cancellationToken))?.Reference;
        }

        public async Task<GitNamedRef> GetExactNamedRef(string refName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            return (await references.ExactNamedReferenceOrNull(refName, credential, cancellationToken))?.Reference;
        }

        public async Task<GitNamedRef> SearchNamedGitRefOrNull(string refName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            return (await references.SearchNamedGitRefOrNull(refName, credential, cancellationToken))?.Reference;
        }

        public async Task<GitBranch> CreateBranch(string newBranchName, GitRef baseGitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            // Looks up the base ref on GitHub and takes the SHA of the object it points to, so the
            // new branch starts exactly where the base ref is now on the remote.
            var rootReference = await (await GetReadClient(credential, cancellationToken)).Git.Reference.Get(identity.OrganisationName, identity.RepositoryName, baseGitRef.ToCanonicalName());
            var newReference = new NewReference(newBranchName.ToGitBranch().ToCanonicalName(), rootReference.Object.Sha);

            // Creating the ref needs the write credential, while the lookup above used the read
            // credential.
            var newBranch = await (await GetWriteClient(credential, cancellationToken)).Git.Reference.Create(identity.OrganisationName, identity.RepositoryName, newReference);

            // After a new branch creation invalidate the cache
            await references.InvalidateReferences(cancellationToken);

            // The branch is built from the name GitHub returns for the created ref, not from the
            // name the caller passed.
            return newBranch.Ref.ToGitBranch();
        }

        public async Task EnsureCanConnectToRemote(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            // The result is discarded. Octokit throws when the request fails (for example, when
            // the repository is not found or access is denied), and that exception is the signal
            // this method gives.
            await (await GetReadClient(credential, cancellationToken)).Repository.Get(identity.OrganisationName, identity.RepositoryName);
        }

        public async Task<(GitRef, GitCommit, IReadOnlyFileSystem)> GetCommitReader(GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            
            // A repository with no refs at all has no commits, so there is nothing to resolve a
            // ref against.
            if (!await references.HasReferences(credential, cancellationToken))
            {
                // Only a branch can be named on an empty repository, because the branch will exist
                // once the first commit is pushed to it.
                if (gitRef is not GitBranch gitBranch)
                    throw new GitException($"Can not get a commit reader for {gitRef.GetType()} on an uninitialized repository. Only branches are supported.");

                // If this is a GitHub repository that has never been initialized
                // we need to return a commit reader that can not read
                return (gitBranch, null, new EmptyReadOnlyFileSystem());
            }
            
            // Resolution follows the same order as ResolveGitRefOrNull: commit SHA first, then
            // tag, branch and exact named ref, with one retry after invalidation.
            var resolvedReference = await ResolveGitRefOrNull(gitRef.ToCanonicalName(), credential, cancellationToken);
            if (resolvedReference is null)
                throw new GitRefNotFoundException(gitRef);
            
            var client = await GetReadClient(credential, cancellationToken);
            var commit = resolvedReference.Target;
            // The reader is bound to the resolved commit, and its tree and content reads go
            // through the shared cache.
            var commitReader = new GitHubCommitReader(identity.OrganisationName, identity.RepositoryName, commit, client.Git, client.Repository.Content, cache);

            return (resolvedReference.Reference, resolvedReference.Target, commitReader);
        }

        public async Task<GitCommit> GetTipOfRef(GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            
            // A commit is already its own tip, so no lookup or invalidation happens.
            if (gitRef is GitCommit commit)
                return commit;

            // The cache is dropped first so the tip reflects the current remote state rather than
            // a stale cached target.
            await references.InvalidateReferences(cancellationToken);
            
            // Branches and tags are matched before the general named-ref case, and each one is
            // looked up by its canonical name.
            GitRepositoryReference resolvedReference = gitRef switch
            {
                GitBranch branch => await references.BranchOrNull(branch.ToCanonicalName(), credential, cancellationToken),
                GitTag tag => await references.TagOrNull(tag.ToCanonicalName(), credential, cancellationToken),
                GitNamedRef namedRef => await references.ExactNamedReferenceOrNull(namedRef.ToCanonicalName(), credential, cancellationToken),
                _ => throw new ArgumentException($"Unknown GitRef type {gitRef.GetType()}")
            };

            if (resolvedReference is not null)
                return resolvedReference.Target;

            throw new GitRefNotFoundException(gitRef);
        }

        public async Task<GitRepositoryReference> ResolveGitRef(string gitRefName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();
            // Unlike ResolveGitRefOrNull, a name that resolves to nothing throws
            // GitRefNotFoundException instead of returning null.
            var resolvedReference = await ResolveGitRefOrNull(gitRefName, credential, cancellationToken);
            if (resolvedReference is null)
                throw new GitRefNotFoundException(gitRefName);

            return resolvedReference;
        }

        public async Task<GitRepositoryReference> ResolveGitRefOrNull(string gitRefName, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            // Tags win over branches, and branches win over other named refs. When a tag and a
            // branch share a name, the tag is returned.
            async Task<GitRepositoryReference> TagOrBranchOrNamedRefOrNull()
            {
                // The cast gives the ?? chain one common result type across the tag, branch and
                // named-ref lookups.
                return await references.TagOrNull(gitRefName, credential, cancellationToken) ??
                       (GitRepositoryReference)await references.BranchOrNull(gitRefName, credential, cancellationToken) ??
                       await references.ExactNamedReferenceOrNull(gitRefName, credential, cancellationToken);
            }

            // A name in commit-SHA form is first tried as a commit. Any exception while fetching
            // it falls through to the name lookup below, so a branch or tag whose name looks like
            // a SHA can still resolve.
            if (GitCommit.LooksLikeACommit(gitRefName))
            {
                var client = await GetReadClient(credential, cancellationToken);
                try
                {
                    var commit = await cache.GetCommit(client.Git, identity.OrganisationName, identity.RepositoryName, gitRefName, cancellationToken);
                    // For a commit, the ref and its target are the same value, built from the SHA
                    // GitHub returns rather than from the name that was passed.
                    var gitCommit = commit.Sha.ToGitCommit();
                    return new GitRepositoryReference<GitCommit>(gitCommit, gitCommit);
                }
                catch (Exception)
                {
                }
            }

            var resolvedReference = await TagOrBranchOrNamedRefOrNull();
            if (resolvedReference == null)
            {
                // Invalidation happens only on a miss, so repeated hits are served from the cache.
                // The retry happens once, and a second miss returns null.
                await InvalidateReferences(cancellationToken);
                resolvedReference = await TagOrBranchOrNamedRefOrNull(); // If we can't find the ref, it might be a new ref, or a ref that was added after the cache was populated, so invalidate the cache and try again
            }

            return resolvedReference;
        }

        public async Task<GitCommit> CommitChangeSets(GitCommit startingCommitHash, GitBranch gitBranch, GitCommitDefinition[] commitDefinitions, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            GitCommit commit;
            // One definition with one change goes through the contents API, which creates the
            // commit and moves the branch in a single request. Everything else is built from trees
            // and commits.
            if (HasSingleCommitWithSingleFile(commitDefinitions, out var commitDefinition))
            {
                commit = await CommitSingleFileCommitDefinition(startingCommitHash, gitBranch, commitDefinition, credential, cancellationToken);
            }
            else
            {
                commit = await CommitManyCommitDefinitionsWithManyChanges(startingCommitHash, gitBranch, commitDefinitions, credential, cancellationToken);
            }

            // Null means nothing was committed, and then the ref cache is kept.
            if (commit is not null)
                await InvalidateReferences(cancellationToken);

            return commit;
        }

        static bool HasSingleCommitWithSingleFile(GitCommitDefinition[] commitDefinitions, [NotNullWhen(true)] out GitCommitDefinition? commitDefinition)
        {
            // Definitions without changes are ignored before counting. For example, definitions
            // with 0, 1 and 0 changes give one definition and a total of 1, which is true. Two
            // definitions with 1 change each give false, and so does one definition with 2
            // changes.
            var commitDefinitionsWithChanges = commitDefinitions.Where(cd => cd.HasChanges()).ToArray();
            var changeCount = commitDefinitionsWithChanges.Sum(cd => cd.TotalChanges());
            if (commitDefinitionsWithChanges.Length != 1 || changeCount != 1)
            {
                commitDefinition = null;
                return false;
            }

            commitDefinition = commitDefinitionsWithChanges[0];
            return true;
        }

        async Task<GitCommit> CommitSingleFileCommitDefinition(GitCommit? parent, GitBranch branch, GitCommitDefinition commitDefinition, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            // Guards direct callers: exactly one entry in Modified plus Removed is required.
            if (commitDefinition.TotalChanges() != 1)
                throw new ArgumentException("Commit definition must have exactly one change to commit.");

            var isModified = commitDefinition.Modified.Length == 1;
            // When the single change is not a modification, it must be the single removal, and
            // Single() throws otherwise.
            var filePath = isModified ? commitDefinition.Modified.Single().Path : commitDefinition.Removed.Single();
            var (directoryPath, fileName) = filePath.SplitGitPath();

            var client = await GetWriteClient(credential, cancellationToken);

            // Get existing file blob sha if it exists
            CachedGitHubDirectory? existingDirectory = null;
            // With no parent commit there is no directory listing to read, so a modification
            // becomes a file creation and a removal fails below.
            if (parent is not null)
            {
                // The directory listing at the parent commit supplies the blob SHA of the existing
                // file. The contents API needs that SHA to update or delete a file.
                existingDirectory = await cache.GetDirectory(client.Repository.Content, identity.OrganisationName, identity.RepositoryName, parent.Value, directoryPath, cancellationToken);
            }

            var committer = new Committer(commitDefinition.Committer.Name, commitDefinition.Committer.Email, DateTimeOffset.UtcNow);

            RepositoryContentChangeSet commitChanges;
            if (commitDefinition.Modified.Length == 1)
            {
                // An existing file is updated against its current blob SHA; a file that is not
                // listed is created instead.
                if (existingDirectory?.TryGetFile(fileName, out var existingFile) == true)
                {
                    commitChanges = await client.Repository.Content.UpdateFile(identity.OrganisationName, identity.RepositoryName, filePath, new UpdateFileRequest(commitDefinition.Description, commitDefinition.Modified.Single().Contents, existingFile.BlobSha)
                    {
                        Branch = branch.ToCanonicalName(), Committer = committer
                    });
                }
                else
                {
                    commitChanges = await client.Repository.Content.CreateFile(identity.OrganisationName, identity.RepositoryName, filePath, new CreateFileRequest(commitDefinition.Description, commitDefinition.Modified.Single().Contents)
                    {
                        Branch = branch.ToCanonicalName(), Committer = committer
                    });
                }
            }
            else if (commitDefinition.Removed.Length == 1)
            {
                if (existingDirectory is null)
                    throw new InvalidOperationException("Cannot remove a file without a parent commit to reference for the directory structure. Tried to remove a file from an uninitialized repository, this should never happen."); 
                
                if (!existingDirectory.TryGetFile(fileName, out var existingFile))
                    throw new InvalidOperationException($"Tried to remove the file '{fileName}' that does not exist in the directory.");

                // Builds the contents-endpoint URI for the file, which is sent a DELETE request
                // directly on the client's connection.
                var deleteRequestUri = ApiUrls.RepositoryContent(identity.OrganisationName, identity.RepositoryName, filePath);
                var deleteRequest = new DeleteFileRequest(commitDefinition.Description, existingFile.BlobSha)
                {
                    Branch = branch.ToCanonicalName(),
                    Committer = committer
                };
                // Why is Delete here and not in the IRepositoryContentsClient?
                var delteResponse = await client.Connection.Delete<RepositoryContentChangeSet>(deleteRequestUri, deleteRequest, "application/json");

                commitChanges = delteResponse.Body;
            }
            else
            {
                throw new InvalidOperationException("Invalid commit definition for single file commit. Expected exactly one modified or removed file.");
            }
            
            // Cache the commit
            return cache.CacheCommit(identity.OrganisationName, identity.RepositoryName, commitChanges.Commit).Sha.ToGitCommit();
        }
        
        async Task<GitCommit> CommitManyCommitDefinitionsWithManyChanges(GitCommit startingCommit, GitBranch gitBranch, GitCommitDefinition[] commitDefinitions, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            // Each definition with changes is committed on top of the previous one, which produces
            // a linear chain starting at startingCommit.
            var currentCommit = startingCommit;
            foreach (var commitDefinition in commitDefinitions)
            {
                if (commitDefinition.HasChanges())
                {
                    currentCommit = await CommitChangeSet(currentCommit, commitDefinition, credential, cancellationToken);
                }
            }

            // No definition had changes, so no commit was created and the branch is left where it
            // is.
            if (currentCommit is null || currentCommit == startingCommit)
                return null;

            var project = await GetWriteClient(credential, cancellationToken);
            // The branch moves only once, to the last commit in the chain, after all of the
            // commits exist.
            var referenceUpdate = new ReferenceUpdate(currentCommit.ToCanonicalName());
            await project.Git.Reference.Update(identity.OrganisationName, identity.RepositoryName, gitBranch.ToCanonicalName(), referenceUpdate);

            return currentCommit;
        }

        async Task<GitCommit> CommitChangeSet(GitCommit parent, GitCommitDefinition commitDefinition, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            var client = await GetWriteClient(credential, cancellationToken);

            // We need to maintain a full tree definition to commit, or the commit will be
            // created with a tree that does not contain all of the files from the parent commit.
            var newTree = new NewTree {BaseTree = parent?.ToCanonicalName()};

            foreach (var modified in commitDefinition.Modified)
            {
                newTree.Tree.Add(new NewTreeItem
                {
                    Path = modified.Path, Mode = "100644", Type = TreeType.Blob, Content = modified.Contents
                });
            }

            // Each removal is sent as a blob entry with a null Sha, which tells the GitHub tree
            // API to drop that path from the base tree.
            foreach (var removed in commitDefinition.Removed)
            {
                newTree.Tree.Add(new NewTreeItem
                {
                    Path = removed, Mode = "100644", Type = TreeType.Blob, Sha = null
                });
            }

            var result = await client.Git.Tree.Create(identity.OrganisationName, identity.RepositoryName, newTree);
            // With no parent the commit is created as a root commit with no parents; otherwise its
            // one parent is the previous commit in the chain.
            var commit = new NewCommit(commitDefinition.Description, result.Sha, parent is not null ? [parent.ToCanonicalName()] : [])
            {
                Committer = new Committer(commitDefinition.Committer.Name, commitDefinition.Committer.Email, DateTimeOffset.UtcNow)
            };

            // The commit is created through the cache so that it can later be read without another
            // request. The new commit is not on any branch until the caller updates a ref.
            return (await cache.CreateCommit(client.Git, identity.OrganisationName, identity.RepositoryName, commit, cancellationToken)).Sha.ToGitCommit();
        }

        public async Task<bool> IsCommitReachableFromReference(GitCommit gitCommit, GitRef gitRef, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            var client = await GetReadClient(credential, cancellationToken);
            // Only the comparison status is read, so a page size of 1 keeps the commit list in the
            // response small.
            var apiOptions = new ApiOptions
            {
                PageSize = 1
            };

            // Compares with gitRef as the base and the commit as the head. If the commit is an
            // ancestor of the ref's tip, the head is behind and the result is true; if the commit
            // is the tip itself, the status is identical. An ahead or diverged status gives false.
            var cr = await client.Repository.Commit.Compare(identity.OrganisationName, identity.RepositoryName, gitRef.Value, gitCommit.ToCanonicalName(), apiOptions);
            return cr.Status == "behind" || cr.Status == "identical";
        }

        public async Task<IEnumerable<string>> GetFilePathsChangedBetween(GitRepositoryReference from, GitRepositoryReference to, IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            var client = await GetReadClient(credential, cancellationToken);
            var apiOptions = new ApiOptions
            {
                PageCount = 1
            };

            // Compares the two target commits, from as the base and to as the head, and takes the
            // file list from that comparison.
            var cr = await client.Repository.Commit.Compare(identity.OrganisationName, identity.RepositoryName, from.Target.Value, to.Target.Value, apiOptions);

            // Records on the telemetry activity how many changed files were returned.
            activity?.AddTag("github.file_count", cr.Files.Count.ToString());
            return cr.Files.Select(s => s.Filename)
                .ToArray();
        }

        public async Task<GitBranch> GetDefaultBranch(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            var client = await GetReadClient(credential, cancellationToken);
            // Fetched fresh on each call rather than from the ref cache.
            var repository = await client.Repository.Get(identity.OrganisationName, identity.RepositoryName);
            var result = repository.DefaultBranch;
            return result.ToGitBranch();
        }

        /// <summary>
        /// There is no working copy on disk, so any caller that needs a clone path gets
        /// NotSupportedException.
        /// </summary>
        public DirectoryInfo GetClonePath() => throw new NotSupportedException("A repository read through the GitHub API has no local clone.");

        /// <summary>
        /// Completes without doing anything, because every read and write goes through the API.
        /// </summary>
        public async Task CloneRepository(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        async Task<IGitHubClient> GetReadClient(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            var credentials = await credential.GetReadCredential(Uri, cancellationToken);
            // A new client with its own connection to the shared connection's address is built for
            // each call, so every request carries the credential for that call. A null credential
            // gives an anonymous client.
            return new GitHubClient(new Connection(ProductHeader, connection.BaseAddress, new InMemoryCredentialStore(credentials is null ? Octokit.Credentials.Anonymous : RepositoryUsernameAndPasswordExtensionMethods.ToGitHubCredentials(credentials))));
        }

        async Task<IGitHubClient> GetWriteClient(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            using var activity = this.StartGitActivity();

            // Same construction as the read client, but built from the write credential. Branch
            // creation and every commit path use this client.
            var credentials = await credential.GetWriteCredential(Uri, cancellationToken);
            return new GitHubClient(new Connection(ProductHeader, connection.BaseAddress, new InMemoryCredentialStore(credentials is null ? Octokit.Credentials.Anonymous : RepositoryUsernameAndPasswordExtensionMethods.ToGitHubCredentials(credentials))));
        }
    }
}
