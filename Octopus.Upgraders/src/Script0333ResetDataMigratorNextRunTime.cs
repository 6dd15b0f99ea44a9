/*
 * Resets the next-run time of the data migration coordination job in Configuration JSON documents,
 * using the base JSON-column upgrader. If a document's ClusterJobsNextRun object already has a
 * DataMigrationCoordinationJob entry, that entry is set to the current UTC time. Documents missing
 * either level are left as they were.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0333ResetDataMigratorNextRunTime : SimpleJsonColumnUpgraderScript
    {
        const string DataMigrationCoordinationJobName = "DataMigrationCoordinationJob";
        const string ClusterJobsNextRunName = "ClusterJobsNextRun";

        protected override string TableName => "Configuration";
        protected override string FilterTerm => ClusterJobsNextRunName;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            // The local variable name matches the JSON property it reads, ClusterJobsNextRun.
            var ClusterJobsNextRun = json[ClusterJobsNextRunName];

            if (ClusterJobsNextRun == null)
                return;

            var dataMigrationNextRunValue = ClusterJobsNextRun.Value<string?>(DataMigrationCoordinationJobName);

            // Only an existing entry is reset. A missing key, or a JSON null that Value<string?>
            // also returns as null, adds no new entry.
            if (dataMigrationNextRunValue == null)
                return;

            ClusterJobsNextRun[DataMigrationCoordinationJobName] = DateTimeOffset.UtcNow;
        }
    }
}
