/*
 * Moves the OctoParallel data of StepExecutionBase into a new
 * ApplyRetentionStepExecution_OctoParallel column, then creates the
 * CollectOfflineDropAsArtifactExecution table and its indexes. The column must be added before the
 * UPDATE that fills it. Export sets are untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0703AddingOfflineDropArtifactCollection : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing to do
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The UPDATE that follows has no WHERE clause. It copies every row's OctoParallel value
        // and clears it in the same statement, which works because SET expressions read the values
        // from before the update.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[StepExecutionBase] ADD [ApplyRetentionStepExecution_OctoParallel] varbinary(max) NULL;");

        // move the retention `OctoParallel` data to a different column
        commandExecutor.ExecuteNonQuery(
            "UPDATE [Executions].[StepExecutionBase] SET [ApplyRetentionStepExecution_OctoParallel] = [OctoParallel], [OctoParallel] = NULL");

        // DataVersion is a rowversion the server stamps on each write. IsCompleted is NOT NULL
        // with no default, so every insert must set it. The link to the step execution is a
        // nullable foreign key.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [Executions].[CollectOfflineDropAsArtifactExecution] (
    [Id] nvarchar(450) NOT NULL,
    [CorrelationId] nvarchar(max) NOT NULL,
    [StagingDirectory] nvarchar(max) NOT NULL,
    [ArtifactName] nvarchar(max) NOT NULL,
    [DeploymentTargetId] nvarchar(max) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CollectOfflineDropsAsArtifactStepExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_CollectOfflineDropAsArtifactExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_CollectOfflineDropAsArtifactExecution_StepExecutionBase_CollectOfflineDropsAsArtifactStepExecutionId] FOREIGN KEY ([CollectOfflineDropsAsArtifactStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id])
);");

        // Both indexed columns are nvarchar(450); the nvarchar(max) columns above could not be
        // indexed.
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_CollectOfflineDropAsArtifactExecution_CollectOfflineDropsAsArtifactStepExecutionId] ON [Executions].[CollectOfflineDropAsArtifactExecution] ([CollectOfflineDropsAsArtifactStepExecutionId]);");
        commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_CollectOfflineDropAsArtifactExecution_ProcessExecutionId] ON [Executions].[CollectOfflineDropAsArtifactExecution] ([ProcessExecutionId]);");
    }
}
