/*
 * Names of the attribute tags placed on git telemetry activities, all under the "octopus.git."
 * prefix so they group together.
 */
namespace Octopus.Git.Telemetry;

public static class GitTelemetryConstants
{
    public static class Tags
    {
        public const string Ref = "octopus.git.ref";
        /// <summary>
        /// Adds a "refs" segment, unlike the single-segment names around it.
        /// </summary>
        public const string RefCount = "octopus.git.refs.count";
        public const string RepositoryUri = "octopus.git.repositoryuri";
        public const string CacheKey = "octopus.git.cachekey";
        public const string ParentCloneDirectory = "octopus.git.parentclonedirectory";
        public const string CloneDirectory = "octopus.git.clonedirectory";
        public const string RepositoryKey = "octopus.git.repositorykey";
        /// <summary>
        /// Tags whether an activity created a new clone of the repository.
        /// </summary>
        public const string NewRepositoryClone = "octopus.git.newrepositoryclone";
    }
}
