/*
 * Extends [Executions].[BaseCommandExecution] with a nullable binary command column and a nullable
 * link to [Executions].[ScriptExecution]. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0630AddingRawShellCommandExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both new columns are nullable, so the ALTERs succeed on a table that already has rows.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCommandExecution] ADD [Command] varbinary(max) NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCommandExecution] ADD [ScriptExecutionId] nvarchar(450) NULL;");
        // The lookup index is created before the foreign key, so queries and referential checks on
        // this column already have an index once the key is in place.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseCommandExecution_ScriptExecutionId] ON [Executions].[BaseCommandExecution] ([ScriptExecutionId]);");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[BaseCommandExecution] ADD CONSTRAINT [FK_BaseCommandExecution_ScriptExecution_ScriptExecutionId] FOREIGN KEY ([ScriptExecutionId]) REFERENCES [Executions].[ScriptExecution] ([Id]);");
    }
}
