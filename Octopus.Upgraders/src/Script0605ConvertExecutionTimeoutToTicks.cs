using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0605ConvertExecutionTimeoutToTicks : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The initial intent of this migration was to convert all the ExecutionTimeout specifications to
            // nanosecond-accuracy ticks instead, so we don't lose precision when using LocalDB, which truncates
            // accuracy to 100 nanoseconds.
            // However, the app migration code (see MigrateTimeoutTicks) handles workers, so all we need to do here
            // is to drop the column, which we don't use. We could have left it there, and simply not used it, but
            // we only support nullable columns in new schemas, and the application migrations expect to be able to
            // bulk load data into columns with the same names as existing ones (newer lib/schemas include this column)
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ActionExecutorExecution] DROP COLUMN [ExecutionTimeout];");
            
            // ScriptExecution can have an "IsolationMutexTimeout" that doesn't make
            // sense for other executions. Eek. We could make it nullable, but
            // let's convert it to ticks to match the execution timeout.
            ConvertTimeSpanToTicks(commandExecutor, "ScriptExecution", "IsolationMutexTimeout");
            
            // These two are now null because they can use the value in
            // ActionExecutorExecution.ExecutionTimeout instead (or have stopped
            // using the value entirely - ScriptExecution is just passed through to the
            // CR).
            // - ScriptExecution.ExecutionTimeout
            // - ScriptExecution.GracefulTimeoutShutdown
            ConvertTimeSpanToTicks(commandExecutor, "BaseActionTimeoutExecution", "ExecutionTimeout");
            ConvertTimeSpanToTicks(commandExecutor, "ActionRetryExecution", "ExecutionTimeout");
        }

        /// <summary>
        /// A new column is filled and then swapped in under the old name, so readers see the same
        /// column name holding a bigint tick count.
        /// </summary>
        static void ConvertTimeSpanToTicks(IDbCommandExecutor commandExecutor, string tableName, string targetColumnName)
        {
            commandExecutor.ExecuteNonQuery($"ALTER TABLE Executions.{tableName} ADD DurationTicks bigint NULL;");
            // Ticks are 100 ns. For example, 00:01:30.5 gives 90 * 10000000 + 500000000 / 100 =
            // 905000000.
            commandExecutor.ExecuteNonQuery(
                $@"UPDATE Executions.{tableName}
SET DurationTicks =
  DATEDIFF_BIG(SECOND, '00:00:00', {targetColumnName}) * 10000000
  + DATEPART(NANOSECOND, {targetColumnName}) / 100;");
            // If the step fails after the ADD, a rerun fails on the existing DurationTicks column.
            commandExecutor.ExecuteNonQuery($"ALTER TABLE Executions.{tableName} DROP COLUMN {targetColumnName};");
            commandExecutor.ExecuteNonQuery($"EXEC sp_rename 'Executions.{tableName}.DurationTicks', '{targetColumnName}', 'COLUMN';");
        }
    }
}
