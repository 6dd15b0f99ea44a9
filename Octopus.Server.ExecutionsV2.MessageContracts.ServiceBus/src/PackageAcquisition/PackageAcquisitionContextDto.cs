/*
 * Carries the project, snapshot, environment and tenant that an acquisition runs under. Each has
 * an id and a display name, except the snapshot, which has only an identifier. All seven values
 * are plain strings with no validation.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class PackageAcquisitionContextDto
    {
        public PackageAcquisitionContextDto(string projectId,
            string projectName,
            string snapshotIdentifier,
            string environmentId,
            string environmentName,
            string tenantId,
            string tenantName)
        {
            ProjectId = projectId;
            ProjectName = projectName;
            SnapshotIdentifier = snapshotIdentifier;
            EnvironmentId = environmentId;
            EnvironmentName = environmentName;
            TenantId = tenantId;
            TenantName = tenantName;
        }

        public string ProjectId { get; }
        public string ProjectName { get; }
        public string SnapshotIdentifier { get; }
        public string EnvironmentId { get; }
        public string EnvironmentName { get; }
        /// <summary>
        /// The tenant fields are non-nullable strings, and whatever value the caller supplies,
        /// including an empty one, is stored unchanged.
        /// </summary>
        public string TenantId { get; }
        public string TenantName { get; }
    }
}
