/*
 * Adds ErrorMessage and HasFailed to Executions.ScriptExecution, then derives HasFailed for
 * existing rows from their ExitCode.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0493AddingErrorMessageToScriptExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ScriptExecution] ADD [ErrorMessage] nvarchar(max) NULL;");
            // The named default of 0 lets a NOT NULL column be added to a table that has rows, so
            // every row starts as not failed.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ScriptExecution] ADD [HasFailed] bit NOT NULL CONSTRAINT DF_ScriptExecution_HasFailed DEFAULT CAST(0 AS bit);");
            // A NULL or zero ExitCode gives 0 and any other code gives 1. For example, ExitCode 2
            // sets HasFailed to 1.
            commandExecutor.ExecuteNonQuery(@"update [Executions].[ScriptExecution] set HasFailed = (case when isnull(ExitCode, 0) = 0 then 0 else 1 end)");
        }
    }
}
