/*
 * Lists the references of the remote repository at a fixed URI and turns them into typed branch,
 * tag and named-ref records. A read credential is obtained for the URI and the remote is queried
 * through LibGit2Sharp. Only after that call returns is the credential recorded as valid in the
 * shared validation cache, so a failed listing leaves the cache untouched. Branches and other refs
 * are mapped directly. Tags are routed through a GitTagConsolidator so each tag name yields one
 * record, and these are appended after all other references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LibGit2Sharp;
using Octopus.Git.Credentials;
using Octopus.Git.Telemetry;
using Octopus.Server.MessageContracts.Git;
using Serilog;
using ReferenceCollection = System.Collections.Generic.List<LibGit2Sharp.Reference>;

namespace Octopus.Git.Repositories.References
{
    public class GitReferenceRetriever : IGitReferenceRetriever
    {
        private readonly Uri uri;
        private readonly ILogger logger;
        private readonly IGitCredentialValidationCache gitCredentialValidationCache;

        public GitReferenceRetriever(Uri uri, ILogger logger, IGitCredentialValidationCache gitCredentialValidationCache)
        {
            this.uri = uri;
            this.logger = logger;
            this.gitCredentialValidationCache = gitCredentialValidationCache;
        }

        public async Task InvalidateReferences(CancellationToken cancellationToken)
        {
            await Task.CompletedTask;
        }

        public async Task<IEnumerable<GitRepositoryReference>> References(IRepositoryGitCredential credential, CancellationToken cancellationToken)
        {
            var readCredential = await credential.GetReadCredential(uri, cancellationToken);

            logger.Information("Fetching remote references");
            ReferenceCollection references;

            using (var _ = this.StartGitActivity("References.Fetch"))
            {
                // ToList forces the network listing to run inside the Fetch activity, so the
                // activity's duration covers the remote call; it also gives the Count used below.
                references = Repository.ListRemoteReferences(uri.AbsoluteUri, readCredential.ToLibGit2SharpCredentialHandler()).ToList();
            }

            // Update the cache that the credentials here are valid
            gitCredentialValidationCache.UpdateAsValid(readCredential, uri);

            using (var _ = this.StartGitActivity("References.Consolidate"))
            {
                // The recorded count is the raw number of entries returned by the remote, before
                // filtering or tag merging. The null-conditional covers StartGitActivity returning
                // no activity.
                _?.SetTag("octopus.git.refs.count", references.Count);

                var tagConsolidator = new GitTagConsolidator();

                // Remote-tracking branches and names without the ref prefix are dropped before
                // mapping.
                var result = references
                             .Where(r => GitConstants.HasRefPrefix(r.CanonicalName) && !r.IsRemoteTrackingBranch)
                             .Select(r =>
                             {
                                 var gitCommit = r.TargetIdentifier.ToGitCommit();
                                 GitRepositoryReference reference = null;
                                 // Tags leave reference null here and are removed by the OfType
                                 // filter, because they are emitted later from the consolidator
                                 // instead.
                                 if (r.IsTag)
                                 {
                                     tagConsolidator.AddTag(r.CanonicalName, gitCommit);
                                 }
                                 else if (r.IsLocalBranch)
                                 {
                                     reference = new GitRepositoryReference<GitBranch>(r.CanonicalName.ToGitBranch(), gitCommit);
                                 }
                                 else if (GitConstants.HasRefPrefix(r.CanonicalName))
                                 {
                                     reference = new GitRepositoryReference<GitNamedRef>(r.CanonicalName.ToGitNamedRef(), gitCommit);
                                 }
                                 else
                                 {
                                     throw new NotSupportedException($"Reference '{r.CanonicalName}' is not supported");
                                 }

                                 return reference;
                             })
                             .OfType<GitRepositoryReference>()
                             .ToList();
                // Tags come after branches and named refs, in the consolidator's name-sorted
                // order.
                result.AddRange(tagConsolidator.AllTags());

                return result;
            }
        }
    }
}
