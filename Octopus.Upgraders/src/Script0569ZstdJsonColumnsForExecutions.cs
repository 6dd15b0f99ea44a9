/*
 * Upgrades the database so that execution state is stored in binary columns. It marks V2Resilient
 * tasks still in New, Queued, Executing or Cancelling as Canceled, empties the listed NSB message
 * tables and Executions tables, and then drops and re-adds nineteen serialized-state columns
 * across ten Executions tables as varbinary(max). The export-set hook changes nothing. The order
 * matters: tasks are canceled before their execution rows disappear, and the tables are emptied
 * before the column rebuild. That is needed because several columns come back as NOT NULL with no
 * default at the moment they are added, which SQL Server only allows on an empty table.
 */
using System.Diagnostics.CodeAnalysis;
using DbUp;
using DbUp.Engine.Output;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Overrides both hooks of UpgradeScript, but only UpgradeSql changes anything.
/// </summary>
public class Script0569ZstdJsonColumnsForExecutions : UpgradeScript
{
    /// <summary>
    /// Left empty, so exported data passes through this script untouched and only the database is
    /// altered.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Issues each statement as its own ExecuteNonQuery call, in the order written. The cancel,
    /// then the deletes, then the column rebuild depend on that order, so any new statement that
    /// relies on empty tables belongs after the deletes.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Runs before the deletes below, which remove the execution state behind these tasks. For
        // example, a Queued task whose ExecutionPipeline is V2Resilient becomes Canceled. An
        // Executing task on any other pipeline stays Executing, and so does a V2Resilient task
        // already in any state outside the four listed. The T-SQL UPDATE ... FROM form with alias
        // s touches only dbo.ServerTask.
        commandExecutor.ExecuteNonQuery(@"UPDATE s 
SET s.State = 'Canceled'
FROM dbo.ServerTask s
WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'
");

        // Wipe all current live executions, the new columns are written using ZSTD compression which are not backwards compatible
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint]");
        // Each endpoint table is emptied together with its .Delayed counterpart, so rows in
        // neither table of the pair survive.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        // The AtMostOnce and LowDbUsage endpoints are cleared in the same way, base table first
        // and .Delayed table second.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[AtMostOnceExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[LowDbUsageExecutionsEndpoint.Delayed]");
        // SubscriptionRouting and the saga table on the next line are not endpoint pairs, but they
        // are emptied in the same pass. After it, every NSB table named here has no rows.
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[SubscriptionRouting]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga]");

        // Every row of each Executions table is removed by an unfiltered DELETE. If any of these
        // tables reference one another through foreign keys, a DELETE fails while rows pointing at
        // it remain. The listed order must therefore be kept when tables are added or moved.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TaskLogState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepsExecutionParallelSlot]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessageProperty]");
        // MachineRetentionExecution must be empty before the batch below re-adds
        // RetentionPolicySets as NOT NULL. Its DEFAULT (0x) is attached only in a later statement,
        // so on a table with rows the ADD would fail.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecutionParallelSlot]");
        // The square brackets let the angle brackets stand as part of a single identifier. The
        // same holds for every other name with <...> in this list.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[DeferredActionArgs<WriteEventArgs>]");
        // DeploymentTargetOnBehalfOf is rebuilt below as a nullable column, so the ADD would
        // succeed even on a table with rows. In that case the existing rows would be left with
        // NULL in that column.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecution]");
        // AcquisitionTaskPlanExecution is emptied here because AcquisitionTaskPlan is re-added
        // below as NOT NULL varbinary(max). Its DEFAULT (0x) is attached only by a later
        // statement.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[AcquisitionTaskPlanExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[WriteEventArgs]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServiceMessage]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveValueMaskerState<WriteEventArgs>]");
        // Four ProcessExecutions columns are rebuilt below. WorkerPools, Tags and Plan come back
        // as NOT NULL with a default of 0x, and WorkerLeases comes back as nullable. The three NOT
        // NULL adds depend on this table being empty.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ProcessExecutions]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<StepExecutionBase>]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[PlannedExecution<MachineExecution>]");
        // StepExecutionBase gets PlannedStep re-added below as NOT NULL, and OctoParallel and
        // DependenciesRequiredByActionBeforeLeasing as nullable. Emptying the table here is what
        // lets the NOT NULL add succeed.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[StepExecutionBase]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[SensitiveDataMaskState<WriteEventArgs>]");
        // In the batch below, ScriptOutputActions, OutputVariables and CollectedArtifacts return
        // as NOT NULL and Worker returns as nullable. This table must be empty by then.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[MachineExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForMachineRetentionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ScriptOutputFilterState]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[RetentionPolicyExecution]");
        // TargetManifest is rebuilt below as a nullable varbinary(max) column with no default.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ServerActionHandlerExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerReleasingExecution]");
        // The Worker column of BaseWorkerLeasingExecution is rebuilt below as nullable
        // varbinary(max). ScriptExecution and CalamariExecution each get a Worker column of the
        // same shape.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseWorkerLeasingExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[HealthCheckExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseInterruptionExecution]");
        // ActionExecutorExecutionSpecification is re-added below as NOT NULL, which needs this
        // table to be empty first.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionRetryExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseDelayExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ActionExecutorExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseScriptOutputActionExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[BaseCalamariCommandExecution]");
        // In the batch below, CalamariExecutionParameters comes back as NOT NULL with DEFAULT
        // (0x), and Worker comes back as nullable.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CalamariExecution]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[KnownExecutionError]");
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[ParallelMachineExecution]");
        // This is the last delete. Each of the ten tables whose columns the next batch rebuilds
        // has already been emptied above.
        commandExecutor.ExecuteNonQuery("DELETE FROM [Executions].[CurrentlyExecutingStepsExecution]");

        // Sent as one batch, so each lookup has its own variable, @var0 to @var18, because a name
        // can be declared only once per batch. For each column, the name of its default constraint
        // is read from sys.default_constraints joined to sys.columns, since that name can differ
        // between databases. If no default exists, the variable stays NULL and the drop is
        // skipped. Otherwise EXEC drops it by name, because DROP COLUMN is refused while a default
        // is bound. The column is then re-added as varbinary(max), and only the NOT NULL ones
        // receive a named DEFAULT (0x), the empty binary value. Every column must exist
        // beforehand.
        commandExecutor.ExecuteNonQuery(@"

DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PlannedStep');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PlannedStep];
ALTER TABLE [Executions].[StepExecutionBase] ADD [PlannedStep] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD  CONSTRAINT [DF_StepExecutionBase_PlannedStep]  DEFAULT (0x) FOR [PlannedStep];

DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'OctoParallel');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [OctoParallel];
ALTER TABLE [Executions].[StepExecutionBase] ADD [OctoParallel] varbinary(max) NULL;


DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'DependenciesRequiredByActionBeforeLeasing');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [DependenciesRequiredByActionBeforeLeasing];
ALTER TABLE [Executions].[StepExecutionBase] ADD [DependenciesRequiredByActionBeforeLeasing] varbinary(max) NULL;


DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'Worker');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[ScriptExecution] ADD [Worker] varbinary(max) NULL;



DECLARE @var4 sysname;
SELECT @var4 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ScriptOutputActions');
IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var4 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [ScriptOutputActions];
ALTER TABLE [Executions].[ScriptExecution] ADD [ScriptOutputActions] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_ScriptOutputActions]  DEFAULT (0x) FOR [ScriptOutputActions];


DECLARE @var5 sysname;
SELECT @var5 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'OutputVariables');
IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var5 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [OutputVariables];
ALTER TABLE [Executions].[ScriptExecution] ADD [OutputVariables] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_OutputVariables]  DEFAULT (0x) FOR [OutputVariables];


DECLARE @var6 sysname;
SELECT @var6 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CollectedArtifacts');
IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var6 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [CollectedArtifacts];
ALTER TABLE [Executions].[ScriptExecution] ADD [CollectedArtifacts] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ScriptExecution] ADD  CONSTRAINT [DF_ScriptExecution_CollectedArtifacts]  DEFAULT (0x) FOR [CollectedArtifacts];


DECLARE @var7 sysname;
SELECT @var7 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerPools');
IF @var7 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var7 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [WorkerPools];
ALTER TABLE [Executions].[ProcessExecutions] ADD [WorkerPools] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_WorkerPools]  DEFAULT (0x) FOR [WorkerPools];

DECLARE @var8 sysname;
SELECT @var8 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'WorkerLeases');
IF @var8 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var8 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [WorkerLeases];
ALTER TABLE [Executions].[ProcessExecutions] ADD [WorkerLeases] varbinary(max) NULL;


DECLARE @var9 sysname;
SELECT @var9 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'Tags');
IF @var9 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var9 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [Tags];
ALTER TABLE [Executions].[ProcessExecutions] ADD [Tags] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_Tags]  DEFAULT (0x) FOR [Tags];


