/*
 * Renames the HasCompleted column of Executions.ProcessExecutions to IsCompleted, keeping its type
 * and data, and leaves export sets unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0543RenamingHasCompletedToIsCompleted : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // sp_rename takes the new name bare, without schema or table, and the COLUMN argument
            // makes it rename a column rather than an object.
            commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[ProcessExecutions].[HasCompleted]', N'IsCompleted', N'COLUMN';");
        }
    }
}
