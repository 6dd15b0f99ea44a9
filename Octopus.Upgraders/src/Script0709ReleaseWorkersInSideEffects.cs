/*
 * Adds four tables under the Executions schema, plus their indexes, to the SQL database, then
 * empties NSB.SubscriptionRouting; export sets are left as they are. Each statement goes
 * separately through commandExecutor.ExecuteNonQuery, and the order matters.
 * ReleasePackageWorkersExecution is created first because the three tables after it hold foreign
 * keys to it, and every index is created only after its table exists.
 * FinalizeProcessExecutionInvocationExecution also references the Executions.KnownExecutionError
 * and Executions.ProcessExecutions tables, so its CREATE fails unless they already exist.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0709ReleaseWorkersInSideEffects : UpgradeScript
{
    /// <summary>
    /// Empty override: this upgrade changes only the database schema and data, so export sets pass
    /// through untouched.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This is the parent table for the three created below. Ids are nvarchar(450) so that, at
        // 2 bytes a character, the key stays within the 900-byte index key limit of SQL Server.
        // DataVersion is a rowversion, which the server rewrites on every update of the row.
        commandExecutor.ExecuteNonQuery(
            @"CREATE TABLE [Executions].[ReleasePackageWorkersExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [TaskLogCorrelationId] nvarchar(max) NOT NULL,
    [ReleasePackageLocksOnWorkersOctoParallel] varbinary(max) NULL,
    [DischargePackageWorkersOctoParallel] varbinary(max) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ReleasePackageWorkersExecution] PRIMARY KEY ([Id])
);");

        // ReleasePackageWorkersExecutionId is nullable, so a discharge row may exist without a
        // parent; when it is set, it must match an existing ReleasePackageWorkersExecution Id.
        // Succeeded allows NULL as well as 0 and 1.
        commandExecutor.ExecuteNonQuery(
            @"CREATE TABLE [Executions].[DischargePackageWorkerExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [LeasePoolId] nvarchar(max) NOT NULL,
    [LeaseId] nvarchar(max) NOT NULL,
    [WorkerId] nvarchar(max) NOT NULL,
    [Succeeded] bit NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_DischargePackageWorkerExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_DischargePackageWorkerExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);");

        // This table has three foreign keys. ErrorId may be NULL, but ProcessExecutionId is NOT
        // NULL and must always name an existing process execution row.
        commandExecutor.ExecuteNonQuery(
            @"CREATE TABLE [Executions].[FinalizeProcessExecutionInvocationExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [CompletionType] nvarchar(max) NOT NULL,
    [ErrorId] uniqueidentifier NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_FinalizeProcessExecutionInvocationExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_ProcessExecutions_ProcessExecutionId] FOREIGN KEY ([ProcessExecutionId]) REFERENCES [Executions].[ProcessExecutions] ([Id]),
    CONSTRAINT [FK_FinalizeProcessExecutionInvocationExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);");

        commandExecutor.ExecuteNonQuery(
            @"CREATE TABLE [Executions].[ReleasePackageLocksOnPackageWorkerExecution] (
    [Id] nvarchar(450) NOT NULL,
    [DataVersion] rowversion NOT NULL,
    [OctoParallelCorrelationId] nvarchar(max) NOT NULL,
    [WorkerId] nvarchar(max) NOT NULL,
    [Succeeded] bit NULL,
    [ProcessExecutionId] nvarchar(450) NOT NULL,
    [ReleasePackageWorkersExecutionId] nvarchar(450) NULL,
    [IsCompleted] bit NOT NULL,
    CONSTRAINT [PK_ReleasePackageLocksOnPackageWorkerExecution] PRIMARY KEY ([Id]),
    CONSTRAINT [FK_ReleasePackageLocksOnPackageWorkerExecution_ReleasePackageWorkersExecution_ReleasePackageWorkersExecutionId] FOREIGN KEY ([ReleasePackageWorkersExecutionId]) REFERENCES [Executions].[ReleasePackageWorkersExecution] ([Id])
);");


        // These indexes cover the ProcessExecutionId and foreign-key columns, because SQL Server
        // does not index a column just because a foreign key is declared on it.
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_DischargePackageWorkerExecution_ProcessExecutionId] ON [Executions].[DischargePackageWorkerExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_DischargePackageWorkerExecution_ReleasePackageWorkersExecutionId] ON [Executions].[DischargePackageWorkerExecution] ([ReleasePackageWorkersExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ErrorId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ErrorId]);");
        // The index is unique, so at most one finalize row may exist per ProcessExecutionId;
        // inserting a second row for the same process execution fails.
        commandExecutor.ExecuteNonQuery(
            @"CREATE UNIQUE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ProcessExecutionId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_FinalizeProcessExecutionInvocationExecution_ReleasePackageWorkersExecutionId] ON [Executions].[FinalizeProcessExecutionInvocationExecution] ([ReleasePackageWorkersExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_ReleasePackageLocksOnPackageWorkerExecution_ProcessExecutionId] ON [Executions].[ReleasePackageLocksOnPackageWorkerExecution] ([ProcessExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_ReleasePackageLocksOnPackageWorkerExecution_ReleasePackageWorkersExecutionId] ON [Executions].[ReleasePackageLocksOnPackageWorkerExecution] ([ReleasePackageWorkersExecutionId]);");
        commandExecutor.ExecuteNonQuery(
            @"CREATE INDEX [IX_ReleasePackageWorkersExecution_ProcessExecutionId] ON [Executions].[ReleasePackageWorkersExecution] ([ProcessExecutionId]);");
        // There is no WHERE clause, so every row of NSB.SubscriptionRouting is removed, after all
        // the table and index changes above have run.
        commandExecutor.ExecuteNonQuery(
            @"DELETE FROM NSB.SubscriptionRouting");
    }
}
