/*
 * Adds a nullable RunbookId column of up to 50 characters to DetectedServerTaskAnomaly; existing
 * rows read NULL, and export sets are left as they are.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0538AddRunbookRunIdToDetectedServerTaskAnomaly : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [DetectedServerTaskAnomaly] Add [RunbookId] [nvarchar](50) NULL");
        }
    }
}
