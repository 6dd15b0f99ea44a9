/*
 * Merges the two entries a remote listing gives an annotated tag into one record per tag name that
 * points at the peeled commit. Those entries are the tag itself and its peeled "^{}" form.
 * Lightweight tags have only the plain entry and keep it. Records are held sorted by name.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Git.Repositories.References
{
    public class GitTagConsolidator
    {
        private const string TagDereferenceToken = "^{}";
        private readonly SortedDictionary<string, GitRepositoryReference<GitTag>> tags = new();

        public void AddTag(string canonicalTagName, GitCommit commit)
        {
            // The peeled entry always overwrites. For refs/tags/v1 followed by refs/tags/v1^{},
            // the final target is the second entry's commit. In the reverse order, the plain entry
            // is skipped below because the key already exists.
            if (IsAnnotatedTagDereference(canonicalTagName, out var trimmedName))
            {
                // Will replace the existing tag whatever it is
                tags[trimmedName] = new GitRepositoryReference<GitTag>(trimmedName.ToGitTag(), commit);
                return;
            }

            if (!tags.ContainsKey(canonicalTagName))
            {
                // Will only add if it doesn't exist. If it did then we were already given the "Dereference" version.
                tags[trimmedName] = new GitRepositoryReference<GitTag>(trimmedName.ToGitTag(), commit);
            }
        }

        public GitRepositoryReference<GitTag>[] AllTags()
        {
            return tags.Values.ToArray();
        }

        private bool IsAnnotatedTagDereference(string name, out string nameWithoutToken)
        {
            if (name.EndsWith(TagDereferenceToken))
            {
                // The range slice drops the token's three trailing characters, leaving the plain
                // tag name as the key.
                nameWithoutToken = name[..^TagDereferenceToken.Length];
                return true;
            }

            nameWithoutToken = name;
            return false;
        }
    }
}
