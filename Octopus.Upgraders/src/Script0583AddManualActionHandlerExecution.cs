/*
 * Adds two tables, one for interruption creation executions and one for wait-for-interruption
 * executions, each keyed by Id with a Discriminator and an IsCompleted flag.
 * ServerActionHandlerExecution rows are linked to them through two new nullable uniqueidentifier
 * columns. The order is columns, tables, indexes, then foreign keys, because each key needs both
 * its column and its referenced table in place.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0583AddManualActionHandlerExecution: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Because the new columns are nullable, existing rows simply get NULL and the ALTER
            // succeeds on a populated table.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [InterruptionCreationExecutionId] uniqueidentifier NULL;");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [WaitForInterruptionExecutionId] uniqueidentifier NULL;");
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[BaseInterruptionCreationExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [SourceInterruptionId] nvarchar(max) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseInterruptionCreationExecution] PRIMARY KEY ([Id])
);
            ");
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [Executions].[BaseWaitForInterruptionExecution] (
    [Id] uniqueidentifier NOT NULL,
    [Discriminator] nvarchar(55) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_BaseWaitForInterruptionExecution] PRIMARY KEY ([Id])
);
            ");
            // SQL Server does not index foreign key columns automatically. These indexes support
            // lookups by the new columns and the checks run when a referenced row is deleted.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ServerActionHandlerExecution_InterruptionCreationExecutionId] ON [Executions].[ServerActionHandlerExecution] ([InterruptionCreationExecutionId]);");
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_ServerActionHandlerExecution_WaitForInterruptionExecutionId] ON [Executions].[ServerActionHandlerExecution] ([WaitForInterruptionExecutionId]);");
            // With ON DELETE NO ACTION, a creation or wait row cannot be deleted while a handler
            // execution still references it.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseInterruptionCreationExecution_InterruptionCreationExecutionId] FOREIGN KEY ([InterruptionCreationExecutionId]) REFERENCES [Executions].[BaseInterruptionCreationExecution] ([Id]) ON DELETE NO ACTION;");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForInterruptionExecution_WaitForInterruptionExecutionId] FOREIGN KEY ([WaitForInterruptionExecutionId]) REFERENCES [Executions].[BaseWaitForInterruptionExecution] ([Id]) ON DELETE NO ACTION;");
        }
    }
}
