/*
 * Records one package of a step together with the version chosen for a run and a label saying
 * where that version came from. The constructor sets the label from whether a version was given.
 * SetVersionFromLatest is the only way to change the version and label afterwards.
 */
namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    /// <summary>
    /// One package of a step, with the version chosen for this run and where that version came from.
    /// </summary>
    public class PackageGitRunbookRunPlanItem
    {
        public PackageGitRunbookRunPlanItem(string actionName, string? packageReferenceName, string packageId, string packageFeedId, bool isResolvable, string? version)
        {
            ActionName = actionName;
            PackageReferenceName = packageReferenceName;
            PackageId = packageId;
            PackageFeedId = packageFeedId;
            IsResolvable = isResolvable;
            Version = version;
            // Example: a version of null, "" or "  " gives "Cannot resolve", and "1.2.0" gives
            // "User specified". The label does not depend on IsResolvable.
            VersionSource = string.IsNullOrWhiteSpace(version) ? "Cannot resolve" : "User specified";
        }

        public string ActionName { get; }
        public string? PackageReferenceName { get; }
        public string PackageId { get; }
        public string PackageFeedId { get; }
        public bool IsResolvable { get; }
        public string? Version { get; private set; }
        public string VersionSource { get; private set; }

        /// <summary>
        /// Overwrites both Version and VersionSource, replacing a user-specified version too if it
        /// is called on one.
        /// </summary>
        public void SetVersionFromLatest(string version)
        {
            Version = version;
            VersionSource = "Latest available";
        }
    }
}
