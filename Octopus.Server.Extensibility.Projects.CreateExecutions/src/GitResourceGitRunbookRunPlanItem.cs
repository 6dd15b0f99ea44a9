/*
 * Holds one git resource row of a runbook run plan: the step, the resource, its default branch and
 * credential, whether it can be resolved, and the ref chosen for it, all fixed at construction.
 * GitRefSource labels how that ref came about when the plan is printed.
 */
using Octopus.Server.MessageContracts.Git;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class GitResourceGitRunbookRunPlanItem
    {
        public GitResourceGitRunbookRunPlanItem(string actionName, string gitResourceName, string defaultBranch, string? gitCredentialId, bool isResolvable,
            GitUnknownRef gitRef)
        {
            ActionName = actionName;
            GitResourceName = gitResourceName;
            DefaultBranch = defaultBranch;
            GitCredentialId = gitCredentialId;
            IsResolvable = isResolvable;
            GitRef = gitRef;
        }

        public string ActionName { get; }
        public string GitResourceName { get; }
        public string DefaultBranch { get; }
        public string? GitCredentialId { get; }
        public bool IsResolvable { get; }
        /// <summary>
        /// Compared by its string value with DefaultBranch in GitRefSource, so an explicit ref that
        /// equals the default branch is labelled "Default branch".
        /// </summary>
        public GitUnknownRef GitRef { get; }

        /// <summary>
        /// A blank ref cannot be resolved; the resolver answers the default branch where the user
        /// gave no ref (or "*").
        /// </summary>
        public string GitRefSource => string.IsNullOrWhiteSpace(GitRef.Value) ? "Cannot resolve" : GitRef.Value == DefaultBranch ? "Default branch" : "User specified";
    }
}
