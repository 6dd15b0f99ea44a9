/*
 * Prepares the server action handler execution table to reference two new child-deployment
 * execution tables, and leaves export sets unchanged. The discriminator column is first fixed to
 * nvarchar(55) NOT NULL. Three nullable guid columns are added, then the two tables are created.
 * Indexes follow, and the foreign keys come last because each one needs both its column and its
 * target table to exist.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0631AddDeployReleaseExecutionTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Any default constraint on Discriminator is dropped first, because SQL Server will not
        // alter a column bound to a default. The ALTER fails if a row holds NULL there or a value
        // longer than 55 characters.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ServerActionHandlerExecution]') AND [c].[name] = N'Discriminator');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[ServerActionHandlerExecution] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;");
        // The column is nullable, so existing handler rows need no value; only rows of the new
        // handler kinds are expected to fill it.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [CreateChildDeploymentExecutionId] uniqueidentifier NULL;");
        // ExternalId gets neither an index nor a foreign key in this script.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [ExternalId] uniqueidentifier NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD [WaitForChildDeploymentExecutionId] uniqueidentifier NULL;");
        // DataVersion is a rowversion, which SQL Server sets itself on every insert and update.
        // ShouldDeploy allows NULL, unlike ShouldWait and IsCompleted.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[BaseCreateChildDeploymentExecution] (\n    [Id] uniqueidentifier NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    [ShouldDeploy] bit NULL,\n    [ShouldWait] bit NOT NULL,\n    [ChildServerTaskId] nvarchar(max) NULL,\n    [DeploymentId] nvarchar(max) NULL,\n    [ReleaseDescription] nvarchar(max) NULL,\n    [ChildDeploymentWebUrl] nvarchar(max) NULL,\n    [Discriminator] nvarchar(55) NOT NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    CONSTRAINT [PK_BaseCreateChildDeploymentExecution] PRIMARY KEY ([Id])\n);");
        // This table's key is a uniqueidentifier, matching the uniqueidentifier column that will
        // reference it.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [Executions].[BaseWaitForChildDeploymentExecution] (\n    [Id] uniqueidentifier NOT NULL,\n    [DataVersion] rowversion NOT NULL,\n    [DeploymentOutcome] nvarchar(max) NULL,\n    [Discriminator] nvarchar(55) NOT NULL,\n    [ProcessExecutionId] nvarchar(450) NOT NULL,\n    [IsCompleted] bit NOT NULL,\n    CONSTRAINT [PK_BaseWaitForChildDeploymentExecution] PRIMARY KEY ([Id])\n);");
        // SQL Server does not index foreign key columns on its own. These two indexes back the
        // keys added below, both for joins and for the checks run when a referenced row is
        // deleted.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ServerActionHandlerExecution_CreateChildDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([CreateChildDeploymentExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_ServerActionHandlerExecution_WaitForChildDeploymentExecutionId] ON [Executions].[ServerActionHandlerExecution] ([WaitForChildDeploymentExecutionId]);");
        // Rows in both new tables are looked up by ProcessExecutionId, so each table gets an index
        // on it.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseCreateChildDeploymentExecution_ProcessExecutionId] ON [Executions].[BaseCreateChildDeploymentExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_BaseWaitForChildDeploymentExecution_ProcessExecutionId] ON [Executions].[BaseWaitForChildDeploymentExecution] ([ProcessExecutionId]);");
        // Both foreign keys use the default no-action rule. A child-deployment row therefore
        // cannot be deleted while a handler row still points at it.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseCreateChildDeploymentExecution_CreateChildDeploymentExecutionId] FOREIGN KEY ([CreateChildDeploymentExecutionId]) REFERENCES [Executions].[BaseCreateChildDeploymentExecution] ([Id]);");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ServerActionHandlerExecution] ADD CONSTRAINT [FK_ServerActionHandlerExecution_BaseWaitForChildDeploymentExecution_WaitForChildDeploymentExecutionId] FOREIGN KEY ([WaitForChildDeploymentExecutionId]) REFERENCES [Executions].[BaseWaitForChildDeploymentExecution] ([Id]);");
    }
}
