/*
 * Creates dbo.KubernetesExecutionSensitiveValues, which holds SensitiveValues text per space,
 * execution type, and deployment or runbook run. Both parent keys are nullable and cascade on
 * delete, so removing a Deployment or RunbookRun row removes its rows here. The unique constraint
 * and the indexes are added in later batches, once the table exists. UpgradeExportSet does
 * nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0523AddKubernetesExecutionSensitiveValues : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
        CREATE TABLE [dbo].[KubernetesExecutionSensitiveValues] (
        [Id] nvarchar(50) NOT NULL CONSTRAINT [PK_KubernetesExecutionSensitiveValues_Id] PRIMARY KEY CLUSTERED,
        [SpaceId] nvarchar(50) NOT NULL,
        [ExecutionType] NVARCHAR(50) NOT NULL,
        [SensitiveValues] nvarchar(max) NOT NULL,
        [DeploymentId] NVARCHAR(50) NULL,
        [RunbookRunId] NVARCHAR(50) NULL,
        CONSTRAINT [FK_KubernetesExecutionSensitiveValues_DeploymentId]
                                                                FOREIGN KEY ([DeploymentId]) REFERENCES [dbo].[Deployment]([Id]) ON DELETE CASCADE,
        CONSTRAINT [FK_KubernetesExecutionSensitiveValues_RunbookRunId]
                                                                FOREIGN KEY ([RunbookRunId]) REFERENCES [dbo].[RunbookRun]([Id]) ON DELETE CASCADE
        )
        """);

        // SQL Server UNIQUE constraints treat NULLs as equal. So when RunbookRunId is NULL, two
        // rows with the same space, execution type and deployment clash.
        commandExecutor.ExecuteNonQuery("""
        ALTER TABLE [dbo].[KubernetesExecutionSensitiveValues]
        ADD CONSTRAINT
            [UQ_KubernetesExecutionSensitiveValuesUniqueExecution] UNIQUE ([SpaceId], [ExecutionType], [DeploymentId], [RunbookRunId])
        """);

        // Indexes the foreign key columns that cascade deletes from Deployment and RunbookRun must
        // look up.
        commandExecutor.ExecuteNonQuery("""
        CREATE NONCLUSTERED INDEX [IX_KubernetesExecutionSensitiveValues_DeploymentId] ON [dbo].[KubernetesExecutionSensitiveValues] ([DeploymentId])
        """);

        commandExecutor.ExecuteNonQuery("""
        CREATE NONCLUSTERED INDEX [IX_KubernetesExecutionSensitiveValues_RunbookRunId] ON [dbo].[KubernetesExecutionSensitiveValues] ([RunbookRunId])
        """);
    }
}
