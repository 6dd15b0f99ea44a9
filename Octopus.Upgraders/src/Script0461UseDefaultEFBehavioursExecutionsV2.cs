/*
 * Renames Executions.DeploymentExecution to DeploymentExecutions and folds the
 * ExecutionTargetDetails table into six ExecutionTargetDetails_ columns on CalamariExecution. The
 * foreign key and primary key are dropped before the rename and recreated afterwards under names
 * that match the new table. The old details table is dropped only after its data has been copied.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0461UseDefaultEFBehavioursExecutionsV2 : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The foreign key must go first because SQL Server will not drop a primary key that a
        // foreign key still references.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_DeploymentExecution_DeploymentExecutionId];
                ");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[DeploymentExecution] DROP CONSTRAINT [PK_DeploymentExecution];
                ");
        // sp_rename changes only the table name, not constraint names, which is why the primary
        // key was dropped and is added back later as PK_DeploymentExecutions.
        commandExecutor.ExecuteNonQuery(@"
                EXEC sp_rename N'[Executions].[DeploymentExecution]', N'DeploymentExecutions';
                ");
        // Each column is added in its own command, so it exists before the UPDATE below is
        // compiled; all are nullable, so existing rows start with NULL.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_Architecture] nvarchar(max) NULL;
                ");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_BootstrapperName] nvarchar(max) NULL;
                ");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemMajorVersion] int NULL;
                ");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemMinorVersion] int NULL;");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_OperatingSystemName] nvarchar(max) NULL;
                ");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD [ExecutionTargetDetails_SupportsSetSid] bit NULL;
                ");
        // The inner join copies values only into Calamari rows that have a details row with a
        // matching CalamariExecutionId; all other rows keep NULL in all six columns.
        commandExecutor.ExecuteNonQuery(@"
                UPDATE [Executions].[CalamariExecution]
                SET [ExecutionTargetDetails_Architecture] = [ETD].[Architecture],
                    [ExecutionTargetDetails_BootstrapperName] = [ETD].[BootstrapperName],
                    [ExecutionTargetDetails_OperatingSystemMajorVersion] = [ETD].[OperatingSystemMajorVersion],
                    [ExecutionTargetDetails_OperatingSystemMinorVersion] = [ETD].[OperatingSystemMinorVersion],
                    [ExecutionTargetDetails_OperatingSystemName] = [ETD].[OperatingSystemName],
                    [ExecutionTargetDetails_SupportsSetSid] = [ETD].[SupportsSetSid]
                FROM [Executions].[CalamariExecution] AS [CE] INNER JOIN [Executions].[ExecutionTargetDetails] AS [ETD] 
                ON [CE].[Id] = [ETD].[CalamariExecutionId];
                ");
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[DeploymentExecutions] ADD CONSTRAINT [PK_DeploymentExecutions] PRIMARY KEY ([Id]);
                ");
        // Recreated against the renamed table with ON DELETE CASCADE, so deleting a deployment
        // execution deletes its Calamari rows.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE;
                ");
        commandExecutor.ExecuteNonQuery(@"
                DROP TABLE [Executions].[ExecutionTargetDetails];
                ");
    }
}
