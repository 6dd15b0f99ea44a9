/*
 * Reworks the links between execution tables. ProcessExecutions and KnownExecutionError gain
 * nullable references to CurrentlyExecutingStepsExecution, and KnownExecutionError also gains a
 * reference to ParallelMachineExecution. Meanwhile
 * CurrentlyExecutingStepsExecution.ProcessExecutionId loses its foreign key and index and becomes
 * nvarchar(max) NOT NULL. The statements are ordered so each object a step depends on, or must be
 * rid of, is handled first.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0595UpdateExecutionsErrorSchema : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The foreign key and index on ProcessExecutionId are dropped before that column's type
        // changes, because SQL Server refuses ALTER COLUMN on a column still used by an index or
        // constraint, and nvarchar(max) cannot be an index key.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [FK_CurrentlyExecutingStepsExecution_ProcessExecutions_ProcessExecutionId];");

        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_CurrentlyExecutingStepsExecution_ProcessExecutionId] ON [Executions].[CurrentlyExecutingStepsExecution];");

        // New reference columns are nullable, so existing rows can be added without values and
        // stay NULL until set.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;");

        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD [CurrentlyExecutingStepsExecutionId] uniqueidentifier NULL;");

        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] ADD [ParallelMachineExecutionId] uniqueidentifier NULL;");

        // Any default constraint on ProcessExecutionId has a name that is not known ahead of time,
        // so it is looked up in the catalog views and dropped through dynamic SQL. If none exists,
        // @var0 stays NULL and the drop is skipped. The column is then altered.
        commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'ProcessExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [ProcessExecutionId] nvarchar(max) NOT NULL;");

        // Indexes on the new reference columns are created before the foreign keys that use them.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ProcessExecutions_CurrentlyExecutingStepsExecutionId] ON [Executions].[ProcessExecutions] ([CurrentlyExecutingStepsExecutionId]);");

        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError] ([CurrentlyExecutingStepsExecutionId]);");

        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError] ([ParallelMachineExecutionId]);");

        // ON DELETE NO ACTION: deleting a referenced execution row fails while any
        // KnownExecutionError still points at it.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;");

        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[KnownExecutionError] ADD CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId] FOREIGN KEY ([ParallelMachineExecutionId]) REFERENCES [Executions].[ParallelMachineExecution] ([Id]) ON DELETE NO ACTION;");

        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ProcessExecutions] ADD CONSTRAINT [FK_ProcessExecutions_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId] FOREIGN KEY ([CurrentlyExecutingStepsExecutionId]) REFERENCES [Executions].[CurrentlyExecutingStepsExecution] ([Id]) ON DELETE NO ACTION;");
    }
}
