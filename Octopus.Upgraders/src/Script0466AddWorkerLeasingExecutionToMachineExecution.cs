/*
 * Reworks Executions tables in the SQL upgrade. It drops MachineExecution.MachineId, adds a NOT
 * NULL HasIFailed flag defaulting to false on StepExecution and MachineExecution, and adds a
 * nullable WorkerLeasingExecution text column to MachineExecution. The export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0466AddWorkerLeasingExecutionToMachineExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Any default constraint on MachineId has a name only known at run time, so it is
            // found in the catalog and dropped first; otherwise DROP COLUMN would fail.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[MachineExecution]') AND [c].[name] = N'MachineId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[MachineExecution] DROP COLUMN [MachineId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecution] ADD [HasIFailed] bit NOT NULL CONSTRAINT DF_StepExecution_HasIFailed DEFAULT CAST(0 AS bit);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD [HasIFailed] bit NOT NULL CONSTRAINT DF_MachineExecution_HasIFailed DEFAULT CAST(0 AS bit);");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD [WorkerLeasingExecution] nvarchar(max) NULL;");
        }
    }
}
