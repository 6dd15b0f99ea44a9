/*
 * Adds a non-null DATETIMEOFFSET LastModified column to both the Machine and Worker tables, and
 * leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0530AddLastModifiedToMachineAndWorker : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The named default fills existing rows with 0001-01-01, the minimum datetimeoffset
            // value, and it stays in place for later inserts that omit the column.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Machine] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Machine_LastModified DEFAULT '0001-01-01'");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Worker] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Worker_LastModified DEFAULT '0001-01-01'");
        }
    }
}
