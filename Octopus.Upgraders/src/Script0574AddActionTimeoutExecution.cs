/*
 * Changes ActionRetryExecution so that it no longer points straight at ActionExecutorExecution but
 * at a new BaseActionTimeoutExecution row. First the old foreign key is dropped and the column and
 * its index are renamed. Then the new table is created and filled from the existing retry rows.
 * Next the retry rows are repointed at the new ids, and finally an index and a new foreign key are
 * added. Each step needs the one before it: the old key must be gone before the column values
 * change, and the new key can only be added once every non-null value matches a new Id.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0574AddActionTimeoutExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Dropped first because the column will soon hold BaseActionTimeoutExecution ids,
            // which would break a key to ActionExecutorExecution.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [FK_ActionRetryExecution_ActionExecutorExecution_ActionExecutorExecutionId];");

            // sp_rename keeps the data. Until the UPDATE further down, the renamed column still
            // holds ActionExecutorExecution ids.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[ActionRetryExecution].[ActionExecutorExecutionId]', N'ActionTimeoutExecutionId', N'COLUMN';");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[ActionRetryExecution].[IX_ActionRetryExecution_ActionExecutorExecutionId]', N'IX_ActionRetryExecution_ActionTimeoutExecutionId', N'INDEX';");

            // Existing rows get NULL in the new column, so the copy below carries a NULL
            // ExecutionTimeout for every current retry row.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD [ExecutionTimeout] time NULL;");

            // Because of ON DELETE CASCADE, deleting an ActionExecutorExecution also deletes its
            // timeout rows.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[BaseActionTimeoutExecution] (
    [Id] uniqueidentifier NOT NULL,
    [ExecutionTimeout] time NULL,
    [ActionExecutorExecutionId] uniqueidentifier NULL,
    [DataVersion] rowversion NOT NULL,
    [Discriminator] nvarchar(34) NOT NULL,
    [HasTimedOut] bit NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseActionTimeoutExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_BaseActionTimeoutExecution_ActionExecutorExecution_ActionExecutorExecutionId] FOREIGN KEY ([ActionExecutorExecutionId]) REFERENCES [Executions].[ActionExecutorExecution] ([Id]) ON DELETE CASCADE
);");

            // Creates one timeout row for each retry row whose link is not null. Each new row gets
            // a fresh NEWID, HasTimedOut 0 and the retry row's IsCompleted. For example, a retry
            // row linked to executor X produces a timeout row with ActionExecutorExecutionId X.
            commandExecutor.ExecuteNonQuery(@"INSERT INTO [Executions].[BaseActionTimeoutExecution] (
    [Id],
    [ExecutionTimeout],
    [ActionExecutorExecutionId],
    [Discriminator],
    [HasTimedOut],
    [IsCompleted]
)
SELECT
    NEWID() AS [Id],
    [ExecutionTimeout],
    [ActionTimeoutExecutionId] AS [ActionExecutorExecutionId],
    N'EventBasedActionTimeoutExecution',
    0,
    [IsCompleted]
FROM [Executions].[ActionRetryExecution]
WHERE [ActionTimeoutExecutionId] IS NOT NULL;");

            // The new rows' ActionExecutorExecutionId still equals the old executor id in the
            // retry row, so this join finds each retry row's new timeout row and copies its Id in.
            // It can only run after the insert.
            commandExecutor.ExecuteNonQuery(@"UPDATE ARE
SET ARE.ActionTimeoutExecutionId = BATE.Id
FROM [Executions].[ActionRetryExecution] AS ARE
INNER JOIN [Executions].[BaseActionTimeoutExecution] AS BATE
    ON ARE.ActionTimeoutExecutionId = BATE.ActionExecutorExecutionId;");

            // The index supports lookups and cascades on the new table's link back to the
            // executor.
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseActionTimeoutExecution_ActionExecutorExecutionId] ON [Executions].[BaseActionTimeoutExecution] ([ActionExecutorExecutionId]);");
            // This key is added last, once the links hold BaseActionTimeoutExecution ids. From
            // then on, deleting a timeout row also deletes the retry rows linked to it.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseActionTimeoutExecution_ActionTimeoutExecutionId] FOREIGN KEY ([ActionTimeoutExecutionId]) REFERENCES [Executions].[BaseActionTimeoutExecution] ([Id]) ON DELETE CASCADE;");
        }
    }
}
