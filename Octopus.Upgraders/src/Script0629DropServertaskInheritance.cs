/*
 * Removes the ServerTaskType column from ServerTask. Its default constraint is dropped first if it
 * exists, because SQL Server won't drop a column with a bound default.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0629DropServertaskInheritance : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ServerTask] DROP CONSTRAINT IF EXISTS [DF_ServerTask_ServerTaskType]
ALTER TABLE [dbo].[ServerTask] DROP COLUMN [ServerTaskType]");
        }
    }
}
