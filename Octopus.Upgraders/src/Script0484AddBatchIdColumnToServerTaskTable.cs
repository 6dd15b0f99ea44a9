/*
 * Adds an optional nvarchar(50) BatchId column to ServerTask. Because it is nullable with no
 * default, every existing task gets NULL and no backfill is needed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0484AddBatchIdColumnToServerTaskTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ServerTask] ADD [BatchId] [nvarchar](50) NULL");
        }
    }
}
