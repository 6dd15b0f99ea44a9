/*
 * Drops the CancelledTime column from Executions.ProcessExecutions, first removing any default
 * constraint bound to it, since SQL Server will not drop a column that still has one.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0548RemoveCancelledTime : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The constraint name is looked up in the system catalog instead of being written in; when
        // no default exists the EXEC is skipped.
        var updateScript = @"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'CancelledTime');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [CancelledTime];";
        commandExecutor.ExecuteNonQuery(updateScript);
    }
}
