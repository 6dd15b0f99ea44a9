/*
 * Extends retry state in the Executions schema with a required specification column and an
 * optional link to a new delay table. The delay table is created before the foreign key that
 * points at it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0561AddDelayExecutionAndActionExecutorExecutionState : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Empty default required to work with EntityFramework.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD [ActionExecutorExecutionSpecification] nvarchar(max) NOT NULL CONSTRAINT DF_ActionRetryExecution_ActionExecutorExecutionSpecification DEFAULT N'';");
        // The column is nullable, so existing retry rows get NULL and need no backfill.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD [DelayExecutionId] uniqueidentifier NULL;");
        
        // BaseDelayExecution keeps several kinds of row in one table, told apart by Discriminator
        // (at most 34 characters), as EntityFramework does for derived types. DataVersion is a
        // rowversion, which SQL Server fills and changes on every update.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[BaseDelayExecution] (\n    [Id] uniqueidentifier NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    [Discriminator] nvarchar(34) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    CONSTRAINT [PK_BaseDelayExecution] PRIMARY KEY ([Id])\n);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ActionRetryExecution_DelayExecutionId] ON [Executions].[ActionRetryExecution] ([DelayExecutionId]);");
        // The foreign key is added only after both the target table and the index exist. A NULL
        // DelayExecutionId passes the check.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionRetryExecution] ADD CONSTRAINT [FK_ActionRetryExecution_BaseDelayExecution_DelayExecutionId] FOREIGN KEY ([DelayExecutionId]) REFERENCES [Executions].[BaseDelayExecution] ([Id]);");
    }
}