DECLARE @var10 sysname;
SELECT @var10 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ProcessExecutions]') AND [c].[name] = N'Plan');
IF @var10 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT [' + @var10 + '];');
ALTER TABLE [Executions].[ProcessExecutions] DROP COLUMN [Plan];
ALTER TABLE [Executions].[ProcessExecutions] ADD [Plan] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ProcessExecutions] ADD  CONSTRAINT [DF_ProcessExecutions_Plan]  DEFAULT (0x) FOR [Plan];


DECLARE @var11 sysname;
SELECT @var11 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineRetentionExecution]') AND [c].[name] = N'RetentionPolicySets');
IF @var11 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineRetentionExecution] DROP CONSTRAINT [' + @var11 + '];');
ALTER TABLE [Executions].[MachineRetentionExecution] DROP COLUMN [RetentionPolicySets];
ALTER TABLE [Executions].[MachineRetentionExecution] ADD [RetentionPolicySets] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[MachineRetentionExecution] ADD  CONSTRAINT [DF_MachineRetentionExecution_RetentionPolicySets]  DEFAULT (0x) FOR [RetentionPolicySets];


DECLARE @var12 sysname;
SELECT @var12 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'Worker');
IF @var12 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var12 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[CalamariExecution] ADD [Worker] varbinary(max) NULL;


DECLARE @var13 sysname;
SELECT @var13 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'CalamariExecutionParameters');
IF @var13 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var13 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [CalamariExecutionParameters];
ALTER TABLE [Executions].[CalamariExecution] ADD [CalamariExecutionParameters] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[CalamariExecution] ADD  CONSTRAINT [DF_CalamariExecution_CalamariExecutionParameters]  DEFAULT (0x) FOR [CalamariExecutionParameters];


DECLARE @var14 sysname;
SELECT @var14 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseWorkerLeasingExecution]') AND [c].[name] = N'Worker');
IF @var14 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP CONSTRAINT [' + @var14 + '];');
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] DROP COLUMN [Worker];
ALTER TABLE [Executions].[BaseWorkerLeasingExecution] ADD [Worker] varbinary(max) NULL;


DECLARE @var15 sysname;
SELECT @var15 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[BaseDispatcherExecution]') AND [c].[name] = N'TargetManifest');
IF @var15 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[BaseDispatcherExecution] DROP CONSTRAINT [' + @var15 + '];');
ALTER TABLE [Executions].[BaseDispatcherExecution] DROP COLUMN [TargetManifest];
ALTER TABLE [Executions].[BaseDispatcherExecution] ADD [TargetManifest] varbinary(max) NULL;


DECLARE @var16 sysname;
SELECT @var16 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionRetryExecution]') AND [c].[name] = N'ActionExecutorExecutionSpecification');
IF @var16 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionRetryExecution] DROP CONSTRAINT [' + @var16 + '];');
ALTER TABLE [Executions].[ActionRetryExecution] DROP COLUMN [ActionExecutorExecutionSpecification];
ALTER TABLE [Executions].[ActionRetryExecution] ADD [ActionExecutorExecutionSpecification] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[ActionRetryExecution] ADD  CONSTRAINT [DF_ActionRetryExecution_ActionExecutorExecutionSpecification]  DEFAULT (0x) FOR [ActionExecutorExecutionSpecification];


DECLARE @var17 sysname;
SELECT @var17 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ActionExecution]') AND [c].[name] = N'DeploymentTargetOnBehalfOf');
IF @var17 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [' + @var17 + '];');
ALTER TABLE [Executions].[ActionExecution] DROP COLUMN [DeploymentTargetOnBehalfOf];
ALTER TABLE [Executions].[ActionExecution] ADD [DeploymentTargetOnBehalfOf] varbinary(max) NULL;


DECLARE @var18 sysname;
SELECT @var18 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[AcquisitionTaskPlanExecution]') AND [c].[name] = N'AcquisitionTaskPlan');
IF @var18 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP CONSTRAINT [' + @var18 + '];');
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] DROP COLUMN [AcquisitionTaskPlan];
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD [AcquisitionTaskPlan] varbinary(max) NOT NULL;
ALTER TABLE [Executions].[AcquisitionTaskPlanExecution] ADD  CONSTRAINT [DF_AcquisitionTaskPlanExecution_AcquisitionTaskPlan]  DEFAULT (0x) FOR [AcquisitionTaskPlan];

");
    }
}
