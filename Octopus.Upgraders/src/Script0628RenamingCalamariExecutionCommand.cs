/*
 * Renames the BaseCalamariCommandExecution table to BaseCommandExecution. It creates the new
 * table, copies the rows over, drops the old table and then repoints ActionExecutorExecution. In
 * that table, CalamariCommandExecutionId becomes CommandExecutionId, its index is renamed, and a
 * new foreign key targets the new table. Order matters throughout: the copy must precede the drop,
 * the old foreign key must go before its table, and the new foreign key comes last, after every
 * referenced row exists.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0628RenamingCalamariExecutionCommand : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Step 1: Create new table
            commandExecutor.ExecuteNonQuery("""
                                            CREATE TABLE [Executions].[BaseCommandExecution] (
                                            [Id] uniqueidentifier NOT NULL,
                                            [DataVersion] rowversion NOT NULL,
                                            [Discriminator] nvarchar(34) NOT NULL,
                                            [ProcessExecutionId] nvarchar(450) NOT NULL,
                                            [CalamariExecutionId] nvarchar(450) NULL,
                                            [IsCompleted] bit NOT NULL,
                                            CONSTRAINT [PK_BaseCommandExecution] PRIMARY KEY ([Id]),
                                            CONSTRAINT [FK_BaseCommandExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id])
                                            );
                                            """);

            // Step 2: Copy data from the old table to the new table
            commandExecutor.ExecuteNonQuery("""
                                            INSERT INTO [Executions].[BaseCommandExecution]
                                                ([Id]
                                                ,[Discriminator]
                                                ,[ProcessExecutionId]
                                                ,[CalamariExecutionId]
                                                ,[IsCompleted])
                                            SELECT 
                                                [Id]
                                                ,[Discriminator]
                                                ,[ProcessExecutionId]
                                                ,[CalamariExecutionId]
                                                ,[IsCompleted]
                                            FROM [Executions].[BaseCalamariCommandExecution]
                                            """);

            // Step 3: Drop the foreign key constraint to the old table
            commandExecutor.ExecuteNonQuery("""
                                             ALTER TABLE [Executions].[ActionExecutorExecution] DROP CONSTRAINT [FK_ActionExecutorExecution_BaseCalamariCommandExecution_CalamariCommandExecutionId];
                                             """);

            // Step 4: Remove old table
            commandExecutor.ExecuteNonQuery("""
                                             DROP TABLE [Executions].[BaseCalamariCommandExecution];
                                             """);

            // sp_rename keeps the column's data, so existing ids carry over. The name is qualified
            // with schema and table so that the right column is found.
            commandExecutor.ExecuteNonQuery("""
                                             EXEC sp_rename N'[Executions].[ActionExecutorExecution].[CalamariCommandExecutionId]', N'CommandExecutionId', N'COLUMN';
                                             """);

            // With the INDEX type, the index is named as table.index, and only the index name
            // changes.
            commandExecutor.ExecuteNonQuery("""
                                             EXEC sp_rename N'[Executions].[ActionExecutorExecution].[IX_ActionExecutorExecution_CalamariCommandExecutionId]', N'IX_ActionExecutorExecution_CommandExecutionId', N'INDEX';
                                             """);

            // Step 5: Create necessary indexes
            commandExecutor.ExecuteNonQuery("""
                                             CREATE INDEX [IX_BaseCommandExecution_CalamariExecutionId] ON [Executions].[BaseCommandExecution] ([CalamariExecutionId]);
                                             """);

            commandExecutor.ExecuteNonQuery("""
                                             CREATE INDEX [IX_BaseCommandExecution_ProcessExecutionId] ON [Executions].[BaseCommandExecution] ([ProcessExecutionId]);
                                             """);

            // Added last, and checked against existing data by default. Every non-null
            // CommandExecutionId must equal an Id copied in step 2, otherwise creating the
            // constraint fails.
            commandExecutor.ExecuteNonQuery("""
                                             ALTER TABLE [Executions].[ActionExecutorExecution] ADD CONSTRAINT [FK_ActionExecutorExecution_BaseCommandExecution_CommandExecutionId] FOREIGN KEY ([CommandExecutionId]) REFERENCES [Executions].[BaseCommandExecution] ([Id]);
                                             """);
        }
    }
}
