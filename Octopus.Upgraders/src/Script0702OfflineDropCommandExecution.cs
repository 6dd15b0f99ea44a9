/*
 * Adds three nullable varbinary(max) columns (ExecutingOperations, FirstError and
 * OfflineDropBatch) to Executions.BaseCommandExecution; export sets are untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0702OfflineDropCommandExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing to do
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Because the columns are nullable, they can be added to a populated table without a
        // default; existing rows get NULL.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[BaseCommandExecution] ADD [ExecutingOperations] varbinary(max) NULL;");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[BaseCommandExecution] ADD [FirstError] varbinary(max) NULL;");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[BaseCommandExecution] ADD [OfflineDropBatch] varbinary(max) NULL;");
    }
}
