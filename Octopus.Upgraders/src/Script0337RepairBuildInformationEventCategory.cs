/*
 * Repairs Event rows where build information events were recorded with the generic categories
 * Created, Modified or Deleted.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0337RepairBuildInformationEventCategory : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only rows whose message matches one of the two build information patterns and that
            // occurred after a fixed cutoff are changed. The CASE has no ELSE, but the WHERE
            // clause allows only its three values, so Category never becomes NULL.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[Event]
SET [Category] = (CASE Category 
        WHEN 'Created' THEN 'BuildInformationCreated'
        WHEN 'Modified' THEN 'BuildInformationModified'
        WHEN 'Deleted' THEN 'BuildInformationDeleted'
        END
    )
WHERE [Category] IN ('Created', 'Modified', 'Deleted')
    AND ([Message] LIKE 'Build Information for package%'
        OR [Message] LIKE 'BuildInformationPersistenceModel%')
    AND [Occurred] > '2021-11-01'
");
        }
    }
}
