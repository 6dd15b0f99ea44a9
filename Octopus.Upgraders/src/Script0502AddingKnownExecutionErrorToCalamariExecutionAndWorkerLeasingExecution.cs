/*
 * Moves execution error data out of flag and text columns into KnownExecutionError records, then
 * drops the old columns. Calamari executions get a nullable ErrorId column and one generated error
 * row for each execution whose Error value is nonzero. Worker-leasing failure reasons stored in
 * JSON are rewritten as an embedded error object. The order matters: rows are copied before the
 * Error column is dropped, and the index and foreign key on ErrorId come last, once every ErrorId
 * points at an inserted row.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0502AddingKnownExecutionErrorToCalamariExecutionAndWorkerLeasingExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is nullable so that existing rows stay valid; executions without an error
        // keep NULL.
        commandExecutor.ExecuteNonQuery("""
            ALTER TABLE [Executions].[CalamariExecution] ADD [ErrorId] uniqueidentifier NULL;
            """);
        
        // The temp table pairs each failed execution with one fresh NEWID, so the same value
        // becomes the inserted error's Id and the ErrorId written back to the execution. Only rows
        // with Error <> 0 are in the temp table, so the CASE expressions yield the fixed message
        // for every inserted row.
        commandExecutor.ExecuteNonQuery(@"
            SELECT Id as CalamariExecutionId, NEWID() as ErrorId INTO #temp_entries
FROM [Executions].[CalamariExecution]
WHERE Error <> 0;

INSERT INTO [Executions].[KnownExecutionError](Id, Message, StackTrace, ExceptionTypeFullName, OriginalErrorAsString, ErrorType, InnerErrorId)
SELECT 
    temp.ErrorId AS Id,                          
    CASE 
        WHEN ce.Error <> 0 THEN 'Script execution error'
        ELSE NULL
    END AS Message,                
    NULL AS StackTrace,                     
    NULL AS ExceptionTypeFullName,          
    CASE 
        WHEN ce.Error <> 0 THEN 'Script execution error'
        ELSE NULL
    END AS OriginalErrorAsString,  
    'GeneralError' AS ErrorType,                         
    NULL AS InnerErrorId                    
FROM [Executions].[CalamariExecution] AS ce
JOIN #temp_entries temp ON ce.Id = temp.CalamariExecutionId

UPDATE [Executions].[CalamariExecution]
SET ErrorId = temp.ErrorId
FROM [Executions].[CalamariExecution] as ce
JOIN #temp_entries temp ON ce.Id = temp.CalamariExecutionId

DROP TABLE #temp_entries;
            ");
        
        // For each ActionExecution whose WorkerLeasingExecution JSON has a FailureReason, this
        // adds a KnownExecutionError object built from that reason. STRING_ESCAPE keeps quotes in
        // the message from breaking the JSON, and JSON_QUERY makes JSON_MODIFY insert an object
        // rather than a string. The second statement then sets FailureReason to NULL, which
        // deletes the property, so it must run after the first.
        commandExecutor.ExecuteNonQuery("UPDATE [Executions].[ActionExecution]\nSET WorkerLeasingExecution = JSON_MODIFY(\nWorkerLeasingExecution, \n'$.KnownExecutionError', \nJSON_QUERY('{\n\"Id\": \"' + CAST(NEWID() AS NVARCHAR(36)) + '\",\n\"Message\": \"' + STRING_ESCAPE(JSON_VALUE(WorkerLeasingExecution, '$.FailureReason'), 'json') + '\",\n\"StackTrace\": null,\n\"ExceptionTypeFullName\": null,\n\"OriginalErrorAsString\": \"' + STRING_ESCAPE(JSON_VALUE(WorkerLeasingExecution, '$.FailureReason'), 'json') + '\",\n\"ErrorType\": \"GeneralError\",\n\"InnerErrorId\": null\n}')\n)\nWHERE \nWorkerLeasingExecution IS NOT NULL\nAND JSON_VALUE(WorkerLeasingExecution, '$.FailureReason') IS NOT NULL;\n\nUPDATE [Executions].[ActionExecution]\nSET WorkerLeasingExecution = JSON_MODIFY(WorkerLeasingExecution, '$.FailureReason', NULL)\nWHERE WorkerLeasingExecution IS NOT NULL \n\tAND JSON_VALUE(WorkerLeasingExecution, '$.FailureReason') IS NOT NULL;");
        
        // Each of these four blocks drops one column. SQL Server will not drop a column that still
        // has a default constraint, so the block first looks up that constraint's generated name
        // in sys.default_constraints and drops it through dynamic SQL if one exists.
        commandExecutor.ExecuteNonQuery(@"
            DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'FailureReason');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [FailureReason];
            ");
        
        commandExecutor.ExecuteNonQuery(@"
            DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'ErrorMessage');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [ErrorMessage];
            ");
        
        commandExecutor.ExecuteNonQuery(@"
            DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'HasFailed');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Executions].[ScriptExecution] DROP COLUMN [HasFailed];
            ");
        
        // Error is dropped only here, after the earlier batch has already copied failed executions
        // into KnownExecutionError.
        commandExecutor.ExecuteNonQuery(@"
            DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'Error');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [Error];
            ");
        
        // The index on the new ErrorId column is created after the data load.
        commandExecutor.ExecuteNonQuery("""
            CREATE INDEX [IX_CalamariExecution_ErrorId] ON [Executions].[CalamariExecution] ([ErrorId]);
            """);
        
        // Added last because SQL Server checks existing rows when the constraint is created by
        // default, so every ErrorId set above must match an inserted KnownExecutionError Id.
        commandExecutor.ExecuteNonQuery("""
            ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
            """);
    }
}
