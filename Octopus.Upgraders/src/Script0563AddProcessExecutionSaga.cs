/*
 * Cancels the server tasks that are still active on the V2Resilient pipeline. It then empties the
 * NSB queue tables and every listed table in the Executions schema. Last, it creates the saga
 * table and its unique index on the correlation column. The export set is left unchanged, and each
 * SQL statement is sent as its own command in the order written. The table must exist before the
 * index can be built, and the deletes run before either.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0563AddProcessExecutionSaga : UpgradeScript
{
    const string SchemaName = "NSB";
    const string Endpoint = "ExecutionsEndpoint";
    const string SagaName = "ProcessExecutionSaga";
    const string IndexFieldName = "ProcessExecutionId";

    /// <summary>
    /// Resolves to NSB.[ExecutionsEndpoint_ProcessExecutionSaga], the same name written out
    /// literally in CreateTableSql. CreateIndex uses this constant while the CREATE TABLE text does
    /// not, so changing Endpoint or SagaName would point the index at a different table than the
    /// one created.
    /// </summary>
    const string TableName = $"NSB.[{Endpoint}_{SagaName}]";

    /// <summary>
    /// Correlation_ProcessExecutionId is the only nullable column. The primary key on Id is given
    /// the fixed constraint name PK_Id.
    /// </summary>
    const string CreateTableSql = @"create table NSB.[ExecutionsEndpoint_ProcessExecutionSaga](
            Id uniqueidentifier not null,
            Metadata nvarchar(max) not null,
            Data nvarchar(max) not null,
            PersistenceVersion varchar(23) not null,
            SagaTypeVersion varchar(23) not null,
            Concurrency int not null,
            Correlation_ProcessExecutionId nvarchar(50),
            CONSTRAINT [PK_Id] PRIMARY KEY ([Id])
        )";

    /// <summary>
    /// With the constants above this becomes
    /// IX_NSB_ExecutionsEndpoint_ProcessExecutionSaga_Correlation_ProcessExecutionId.
    /// </summary>
    const string IndexName = $"IX_{SchemaName}_{Endpoint}_{SagaName}_Correlation_{IndexFieldName}";

    /// <summary>
    /// The index key is Correlation_ProcessExecutionId, and every other column is included so a
    /// lookup by correlation needs no trip back to the table. Because the index is unique and SQL
    /// Server treats NULLs as equal here, only one row may hold a NULL correlation value.
    /// </summary>
    const string CreateIndex = $"""
                                create unique index {IndexName}
                                on {TableName} (Correlation_{IndexFieldName})
                                include ([Id]
                                ,[Metadata]
                                ,[Data]
                                ,[PersistenceVersion]
                                ,[SagaTypeVersion]
                                ,[Concurrency]);
                                """;

    /// <summary>
    /// No export set changes are needed for this schema step.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Moves tasks in Executing, Cancelling, Queued or New to Canceled, but only where
        // ExecutionPipeline is V2Resilient. Tasks on other pipelines and tasks already in a
        // finished state are untouched. This runs before the deletes so that no task is left
        // looking active once its execution rows are gone.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // Empties the main and .Delayed tables for both endpoints, plus SubscriptionRouting.
        // Pending messages would otherwise refer to executions removed below.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        
        // Each DELETE has no WHERE clause, so every row goes but the table itself stays. Since
        // each statement is a separate call, the tables are emptied in exactly the order listed.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");

        // The CREATE TABLE has no existence check, so this step fails if the table is already
        // present.
        commandExecutor.ExecuteNonQuery(CreateTableSql);
        // This must follow the table creation, because the index is built on that table.
        commandExecutor.ExecuteNonQuery(CreateIndex);
    }
}
