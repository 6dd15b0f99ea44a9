/*
 * Makes Executions.ProcessExecutions.WorkerLeases a nullable nvarchar(max) column.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0542MakingWorkerLeasesColumnNullable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Before the ALTER, any default constraint on WorkerLeases is found in
        // sys.default_constraints by column and dropped. Its name is not fixed in advance, so it
        // is looked up. If none exists, @var0 stays NULL, the IF skips, and only the ALTER COLUMN
        // runs. Existing values are kept.
        commandExecutor.ExecuteNonQuery(
            "DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerLeases');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[ProcessExecutions] ALTER COLUMN [WorkerLeases] nvarchar(max) NULL;");
    }
}
