/*
 * Moves the state of in-progress step runs out of three per-execution tables into one compressed
 * JSON column on each process execution, then removes those tables and links step executions
 * straight to their process execution. UpgradeSql first adds the new columns, then calls the
 * migration helper while the old tables still exist, and only afterwards drops constraints,
 * tables, an index and a column in an order SQL Server accepts. The migration loads four lists up
 * front, each limited to process executions whose IsCompleted is 0, and joins them in memory on
 * the CurrentlyExecutingStepsExecution Id. Error rows are read recursively, so each error carries
 * its chain of inner errors.
 */
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// We are removing tables that are no longer required as we move to using a Stack based Iterative approach to executing the step graph.
/// As part of this change, we are going to merge the CurrentlyExecutingStepsExecution, StepsExecutionParallelSlot, PlannedExecution_StepExecutionBase
/// data as a JObject into a new column in the ProcessExecutions table. We are only migrating data for incomplete executions.
/// </summary>
public class Script0713RemovingOctoParallelExecution : UpgradeScript
{
    /// <summary>
    /// Row shape read from CurrentlyExecutingStepsExecution; Id is the key the other three lists
    /// are matched against, and ProcessExecutionId picks the ProcessExecutions row that receives
    /// the JSON.
    /// </summary>
    private class CurrentlyExecutingStepsExecution
    {
        public Guid Id { get; set; }
        public string ProcessExecutionId { get; set; }
        public string OnTaskFailure { get; set; }
        public bool IsCompleted { get; set; }
        public bool ShortCircuitOctoParallelExecution { get; set; }
    }

    /// <summary>
    /// Row shape for KnownExecutionError; InnerError points to another row of the same table, so
    /// one instance can head a chain that serializes as nested objects in the AllErrors array.
    /// </summary>
    private class KnownExecutionError
    {
        public Guid Id { get; set; }
        public Guid? CurrentlyExecutingStepsExecutionId { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string ExceptionTypeFullName { get; set; }
        public string OriginalErrorAsString { get; set; }
        public string ErrorType { get; set; }
        public KnownExecutionError InnerError { get; set; }
    }

    private class StepsExecutionParallelSlot
    {
        /// <summary>
        /// Holds the WorkItemId of the planned item the slot points at, not the slot table's own
        /// CurrentExecutionId, and is null when no planned row matches.
        /// </summary>
        public string CurrentExecutionId { get; set; }
        public Guid CurrentlyExecutingStepsExecutionId { get; set; }
    }

    /// <summary>
    /// One planned but unstarted work item; only WorkItemId reaches the JSON, as an entry of
    /// UnstartedExecutionIds.
    /// </summary>
    private class PlannedExecutionStepExecutionBase
    {
        public string WorkItemId { get; set; }
        public Guid CurrentlyExecutingStepsExecutionId { get; set; }
    }

    /// <summary>
    /// Only the database changes here, so the export set is left as it is.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Nullable so existing rows stay valid; only rows for incomplete executions get a value
        // below, and all others keep NULL.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ProcessExecutions] ADD [StepsOctoParallel] varbinary(max) NULL;");

        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [ProcessExecutionIdNavigation] nvarchar(450) NULL;");
        // Every row gets its ProcessExecutionId copied here, so when the foreign key is added at
        // the end it is checked against these values, and each one must exist in ProcessExecutions
        // for that statement to succeed.
        commandExecutor.ExecuteNonQuery("UPDATE [Executions].[StepExecutionBase] SET [ProcessExecutionIdNavigation] = [ProcessExecutionId]");

        // Must run here, after StepsOctoParallel exists and before the DROP TABLE statements
        // below, because it reads those tables and writes that column.
        MigrateStepsOctoParallelDataForIncompleteExecutionsOnly(commandExecutor);

