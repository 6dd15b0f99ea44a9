/*
 * Moves the state of each parallel machine run out of separate tables and onto its step row, then
 * removes the old tables and columns. UpgradeSql first deletes every completed process execution
 * and its rows across the execution tables. It then adds a varbinary column on StepExecutionBase
 * and a ProcessStepExecutionId link on MachineExecution, and fills both from
 * ParallelMachineExecution, MachineExecutionParallelSlot, PlannedExecution_MachineExecution and
 * KnownExecutionError. Only after that does it drop three of those tables and the
 * ParallelMachineExecutionId columns. The reader methods load whole tables into small private row
 * classes, which MigrateMachineExecutionOctoParallelData groups by run id into one compressed JSON
 * document per step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0619SimplifyingMachineExecutionOctoParallel : UpgradeScript
{
    static readonly string ProcessExecutionDeletionScript =
        @"DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga] where [Correlation_ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[TransientErrorDetectionForActionResumptionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[TaskLogState] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[StepsExecutionParallelSlot] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ServiceMessageProperty] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[MachineRetentionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[MachineExecutionParallelSlot] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ExecutionsBaseInterruption] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ActionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[AcquisitionTaskPlanExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[TransientErrorDetectionForMachineRetentionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[TransientErrorDetectionForActionDispatcherExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ServiceMessage] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ResumeCurrentStepsExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[PlannedExecution_StepExecutionBase] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[PlannedExecution_MachineExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[GuidanceForActionResumptionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[StepExecutionBase] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ScriptExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[MachineExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[GuidanceForMachineRetentionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[GuidanceForActionDispatcherExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ActionResumptionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ScriptOutputFilterState] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[RetentionPolicyExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseDispatcherExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ServerActionHandlerExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[GuidanceForNewActionDispatcherExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseWorkerReleasingExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseWorkerLeasingExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[UpdateMachinesInDeploymentExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[HealthCheckExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseWaitForInterruptionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseInterruptionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseInterruptionCreationExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ActionRetryExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseDelayExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseActionTimeoutExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ActionExecutorExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseScriptOutputActionExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[BaseCalamariCommandExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[CalamariExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[KnownExecutionError] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ParallelMachineExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[CurrentlyExecutingStepsExecution] where [ProcessExecutionId] = @processExecutionId
DELETE FROM [Executions].[ProcessExecutions] where [Id] = @processExecutionId";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor db, IUpgradeLog log)
    {
        // Delete all process executions that are marked as completed
        // (non completed ones are not supported in this version
        // a large majority of old prod instances will have every process as completed, which should allow us to
        // not manage these entities in code and just migrate what remains)
        DeleteAllCompletedProcessExecutions(db);

        // The new column starts NULL on every row; only steps returned by
        // GetParallelMachineExecutions get a value, written by
        // MigrateMachineExecutionOctoParallelData.
        db.ExecuteNonQuery(
            "ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessStepExecution_OctoParallel] varbinary(max) NULL;");
        db.ExecuteNonQuery(
            "ALTER TABLE [Executions].[MachineExecution] ADD [ProcessStepExecutionId] nvarchar(450) NULL;");
        // First pass links each machine execution whose planned row names a parallel run to the
        // step row that owns that run. Machine executions with no such planned row keep NULL.
        db.ExecuteNonQuery(
            @"update me set ProcessStepExecutionId = st.Id
from [Executions].[MachineExecution] as me
inner join [Executions].PlannedExecution_MachineExecution as plme on plme.WorkItemId = me.Id
inner join [Executions].[StepExecutionBase] as st on st.ParallelMachineExecutionId = plme.ParallelMachineExecutionId");
        // Second pass reaches the step through a slot whose CurrentExecutionId equals the planned
        // row's Id. Where both passes match the same machine execution, the value written here is
        // the one that remains.
        db.ExecuteNonQuery(
            @"update me set ProcessStepExecutionId = st.Id
from [Executions].[MachineExecution] as me
inner join [Executions].PlannedExecution_MachineExecution as plme on plme.WorkItemId = me.Id
inner join [Executions].MachineExecutionParallelSlot as meps on plme.Id = meps.CurrentExecutionId
inner join [Executions].[StepExecutionBase] as st on st.ParallelMachineExecutionId = meps.ParallelMachineExecutionId");

        // Must run before the drops below, because it reads the tables and the
        // ParallelMachineExecutionId columns that they remove.
        MigrateMachineExecutionOctoParallelData(db);

        // SQL Server refuses to drop a table that a foreign key still references, so both foreign
        // keys to ParallelMachineExecution are removed before that table is dropped.
        db.ExecuteNonQuery(
            "ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_ParallelMachineExecution_ParallelMachineExecutionId];");
        db.ExecuteNonQuery(
            "ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_ParallelMachineExecution_ParallelMachineExecutionId];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[MachineExecutionParallelSlot];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[PlannedExecution_MachineExecution];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[ParallelMachineExecution];");
        // An index on a column must be gone before SQL Server will drop the column, which the two
        // scripts below do.
        db.ExecuteNonQuery("DROP INDEX [IX_StepExecutionBase_ParallelMachineExecutionId] ON [Executions].[StepExecutionBase];");
        db.ExecuteNonQuery("DROP INDEX [IX_KnownExecutionError_ParallelMachineExecutionId] ON [Executions].[KnownExecutionError];");
        // The default constraint's name is not fixed, so it is looked up in the system catalog and
        // dropped through dynamic SQL, because a column that still has a default cannot be
        // dropped. With no default, @var0 stays NULL and only the column is dropped.
        db.ExecuteNonQuery(
            @"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ParallelMachineExecutionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [ParallelMachineExecutionId];");
        // Same lookup-then-drop sequence as the previous script, applied to KnownExecutionError.
        db.ExecuteNonQuery(
            @"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ParallelMachineExecutionId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [ParallelMachineExecutionId];");
        
        // The index and foreign key come last, after both update passes have filled
        // ProcessStepExecutionId. Every non-NULL value was copied from a StepExecutionBase Id, so
        // the constraint can be created over the migrated data.
        db.ExecuteNonQuery(
            "CREATE INDEX [IX_MachineExecution_ProcessStepExecutionId] ON [Executions].[MachineExecution] ([ProcessStepExecutionId]);");
        db.ExecuteNonQuery(
            "ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_ProcessStepExecutionId] FOREIGN KEY ([ProcessStepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
    }

    void DeleteAllCompletedProcessExecutions(IDbCommandExecutor db)
    {
        // This deletion process is deliberately inefficient, but easy for a developer to write.
        // There can be thousands of single item delections required, and it can take some time.
        // We tried writing it first with direct "delete from x where y in (select *)" style queries.
        // That was straight up faster for some tables (they were million row tables!)
        // but for others it was just a pure disaster. Deadlocks, running and running for hours.
        // So the per row delete approach is slow but pretty much guaranteed to work.
        var script =
            $@"set nocount on
DECLARE @processExecutionId nvarchar(450)

DECLARE cur CURSOR FOR
    SELECT Id FROM Executions.ProcessExecutions WHERE IsCompleted = 1

OPEN cur

FETCH NEXT FROM cur INTO @processExecutionId

WHILE @@FETCH_STATUS = 0
BEGIN
    {ProcessExecutionDeletionScript}

    FETCH NEXT FROM cur INTO @processExecutionId
END

CLOSE cur
DEALLOCATE cur
set nocount off";
        db.ExecuteNonQuery(script);
    }

    /// <summary>
    /// We can only capture this stuff from MachineExecutions that exist.
    /// Otherwise there's nothing to write the data on to.
    /// </summary>
    static void MigrateMachineExecutionOctoParallelData(IDbCommandExecutor db)
    {
        // All four sources are read fully into memory before any update runs. They are then
        // matched to each run by ParallelMachineExecutionId with linear scans, so the cost grows
        // with runs times rows.
        var parallelMachineExecutions = GetParallelMachineExecutions(db);
        var knownExecutionErrors = GetKnownExecutionErrors(db);
        var parallelSlots = GetMachineExecutionParallelSlots(db);
        var plannedExecutionMachineExecutions = GetPlannedExecutionMachineExecutions(db);

        foreach (var pme in parallelMachineExecutions)
        {
            // A run with no errors, slots or planned rows still gets empty arrays rather than
            // missing fields.
            var errors = knownExecutionErrors.Where(e => e.ParallelMachineExecutionId == pme.Id).ToList();
            var slots = parallelSlots.Where(s => s.ParallelMachineExecutionId == pme.Id).ToList();
            var plannedExecutions = plannedExecutionMachineExecutions.Where(p => p.ParallelMachineExecutionId == pme.Id)
                .Select(p => p.WorkItemId)
                .ToList();

            // Example: a run with two slots, one error and three planned rows yields
            // ParallelExecutionSlots of two objects, each with CurrentExecutionId and
            // ParallelMachineExecutionId. AllErrors holds one object with its InnerError chain
            // nested, and UnstartedExecutionIds holds three WorkItemId strings.
            var processStepExecutionMachineExecution = new JObject
            {
                ["OnTaskFailure"] = pme.OnTaskFailure,
                ["ParallelExecutionSlots"] = JArray.FromObject(slots),
                ["AllErrors"] = JArray.FromObject(errors),
                ["IsCompleted"] = pme.IsCompleted,
                ["ShortCircuitOctoParallelExecution"] = pme.ShortCircuitOctoParallelExecution,
                ["UnstartedExecutionIds"] = JArray.FromObject(plannedExecutions),
            };

            // The compressed bytes go into the varbinary(max) column that UpgradeSql added just
            // before this method runs.
            var compressedProcessStepExecutionMachineExecution =
                ZstdCompressionHelper.CompressJsonToken(processStepExecutionMachineExecution);

            var parameters = new Dictionary<string, object>
            {
                { "OctoParallel", compressedProcessStepExecutionMachineExecution },
                { "Id", pme.StepId }
            };

            // Issues one update per row from GetParallelMachineExecutions, targeting the step row
            // whose Id is StepId.
            db.ExecuteNonQuery(
                "update [Executions].[StepExecutionBase] set ProcessStepExecution_OctoParallel = @OctoParallel where id = @Id",
                parameters);
        }
    }

    static List<PlannedExecutionMachineExecution> GetPlannedExecutionMachineExecutions(IDbCommandExecutor db)
    {
        // Only planned rows tied to a parallel run are read. WorkItemId is read without a NULL
        // check, so GetString throws on a NULL there.
        return db.Stream(@"select 
    WorkItemId,
    ParallelMachineExecutionId
from [Executions].PlannedExecution_MachineExecution
where ParallelMachineExecutionId is not null",
            (IDataRecord reader) => new
                PlannedExecutionMachineExecution
                {
                    WorkItemId = reader.GetString(0),
                    ParallelMachineExecutionId = reader.GetGuid(1)
                }).ToList();
    }

    static List<MachineExecutionParallelSlot> GetMachineExecutionParallelSlots(IDbCommandExecutor db)
    {
        // The left join turns the slot's CurrentExecutionId, which holds a planned row's Id, into
        // that row's WorkItemId. A slot with no matching planned row reads as null.
        // ParallelMachineExecutionId is read as a non-null Guid.
        return db.Stream(@"select 
    plme.WorkItemId as CurrentExecutionId,
    meps.ParallelMachineExecutionId
from [Executions].MachineExecutionParallelSlot as meps
left outer join [Executions].PlannedExecution_MachineExecution as plme on plme.Id = meps.CurrentExecutionId",
            (IDataRecord reader) => new MachineExecutionParallelSlot
            {
                CurrentExecutionId = reader.IsDBNull(0)
                    ? null
                    : reader.GetString(0),
                ParallelMachineExecutionId = reader.GetGuid(1)
            }).ToList();
    }

    static List<KnownExecutionError> GetKnownExecutionErrors(IDbCommandExecutor db)
    {
        // The inner join keeps only errors whose parallel run row still exists. Errors reached
        // only through InnerErrorId are loaded one at a time by GetInnerExecutionError.
        return db.Stream(@"select 
    e.Id,
    e.ParallelMachineExecutionId,
    e.Message,
    e.StackTrace,
    e.ExceptionTypeFullName,
    e.OriginalErrorAsString,
    e.ErrorType,
    e.InnerErrorId
from [Executions].KnownExecutionError as e
inner join [Executions].ParallelMachineExecution as pme on e.ParallelMachineExecutionId = pme.Id",
            (IDataRecord reader) => CreateKnownExecutionErrorFromReader(reader, db)).ToList();
    }

    /// <summary>
    /// Maps columns by position in the select list shared by both error queries, so those two
    /// selects must keep the same column order. Message, OriginalErrorAsString and ErrorType are
    /// read without a NULL check.
    /// </summary>
    static KnownExecutionError CreateKnownExecutionErrorFromReader(IDataRecord reader, IDbCommandExecutor db)
    {
        var err = new KnownExecutionError
        {
            Id = reader.GetGuid(0),
            ParallelMachineExecutionId = reader.IsDBNull(1)
                ? null
                : reader.GetGuid(1),
            Message = reader.GetString(2),
            StackTrace = reader.IsDBNull(3)
                ? null
                : reader.GetString(3),
            ExceptionTypeFullName = reader.IsDBNull(4)
                ? null
                : reader.GetString(4),
            OriginalErrorAsString = reader.GetString(5),
            ErrorType = reader.GetString(6)
        };
        // Follows InnerErrorId with one further query per level, recursing through
        // GetInnerExecutionError until a row has no inner error. A chain of three errors read by
        // GetKnownExecutionErrors costs two extra queries.
        if (!reader.IsDBNull(7))
            err.InnerError = GetInnerExecutionError(db, reader.GetGuid(7));
        return err;
    }

    static KnownExecutionError GetInnerExecutionError(IDbCommandExecutor db, Guid id)
    {
        // Returns null when no row has the given Id, which leaves InnerError null. Inner errors
        // are not filtered by parallel run, so their ParallelMachineExecutionId may be NULL.
        return db.Stream(@"select 
    e.Id,
    e.ParallelMachineExecutionId,
    e.Message,
    e.StackTrace,
    e.ExceptionTypeFullName,
    e.OriginalErrorAsString,
    e.ErrorType,
    e.InnerErrorId
from [Executions].KnownExecutionError as e
where e.Id = @Id",
            (IDataRecord reader) => CreateKnownExecutionErrorFromReader(reader, db),
            new Dictionary<string, object>() { { "Id", id } }).FirstOrDefault();
    }

    /// <summary>
    /// Reads one row per ProcessStepExecution row that has a parallel run, together with that run's settings.
    /// StepId is the step row's Id, and the update in MigrateMachineExecutionOctoParallelData
    /// targets that row.
    /// </summary>
    static List<ParallelMachineExecution> GetParallelMachineExecutions(IDbCommandExecutor db)
    {
        return db.Stream(@"select 
    pme.Id,
    s.Id as StepId,
    pme.OnTaskFailure,
    pme.IsCompleted,
    pme.ShortCircuitOctoParallelExecution
from [Executions].[StepExecutionBase] as s
inner join [Executions].ParallelMachineExecution as pme on s.ParallelMachineExecutionId = pme.Id
where Discriminator = 'ProcessStepExecution'",
            (IDataRecord reader) => new ParallelMachineExecution
            {
                Id = reader.GetGuid(0),
                StepId = reader.GetString(1),
                OnTaskFailure = reader.GetString(2),
                IsCompleted = reader.GetBoolean(3),
                ShortCircuitOctoParallelExecution = reader.GetBoolean(4)
            }).ToList();
    }

    /// <summary>
    /// Row read by GetParallelMachineExecutions. Id groups the slots, errors and planned rows, and
    /// StepId is the step row that receives the JSON.
    /// </summary>
    class ParallelMachineExecution
    {
        public Guid Id { get; set; }
        public string StepId { get; set; }
        public string OnTaskFailure { get; set; }
        public bool IsCompleted { get; set; }
        public bool ShortCircuitOctoParallelExecution { get; set; }
    }

    /// <summary>
    /// Serialized as it stands into AllErrors by JArray.FromObject, so each public property becomes
    /// a JSON field. This includes Id, ParallelMachineExecutionId and the nested InnerError.
    /// </summary>
    class KnownExecutionError
    {
        public Guid Id { get; set; }
        public Guid? ParallelMachineExecutionId { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string ExceptionTypeFullName { get; set; }
        public string OriginalErrorAsString { get; set; }
        public string ErrorType { get; set; }

        public KnownExecutionError InnerError { get; set; }
    }

    /// <summary>
    /// Serialized into ParallelExecutionSlots. CurrentExecutionId holds a WorkItemId, or null when
    /// the left join found no planned row.
    /// </summary>
    class MachineExecutionParallelSlot
    {
        public string CurrentExecutionId { get; set; }
        public Guid ParallelMachineExecutionId { get; set; }
    }

    /// <summary>
    /// Only WorkItemId reaches the JSON, as one entry of UnstartedExecutionIds.
    /// ParallelMachineExecutionId is used just to group rows by run.
    /// </summary>
    class PlannedExecutionMachineExecution
    {
        public string WorkItemId { get; set; }
        public Guid ParallelMachineExecutionId { get; set; }
    }
}
