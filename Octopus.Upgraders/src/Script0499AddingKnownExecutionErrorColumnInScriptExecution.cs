/*
 * Renames KnownExecutionErrorId to ErrorId, with its index, on StepExecutionBase and
 * ActionExecution. It gives ScriptExecution its own ErrorId, changes KnownExecutionError.ErrorType
 * from numbers to names, and turns each script execution's ErrorMessage into a KnownExecutionError
 * row. Foreign keys are dropped at the start and recreated under ErrorId names at the end. In
 * between, the renames and data changes run with no key on those columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0499AddingKnownExecutionErrorColumnInScriptExecution : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both foreign keys carry the old column name, so they are dropped before the renames and
        // re-added at the end.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT [FK_ActionExecution_KnownExecutionError_KnownExecutionErrorId];
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_KnownExecutionErrorId];
            """
        );

        // sp_rename keeps the column's data and its index. The index is renamed separately to
        // match the new column name.
        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[StepExecutionBase].[KnownExecutionErrorId]', N'ErrorId', N'COLUMN';
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[StepExecutionBase].[IX_StepExecutionBase_KnownExecutionErrorId]', N'IX_StepExecutionBase_ErrorId', N'INDEX';
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[KnownExecutionErrorId]', N'ErrorId', N'COLUMN';
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            EXEC sp_rename N'[Executions].[ActionExecution].[IX_ActionExecution_KnownExecutionErrorId]', N'IX_ActionExecution_ErrorId', N'INDEX';
            """
        );

        // Nullable, so script executions without an error keep NULL.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ScriptExecution] ADD [ErrorId] uniqueidentifier NULL;
            """
        );

        // Changing the type to nvarchar(max) must come before the UPDATE below so the column can
        // hold the text names. As with other such alterations, any bound default constraint is
        // dropped first.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[KnownExecutionError]') AND [c].[name] = N'ErrorType');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[KnownExecutionError] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [Executions].[KnownExecutionError] ALTER COLUMN [ErrorType] nvarchar(max) NOT NULL;
            """
        );

        // The CASE compares the text values with integers, so SQL Server converts each one to int.
        // For example, '3' becomes 'ActivityFailed', and any unlisted number, such as 9, becomes
        // 'Exception'.
        commandExecutor.ExecuteNonQuery(
            """
            UPDATE [Executions].[KnownExecutionError]
            SET ErrorType = CASE ErrorType
            WHEN 1 THEN 'KnownDeploymentFailure'
            WHEN 2 THEN 'ActionFailed'
            WHEN 3 THEN 'ActivityFailed'
            WHEN 4 THEN 'OperationCanceled'
            WHEN 5 THEN 'ControlledFailure'
            WHEN 6 THEN 'TaskCancelled'
            WHEN 7 THEN 'AggregateException'
            WHEN 8 THEN 'TargetInvocation'
            ELSE 'Exception' 
            END;
            """
        );

        // A temp table pairs each script execution that has an ErrorMessage with one NEWID(), so
        // the same id goes into the inserted KnownExecutionError row and the ErrorId written back.
        // Each new row copies the message into Message and OriginalErrorAsString, with ErrorType
        // 'GeneralError'. Example: three failed executions yield three error rows and three
        // ErrorId links.
        commandExecutor.ExecuteNonQuery(
            """
            SELECT Id AS ScriptExecutionId, NEWID() as KnownExecutionErrorId INTO #temp_entries
            FROM [Executions].[ScriptExecution]
            WHERE ErrorMessage IS NOT NULL;

            INSERT INTO [Executions].[KnownExecutionError](Id, Message, StackTrace, ExceptionTypeFullName, OriginalErrorAsString, ErrorType, InnerErrorId)
            SELECT 
                temp.KnownExecutionErrorId AS Id,       
                ErrorMessage AS Message,                
                NULL AS StackTrace,                     
                NULL AS ExceptionTypeFullName,          
                ErrorMessage AS OriginalErrorAsString,
                'GeneralError' AS ErrorType,                         
                NULL AS InnerErrorId                    
            FROM [Executions].[ScriptExecution] AS se
            JOIN #temp_entries temp ON se.Id = temp.ScriptExecutionId

            UPDATE [Executions].[ScriptExecution]
            SET ErrorId = temp.KnownExecutionErrorId
            FROM [Executions].[ScriptExecution] as se
            JOIN #temp_entries temp ON se.Id = temp.ScriptExecutionId

            DROP TABLE #temp_entries;
            """
        );

        // Indexes the new ErrorId column, which the foreign key below references.
        commandExecutor.ExecuteNonQuery(
            """
            CREATE INDEX [IX_ScriptExecution_ErrorId] ON [Executions].[ScriptExecution] ([ErrorId]);
            """
        );

        // The keys are added only after every ErrorId value refers to an existing
        // KnownExecutionError row. Adding a constraint checks existing rows, so an orphaned id
        // would make it fail.
        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ActionExecution] ADD CONSTRAINT [FK_ActionExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_KnownExecutionError_ErrorId] FOREIGN KEY ([ErrorId]) REFERENCES [Executions].[KnownExecutionError] ([Id]);
            """
        );
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