        // The foreign key must go first, since SQL Server refuses to drop
        // CurrentlyExecutingStepsExecution while another table still references it.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [FK_KnownExecutionError_CurrentlyExecutingStepsExecution_CurrentlyExecutingStepsExecutionId];");
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[StepsExecutionParallelSlot];");
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[PlannedExecution_StepExecutionBase];");
        commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[CurrentlyExecutingStepsExecution];");
        // The index is dropped before the column it covers, as SQL Server will not drop a column
        // that an index depends on.
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_KnownExecutionError_CurrentlyExecutingStepsExecutionId] ON [Executions].[KnownExecutionError];");
        // A default constraint's name can be system-generated, so the name is looked up in
        // sys.default_constraints and dropped through dynamic SQL if found; DROP COLUMN would fail
        // while a default is still bound.
        commandExecutor.ExecuteNonQuery(@"
DECLARE @var nvarchar(max);
SELECT @var = QUOTENAME([d].[name])
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'CurrentlyExecutingStepsExecutionId');
IF @var IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT ' + @var + ';');
ALTER TABLE [Executions].[KnownExecutionError] DROP COLUMN [CurrentlyExecutingStepsExecutionId];
");

        // Index and foreign key come last, after the copy at the top, so the new constraint is
        // checked against the filled column.
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_StepExecutionBase_ProcessExecutionIdNavigation] ON [Executions].[StepExecutionBase] ([ProcessExecutionIdNavigation]);");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_ProcessExecutions_ProcessExecutionIdNavigation] FOREIGN KEY ([ProcessExecutionIdNavigation]) REFERENCES [Executions].[ProcessExecutions] ([Id]);");
    }

    /// <summary>
    /// For each incomplete execution row, gathers its errors, slots and planned items by matching
    /// CurrentlyExecutingStepsExecutionId, builds a JObject, compresses it with zstd and stores the
    /// bytes on the owning ProcessExecutions row. Each list is scanned in full once per execution
    /// row, so the cost grows with the product of the list sizes. An execution with no related rows
    /// still gets an object, with empty arrays.
    /// </summary>
    void MigrateStepsOctoParallelDataForIncompleteExecutionsOnly(IDbCommandExecutor db)
    {
        // All four reads are turned into lists before the loop, so every update below runs after
        // the reads have finished.
        var incompleteCurrentlyExecutingStepsExecutions = GetCurrentlyExecutingStepsExecutionsForIncompleteExecutionsOnly(db);
        var knownExecutionErrors = GetKnownExecutionErrorsForIncompleteExecutionsOnly(db);
        var stepsExecutionParallelSlots = GetStepsExecutionParallelSlotsForIncompleteExecutionsOnly(db);
        var plannedExecution = GetPlannedExecutionStepExecutionBasesForIncompleteExecutionsOnly(db);

        foreach (var currentlyExecutingStepsExecution in incompleteCurrentlyExecutingStepsExecutions)
        {
            var relatedErrors = knownExecutionErrors
                .Where(e => e.CurrentlyExecutingStepsExecutionId == currentlyExecutingStepsExecution.Id).ToList();

            var stepsExecutionParallelSlot = stepsExecutionParallelSlots
                .Where(s => s.CurrentlyExecutingStepsExecutionId == currentlyExecutingStepsExecution.Id).ToList();

            var relatedPlannedExecutions = plannedExecution
                .Where(p => p.CurrentlyExecutingStepsExecutionId == currentlyExecutingStepsExecution.Id)
                .Select(p => p.WorkItemId).ToList();

            // Example: an execution with two slots, no errors and one planned item yields
            // ParallelExecutionSlots with two objects, AllErrors as [] and UnstartedExecutionIds
            // with one string. Slot and error objects are serialized from the private classes
            // above, so their JSON keys are those property names, and each InnerError nests inside
            // its parent.
            var json = new JObject
            {
                ["OnTaskFailure"] = currentlyExecutingStepsExecution.OnTaskFailure,
                ["ParallelExecutionSlots"] = JArray.FromObject(stepsExecutionParallelSlot),
                ["AllErrors"] = JArray.FromObject(relatedErrors),
                ["IsCompleted"] = currentlyExecutingStepsExecution.IsCompleted,
                ["ShortCircuitOctoParallelExecution"] = currentlyExecutingStepsExecution.ShortCircuitOctoParallelExecution,
                ["UnstartedExecutionIds"] = JArray.FromObject(relatedPlannedExecutions)
            };

            var zstdCompressedAsBytes = ZstdCompressionHelper.CompressJsonToken(json);
            // Keyed by ProcessExecutionId; the compressed bytes go in as a parameter rather than
            // being spliced into the SQL text.
            db.ExecuteNonQuery("update [Executions].[ProcessExecutions] set StepsOctoParallel = @StepsOctoParallel where id = @Id",
                new Dictionary<string, object>()
                {
                    { "StepsOctoParallel", zstdCompressedAsBytes },
                    { "Id", currentlyExecutingStepsExecution.ProcessExecutionId }
                });
        }
    }

    /// <summary>
    /// Rows with a null CurrentlyExecutingStepsExecutionId are filtered out in SQL, which lets
    /// GetGuid(1) read that column without a null check.
    /// </summary>
    static List<PlannedExecutionStepExecutionBase> GetPlannedExecutionStepExecutionBasesForIncompleteExecutionsOnly(IDbCommandExecutor db)
    {
        var plannedExecution_StepExecutionBase = db.Stream("select \n" +
                                                           "    WorkItemId,\n" +
                                                           "    CurrentlyExecutingStepsExecutionId\n" +
                                                           "from [Executions].PlannedExecution_StepExecutionBase as peseb\n" +
                                                           "inner join [Executions].ProcessExecutions as pe on pe.Id = peseb.ProcessExecutionId\n" +
                                                           "where CurrentlyExecutingStepsExecutionId is not null\n" +
                                                           "and pe.IsCompleted = 0;",
            (reader) => new PlannedExecutionStepExecutionBase()
            {
                WorkItemId = reader.GetString(0),
                CurrentlyExecutingStepsExecutionId = reader.GetGuid(1)
            });
        return plannedExecution_StepExecutionBase.ToList();
    }

    /// <summary>
    /// The left outer join swaps the slot's CurrentExecutionId for the WorkItemId of the planned
    /// item it points to; when no planned row matches, column 0 is NULL, hence the IsDBNull check.
    /// The not-null filter on CurrentlyExecutingStepsExecutionId keeps GetGuid(1) from meeting a
    /// NULL.
    /// </summary>
    static List<StepsExecutionParallelSlot> GetStepsExecutionParallelSlotsForIncompleteExecutionsOnly(IDbCommandExecutor db)
    {
        var stepsExecutionParallelSlot = db.Stream("select \n" +
                                                   "    peseb.WorkItemId as CurrentExecutionId,\n" +
                                                   "    seps.CurrentlyExecutingStepsExecutionId\n" +
                                                   "from [Executions].StepsExecutionParallelSlot as seps\n" +
                                                   "inner join [Executions].ProcessExecutions as pe on pe.Id = seps.ProcessExecutionId\n" +
                                                   "left outer join [Executions].PlannedExecution_StepExecutionBase as peseb on peseb.Id = seps.CurrentExecutionId\n" +
                                                   "where seps.CurrentlyExecutingStepsExecutionId is not null\n" +
                                                   "and pe.IsCompleted = 0;",
            (reader) => new StepsExecutionParallelSlot()
            {
                CurrentExecutionId = reader.IsDBNull(0) ? null : reader.GetString(0),
                CurrentlyExecutingStepsExecutionId = reader.GetGuid(1)
            });
        return stepsExecutionParallelSlot.ToList();
    }

    /// <summary>
    /// Reaches incomplete executions through CurrentlyExecutingStepsExecution, so only errors
    /// attached to such a row are read here; inner errors are then fetched by Id without that
    /// filter. The column order must match the ordinals used in
    /// CreateKnownExecutionErrorFromReader.
    /// </summary>
    static List<KnownExecutionError> GetKnownExecutionErrorsForIncompleteExecutionsOnly(IDbCommandExecutor db)
    {
        var knownExecutionError = db.Stream("select \n" +
                                            "    e.Id,\n" +
                                            "    e.CurrentlyExecutingStepsExecutionId,\n" +
                                            "    e.Message,\n" +
                                            "    e.StackTrace,\n" +
                                            "    e.ExceptionTypeFullName,\n" +
                                            "    e.OriginalErrorAsString,\n" +
                                            "    e.ErrorType,\n" +
                                            "    e.InnerErrorId\n" +
                                            "from [Executions].KnownExecutionError as e\n" +
                                            "inner join [Executions].CurrentlyExecutingStepsExecution as cese on e.CurrentlyExecutingStepsExecutionId = cese.Id\n" +
                                            "inner join [Executions].ProcessExecutions as pe on pe.Id = cese.ProcessExecutionId\n" +
                                            "where pe.IsCompleted = 0;",
            (reader) => CreateKnownExecutionErrorFromReader(reader, db));
        return knownExecutionError.ToList();
    }

    /// <summary>
    /// Shared by the top-level and inner-error queries, which select the same eight columns in the
    /// same order. Message, OriginalErrorAsString and ErrorType are read without a null check,
    /// while StackTrace, ExceptionTypeFullName and the execution id allow NULL.
    /// </summary>
    static KnownExecutionError CreateKnownExecutionErrorFromReader(System.Data.IDataRecord reader, IDbCommandExecutor db)
    {
        var error = new KnownExecutionError()
        {
            Id = reader.GetGuid(0),
            CurrentlyExecutingStepsExecutionId = reader.IsDBNull(1) ? null : reader.GetGuid(1),
            Message = reader.GetString(2),
            StackTrace = reader.IsDBNull(3) ? null : reader.GetString(3),
            ExceptionTypeFullName = reader.IsDBNull(4) ? null : reader.GetString(4),
            OriginalErrorAsString = reader.GetString(5),
            ErrorType = reader.GetString(6),
        };

        // Each non-null InnerErrorId issues one more query, which calls back into this method, so
        // a chain of three errors costs two extra queries and nests to that depth.
        if (!reader.IsDBNull(7))
        {
            error.InnerError = GetInnerExecutionError(db, reader.GetGuid(7));
        }
        return error;
    }

    /// <summary>
    /// Returns the first row with that Id, or null if none exists, in which case the outer error's
    /// InnerError stays null.
    /// </summary>
    static KnownExecutionError GetInnerExecutionError(IDbCommandExecutor db, Guid id)
    {
        var innerErrors = db.Stream("select \n" +
                                    "    e.Id,\n" +
                                    "    e.CurrentlyExecutingStepsExecutionId,\n" +
                                    "    e.Message,\n" +
                                    "    e.StackTrace,\n" +
                                    "    e.ExceptionTypeFullName,\n" +
                                    "    e.OriginalErrorAsString,\n" +
                                    "    e.ErrorType,\n" +
                                    "    e.InnerErrorId\n" +
                                    "from [Executions].KnownExecutionError as e\n" +
                                    "where e.Id = @Id",
            (reader) => CreateKnownExecutionErrorFromReader(reader, db),
            new Dictionary<string, object>()
            {
                { "Id", id }
            });
        return innerErrors.FirstOrDefault();
    }

    /// <summary>
    /// Filters on ProcessExecutions.IsCompleted; the row's own IsCompleted is only copied into the
    /// JSON, not used to filter.
    /// </summary>
    static List<CurrentlyExecutingStepsExecution> GetCurrentlyExecutingStepsExecutionsForIncompleteExecutionsOnly(IDbCommandExecutor db)
    {
        var currentlyExecutingStepsExecutions = db.Stream("select \n" +
                                                          "    cese.Id,\n" +
                                                          "    cese.ProcessExecutionId,\n" +
                                                          "    cese.OnTaskFailure,\n" +
                                                          "    cese.IsCompleted,\n" +
                                                          "    cese.ShortCircuitOctoParallelExecution\n" +
                                                          "from [Executions].CurrentlyExecutingStepsExecution as cese\n" +
                                                          "inner join [Executions].[ProcessExecutions] as pe on pe.Id = cese.ProcessExecutionId\n" +
                                                          "where pe.IsCompleted = 0",
            (reader) => new CurrentlyExecutingStepsExecution()
            {
                Id = reader.GetGuid(0),
                ProcessExecutionId = reader.GetString(1),
                OnTaskFailure = reader.GetString(2),
                IsCompleted = reader.GetBoolean(3),
                ShortCircuitOctoParallelExecution = reader.GetBoolean(4),
            });
        return currentlyExecutingStepsExecutions.ToList();
    }

}
