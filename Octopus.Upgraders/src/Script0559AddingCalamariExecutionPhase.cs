/*
 * Cancels unfinished V2Resilient tasks, empties the NSB tables and the Executions tables, then
 * reshapes several Executions columns, with export sets left alone. UpgradeSql runs in a fixed
 * order: task update, NSB deletes, one batch of Executions deletes, then column changes. Clearing
 * the rows first means the later changes meet empty tables. Nothing then blocks a column from
 * becoming NOT NULL, and no existing value needs converting. Each changed column first loses any
 * default constraint, found by name in the system catalog. The script also adds the
 * CalamariExecutionPhase column to ScriptExecution.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0559AddingCalamariExecutionPhase : UpgradeScript
    {
        /// <summary>
        /// No-op: exported data is not touched by this upgrade.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only tasks in Executing, Cancelling, Queued or New on the V2Resilient pipeline
            // become Canceled. Finished tasks and tasks on other pipelines keep their state.
            var updateServerTasks = @"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
";
            commandExecutor.ExecuteNonQuery(updateServerTasks);

            // Unlike the sibling script that adds the Tentacle abandoned concept, this one clears
            // the NSB tables before the Executions tables. Each DELETE is unfiltered and removes
            // every row.
            var clearInFlightMessages = @"DELETE FROM [NSB].[ExecutionsEndpoint]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessages);

            var clearInFlightMessagesDelayed = @"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesDelayed);

            var clearInFlightMessagesCoreEndpoint = @"DELETE FROM [NSB].[CoreEndpoint]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesCoreEndpoint);

            var clearInFlightMessagesCoreEndpointDelayed = @"DELETE FROM [NSB].[CoreEndpoint.Delayed]";
            commandExecutor.ExecuteNonQuery(clearInFlightMessagesCoreEndpointDelayed);

            var clearSubscriptionRoutingTable = @"DELETE FROM [NSB].[SubscriptionRouting]";
            commandExecutor.ExecuteNonQuery(clearSubscriptionRoutingTable);

            // All the deletes go in one command text as a single batch. T-SQL splits the
            // newline-separated statements without semicolons. The tables and their order match
            // the separate DELETE calls in the sibling script.
            var clearV2Executions = @"DELETE FROM [Executions].[TaskLogState]
DELETE FROM [Executions].[StepsExecutionParallelSlot]
DELETE FROM [Executions].[ServiceMessageProperty]
DELETE FROM [Executions].[RetentionParallelSlot]
DELETE FROM [Executions].[MachineExecutionParallelSlot]
DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]
DELETE FROM [Executions].[ActionExecution]
DELETE FROM [Executions].[AcquisitionTaskPlanExecution]
DELETE FROM [Executions].[WriteEventArgs]
DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]
DELETE FROM [Executions].[ServiceMessage]
DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]
DELETE FROM [Executions].[ProcessExecutions]
DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]
DELETE FROM [Executions].[PlannedExecution<MachineRetentionExecution>]
DELETE FROM [Executions].[PlannedExecution<MachineExecution>]
DELETE FROM [Executions].[StepExecutionBase]
DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]
DELETE FROM [Executions].[ScriptExecution]
DELETE FROM [Executions].[MachineRetentionExecution]
DELETE FROM [Executions].[MachineExecution]
DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]
DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]
DELETE FROM [Executions].[ScriptOutputFilterState]
DELETE FROM [Executions].[BaseDispatcherExecution]
DELETE FROM [Executions].[ServerActionHandlerExecution]
DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]
DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]
DELETE FROM [Executions].[BaseWorkerReleasingExecution]
DELETE FROM [Executions].[BaseWorkerLeasingExecution]
DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]
DELETE FROM [Executions].[RetentionPolicyExecution]
DELETE FROM [Executions].[HealthCheckExecution]
DELETE FROM [Executions].[BaseInterruptionExecution]
DELETE FROM [Executions].[ActionRetryExecution]
DELETE FROM [Executions].[ActionExecutorExecution]
DELETE FROM [Executions].[BaseScriptOutputActionExecution]
DELETE FROM [Executions].[BaseCalamariCommandExecution]
DELETE FROM [Executions].[CalamariExecution]
DELETE FROM [Executions].[KnownExecutionError]
DELETE FROM [Executions].[ParallelRetentionExecution]
DELETE FROM [Executions].[ParallelMachineExecution]
DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]";
            // The column changes below depend on this running first. An ALTER COLUMN to NOT NULL
            // fails if any row holds NULL, and an ADD of a NOT NULL column has to fill every
            // existing row.
            commandExecutor.ExecuteNonQuery(clearV2Executions);

            // SQL Server will not alter a column while a default constraint is bound to it. The
            // generated constraint name is therefore found in sys.default_constraints and dropped
            // first. The default is not recreated, so Category ends as nvarchar(max) NOT NULL with
            // no default.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[WriteEventArgs]') AND [c].[name] = N'Category');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[WriteEventArgs] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[WriteEventArgs] ALTER COLUMN [Category] nvarchar(max) NOT NULL;");
            // CurrentPhase becomes nullable, so rows written after this upgrade may leave it NULL.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'CurrentPhase');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [CurrentPhase] nvarchar(max) NULL;");
            // ScriptOutputFilterState changes in pairs. Each *_State column (Output, Error, Debug)
            // becomes nvarchar(max) NOT NULL, and its matching Output, Error or Debug column
            // becomes nvarchar(max) NULL.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'OutputState_State');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [OutputState_State] nvarchar(max) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Output');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Output] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'ErrorState_State');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [ErrorState_State] nvarchar(max) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Error');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Error] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'DebugState_State');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [DebugState_State] nvarchar(max) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptOutputFilterState]') AND [c].[name] = N'Debug');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptOutputFilterState] DROP CONSTRAINT [' + @var7 + '];');
ALTER TABLE [Executions].[ScriptOutputFilterState] ALTER COLUMN [Debug] nvarchar(max) NULL;");
            // The default constraint gets a fixed name here rather than a generated one. An INSERT
            // that omits CalamariExecutionPhase stores an empty string instead of failing the NOT
            // NULL rule.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD [CalamariExecutionPhase] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_CalamariExecutionPhase DEFAULT N'';");
            // OnTaskFailure gets the same drop-default-then-alter treatment on
            // ParallelRetentionExecution, ParallelMachineExecution and
            // CurrentlyExecutingStepsExecution. In each table it ends as nvarchar(max) NOT NULL.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var8 sysname;
SELECT @var8 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelRetentionExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelRetentionExecution] DROP CONSTRAINT [' + @var8 + '];');
ALTER TABLE [Executions].[ParallelRetentionExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var9 sysname;
SELECT @var9 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ParallelMachineExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ParallelMachineExecution] DROP CONSTRAINT [' + @var9 + '];');
ALTER TABLE [Executions].[ParallelMachineExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;");
            // RetentionPeriodUnit follows the same pattern and becomes a NOT NULL nvarchar(max)
            // with no default.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var10 sysname;
SELECT @var10 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineRetentionExecution]') AND [c].[name] = N'RetentionPeriodUnit');
IF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [' + @var10 + '];');
ALTER TABLE [Executions].[MachineRetentionExecution] ALTER COLUMN [RetentionPeriodUnit] nvarchar(max) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var11 sysname;
SELECT @var11 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CurrentlyExecutingStepsExecution]') AND [c].[name] = N'OnTaskFailure');
IF @var11 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] DROP CONSTRAINT [' + @var11 + '];');
ALTER TABLE [Executions].[CurrentlyExecutingStepsExecution] ALTER COLUMN [OnTaskFailure] nvarchar(max) NOT NULL;");
        }
    }
}
