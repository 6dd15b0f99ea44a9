/*
 * Replaces the HasIFailed column of Executions.ActionExecution with links to a new
 * Executions.KnownExecutionError table. The old column is dropped and nullable
 * KnownExecutionErrorId columns are added to ActionExecution and StepExecutionBase. The table is
 * then created and indexes are built, and foreign keys come last because each needs both its
 * column and the referenced table to exist.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0493AddKnownExecutionError : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Drop existing column on the ActionExecution which we no longer need
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'HasIFailed');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[ActionExecution] DROP COLUMN [HasIFailed];
");
            // The column is nullable, so existing step rows stay valid with no known error
            // attached.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD [KnownExecutionErrorId] uniqueidentifier NULL;
");
            // This column is nullable too, so existing action rows need no value.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ActionExecution] ADD [InContextTargetName] nvarchar(max) NULL;
");
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ActionExecution] ADD [KnownExecutionErrorId] uniqueidentifier NULL;

");
            // InnerErrorId references the table's own Id, so one error row can point to another
            // and form a chain, with NULL ending the chain. A referenced error must be inserted
            // before the error that points to it.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[KnownExecutionError] (
    [Id] uniqueidentifier NOT NULL,
    [Message] nvarchar(max) NOT NULL,
    [StackTrace] nvarchar(max) NULL,
    [ExceptionTypeFullName] nvarchar(max) NULL,
    [OriginalErrorAsString] nvarchar(max) NOT NULL,
    [ErrorType] int NOT NULL,
    [InnerErrorId] uniqueidentifier NULL,
    CONSTRAINT [PK_KnownExecutionError] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_KnownExecutionError_KnownExecutionError_InnerErrorId] FOREIGN KEY ([InnerErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id])
);
");
            // SQL Server does not index foreign key columns by itself. Indexing each one lets
            // joins, and the reference checks on deletes from KnownExecutionError, seek rather
            // than scan.
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_StepExecutionBase_KnownExecutionErrorId] ON [Executions].[StepExecutionBase] ([KnownExecutionErrorId]);
");
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_ActionExecution_KnownExecutionErrorId] ON [Executions].[ActionExecution] ([KnownExecutionErrorId]);
");
            commandExecutor.ExecuteNonQuery(@"
CREATE INDEX [IX_KnownExecutionError_InnerErrorId] ON [Executions].[KnownExecutionError] ([InnerErrorId]);
");
            // Existing rows pass this check because their new KnownExecutionErrorId is NULL.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_KnownExecutionError_KnownExecutionErrorId] FOREIGN KEY ([KnownExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
");
            // The same holds for step rows: their KnownExecutionErrorId is NULL until an error is
            // linked.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_KnownExecutionErrorId] FOREIGN KEY ([KnownExecutionErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
");
        }
    }
}
