/*
 * Moves each task log's sensitive value masker state out of several linked tables and into one
 * compressed, encrypted JSON column on TaskLogState, then drops the old tables. UpgradeSql first
 * deletes completed process executions so their task logs need no conversion, then adds the new
 * column as nullable. It pages through TaskLogState in Id order and loads the deferred action rows
 * for each page in one query. Each row's stored values are decrypted, built into the
 * AfterMigration records, serialised with Json.NET and written back through
 * CompressAndEncryptString. Only after every page is written are the old key, tables, index and
 * column removed and the column made NOT NULL, because the loop reads the tables that are dropped.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Changes only the SQL database; the export set hook is empty.
/// </summary>
public class Script0617ExecutionsSensitiveMaskerStateToJson : UpgradeScript
{
    /// <summary>
    /// Used both to decrypt the old per-value ciphertext and to wrap the output stream that
    /// encrypts the new blob.
    /// </summary>
    private readonly IUpgradeScriptEncryption encryption;

    public Script0617ExecutionsSensitiveMaskerStateToJson(IUpgradeScriptEncryption encryption)
    {
        this.encryption = encryption;
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Ideally do not update this value between releases, but if we do update it, do not go over 1000 rows.
    /// See this blog for more context here: https://www.red-gate.com/simple-talk/blogs/why-the-parameter-limit-is-important-for-sql-server-performance/
    /// </summary>
    public static int BlockSize = 100;

    /// <summary>
    /// The steps must run in this order: the delete, then the add column, the paged conversion, the
    /// drops, and last the NOT NULL change.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor db, IUpgradeLog log)
    {
        // Removes TaskLogState rows of completed executions along with their other rows, so the
        // paging loop below only converts what remains.
        DeleteAllCompletedProcessExecutions(db);
        
        // Add the new column temporarily as null. We will then update all rows, and then set to not null
        db.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] ADD [SensitiveValueMaskerState] varbinary(max) NULL");

        // In a $$ raw string, {{BlockSize}} is interpolated now while {0} stays literal for
        // string.Format, so with BlockSize 100 and offset 200 the query returns rows 201 to 300 by
        // Id. The LEFT JOINs keep task logs in the page even when they have no linked masker
        // state.
        var getMaskerStatesQuery = $$"""
                                    SELECT 
                                        taskLog.[Id] AS TaskLogId, 
                                        valueMaskerState.[SensitiveDataMaskStateId] AS SensitiveDataMaskStateId, 
                                        valueMaskerState.SensitiveValues, 
                                        dataMaskState.LastSearchPath 
                                    FROM [Executions].[TaskLogState] AS taskLog
                                    LEFT JOIN [Executions].[SensitiveValueMaskerState_WriteEventArgs] AS valueMaskerState ON taskLog.[SensitiveValueMaskerStateId] = valueMaskerState.[Id]
                                    LEFT JOIN [Executions].[SensitiveDataMaskState_WriteEventArgs] AS dataMaskState ON valueMaskerState.[SensitiveDataMaskStateId] = dataMaskState.[Id]
                                    ORDER BY taskLog.[Id] ASC
                                    OFFSET {0} ROWS FETCH NEXT {{BlockSize}} ROWS ONLY;
                                    """;
        // @maskStateIds holds a JSON array text that OPENJSON expands into rows, so one parameter
        // carries a whole page of ids.
        var getDeferredActionArgsQuery = """
                                         SELECT deferredAction.SensitiveDataMaskStateId, deferredAction.SerialisedText, deferredAction.[Order], writeEvent.[CorrelationId], writeEvent.[Category], writeEvent.[ProgressPercentage]
                                         FROM [Executions].[DeferredActionArgs_WriteEventArgs] deferredAction
                                         LEFT JOIN [Executions].[WriteEventArgs] writeEvent ON deferredAction.[ActionArgsId] = writeEvent.[Id]
                                         WHERE deferredAction.[SensitiveDataMaskStateId] IN (SELECT [s0].[value] FROM OPENJSON(@maskStateIds) WITH ([value] nvarchar(max) '$') AS [s0]);
                                         """;

        // Row offset into the Id-ordered TaskLogState table for the next page.
        var offset = 0L;
        while (true)
        {
            // Only LastSearchPath is read as nullable; the other columns are read with GetString.
            var perTaskLogDataBeforeMigration = db.Stream(string.Format(getMaskerStatesQuery, offset),
                    r => new PerTaskLogDataBeforeMigration(r.GetString(0), r.GetString(1), r.GetString(2), r.GetStringOrNull(3)))
                .ToList();

            // An empty page ends the loop; with 250 rows and BlockSize 100, pages at offsets 0,
            // 100 and 200 return 100, 100 and 50 rows, and offset 300 returns none.
            if (perTaskLogDataBeforeMigration.Count == 0)
            {
                break;
            }

            // Distinct keeps each shared mask state id once, and each id is quoted as a JSON
            // string, so ids a, b, a become ["a","b"].
            var distinctMaskerStateIds = perTaskLogDataBeforeMigration.Select(r => r.SensitiveDataMaskStateId).Distinct().Select(s => "\"" + s + "\"");
            
            var serialisedStringArray = "[" + string.Join(',', distinctMaskerStateIds) + "]";

            // One query per page rather than per task log; the rows are matched back to task logs
            // in memory below.
            var perMaskStateDataBeforeMigration = db.Stream(getDeferredActionArgsQuery,
                r => new PerMaskStateDataBeforeMigration(r.GetString(0), r.GetString(1), r.GetInt32(2), r.GetString(3), r.GetString(4), r.GetInt32(5)),
                new Dictionary<string, object>
                {
                    ["@maskStateIds"] = serialisedStringArray
                })
                .ToList();

            foreach (var maskerState in perTaskLogDataBeforeMigration)
            {
                // Keeps only this state's deferred actions and sorts them by their stored Order,
                // so the JSON array keeps that sequence.
                var deferredActionArgs = perMaskStateDataBeforeMigration
                    .Where(a => a.SensitiveDataMaskStateId == maskerState.SensitiveDataMaskStateId)
                    .OrderBy(a => a.Order)
                    .Select(a =>
                    {
                        // SerialisedText decrypts to a JSON string array; only its first element
                        // is kept, and an empty array gives null text.
                        var deferredText = DecryptSensitiveStringArray(a.SerialisedText);
                        return new DeferredActionArgsAfterMigration(deferredText.Length > 0 ? deferredText[0] : null, new WriteEventArgsAfterMigration(a.CorrelationId, a.Category, a.ProgressPercentage));
                    }).ToArray();

                var sensitiveValues = DecryptSensitiveStringArray(maskerState.SensitiveValues);
                // A missing LastSearchPath stays null in the JSON rather than being decrypted.
                var lastSearchPath = maskerState.LastSearchPath != null ? encryption.Decrypt(maskerState.LastSearchPath) : null;

                // Json.NET writes the record properties by name, so the record member names below
                // decide the keys of the stored JSON.
                var afterMigrationMaskerState = new SensitiveValueMaskerStateAfterMigration(new SensitiveDataMaskStateAfterMigration(lastSearchPath, deferredActionArgs), sensitiveValues);
                
                var maskerStateContent = JsonConvert.SerializeObject(afterMigrationMaskerState);
                // Each task log is updated on its own, keyed by its Id, with the compressed and
                // encrypted bytes.
                db.ExecuteNonQuery("UPDATE [Executions].[TaskLogState] SET [SensitiveValueMaskerState] = @encryptedCompressedMaskerState WHERE [Id] = @id",
                    new Dictionary<string, object>
                    {
                        ["@encryptedCompressedMaskerState"] = CompressAndEncryptString(encryption, maskerStateContent),
                        ["@id"] = maskerState.TaskLogId
                    });
            }

            // The offset grows by BlockSize even on a short last page; the loop only updates rows
            // and never adds or removes them, so later offsets still line up.
            offset += BlockSize;
        }

        // The foreign key from TaskLogState is removed before the tables are dropped.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [FK_TaskLogState_SensitiveValueMaskerState_WriteEventArgs_SensitiveValueMaskerStateId];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[DeferredActionArgs_WriteEventArgs];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[SensitiveValueMaskerState_WriteEventArgs];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[WriteEventArgs];");
        db.ExecuteNonQuery("DROP TABLE [Executions].[SensitiveDataMaskState_WriteEventArgs];");
        // The index on SensitiveValueMaskerStateId is dropped first, because SQL Server will not
        // drop a column that an index still uses.
        db.ExecuteNonQuery("DROP INDEX [IX_TaskLogState_SensitiveValueMaskerStateId] ON [Executions].[TaskLogState];");
        // Looks up the name of any default constraint on the column in the system catalog and
        // drops it by that name before dropping the column.
        db.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[TaskLogState]') AND [c].[name] = N'SensitiveValueMaskerStateId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[TaskLogState] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[TaskLogState] DROP COLUMN [SensitiveValueMaskerStateId];");
        // Every TaskLogState row was visited by the paging loop and given a value, so the column
        // can now be made NOT NULL.
        db.ExecuteNonQuery("ALTER TABLE [Executions].[TaskLogState] ALTER COLUMN [SensitiveValueMaskerState] VARBINARY(MAX) NOT NULL;");
    }

    /// <summary>
    /// One row of the paged TaskLogState query, with the values still encrypted.
    /// </summary>
    private record PerTaskLogDataBeforeMigration(
        string TaskLogId,
        string SensitiveDataMaskStateId,
        string SensitiveValues,
        string LastSearchPath);
    
    /// <summary>
    /// One deferred action row joined to its write event, with the text still encrypted.
    /// </summary>
    private record PerMaskStateDataBeforeMigration(
        string SensitiveDataMaskStateId,
        string SerialisedText,
        int Order,
        string CorrelationId,
        string Category,
        int ProgressPercentage);
    
    /// <summary>
    /// Text is the first decrypted element of SerialisedText, or null.
    /// </summary>
    private record DeferredActionArgsAfterMigration(
        string Text,
        WriteEventArgsAfterMigration ActionArgs);
    
    private record WriteEventArgsAfterMigration(
        string CorrelationId,
        string Category,
        int ProgressPercentage);
    
    private record SensitiveDataMaskStateAfterMigration(
        string LastSearchPath,
        DeferredActionArgsAfterMigration[] DeferredActionArgsList);
    
    /// <summary>
    /// Root object serialised into the new column.
    /// </summary>
    private record SensitiveValueMaskerStateAfterMigration(
        SensitiveDataMaskStateAfterMigration SensitiveDataMaskState,
        string[] SensitiveValues);
     
    private static readonly string ProcessExecutionDeletionScript = @"DELETE FROM [NSB].[ExecutionsEndpoint_ProcessExecutionSaga] where [Correlation_ProcessExecutionId] = @processExecutionId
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

    /// <summary>
    /// Runs one batch that walks all completed executions with a cursor and runs the deletion
    /// script for each id. NOCOUNT suppresses the per-statement row-count messages.
    /// </summary>
    private void DeleteAllCompletedProcessExecutions(IDbCommandExecutor db)
    {
        var deleteAll = $"""
                             set nocount on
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
                             set nocount off
                             """;

        db.ExecuteNonQuery(deleteAll);
    }
            

    /// <summary>
    /// The input is base64 ciphertext whose plain text is a JSON array of strings.
    /// </summary>
    private string[] DecryptSensitiveStringArray(string base64Encrypted)
    {
        var decrypted = encryption.Decrypt(base64Encrypted);
        return JsonConvert.DeserializeObject<string[]>(decrypted);
    }

    /// <summary>
    /// Layers the streams as text, then UTF-8, then Zstandard at level 3, then encryption, then
    /// memory, so the data is compressed before it is encrypted.
    /// </summary>
    static byte[] CompressAndEncryptString(IUpgradeScriptEncryption encryption, string v)
    {
        using var memoryOut = new MemoryStream();
        // The inner using blocks must close first, so the writer, the compressor and the
        // encrypting stream flush their final bytes into memoryOut.
        using (var encryptedOut = encryption.CreateEncryptingStream(memoryOut))
        {
            using (var compressedOut = new ZstdSharp.CompressionStream(encryptedOut, 3))
            using (var textStream = new StreamWriter(compressedOut, System.Text.Encoding.UTF8))
            {
                textStream.Write(v);
            }
        }

        // MemoryStream.ToArray still returns the buffer after the stream is closed, so the bytes
        // can be read here.
        return memoryOut.ToArray();
    }
}
