/*
 * Reverses the link between CalamariExecution and ScriptExecution. Before this script a
 * CalamariExecution pointed at its current script through CurrentScriptExecutionId; afterwards
 * each ScriptExecution points at its CalamariExecution through a new required CalamariExecutionId.
 * The old column is cleared and renamed PackageAcquisitionExecutionId, and it now references
 * StepExecutionBase. Scripts that no CalamariExecution referenced are deleted, together with their
 * service messages and message properties. The foreign keys are dropped first and created again
 * only after the data has been reshaped, so the order of the statements matters. Export sets are
 * not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0473PackageAcquisitionRegister : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This foreign key is dropped because MachineExecutionId is altered further down, and
            // SQL Server will not alter a column that a foreign key uses. It is added again
            // afterwards.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId];");
            // The old key pointed at ScriptExecution. The column keeps its slot but is renamed and
            // given a new foreign key to StepExecutionBase.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [FK_CalamariExecution_ScriptExecution_CurrentScriptExecutionId];");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [StagedPackages] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'MachineExecutionId');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [MachineExecutionId] nvarchar(max) NULL;" );
            // The column is nvarchar(450) rather than nvarchar(max) because nvarchar(max) cannot
            // be an index key, and a unique index is built on it below. Existing rows start with
            // '' until the backfill runs.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD [CalamariExecutionId] nvarchar(450) NOT NULL CONSTRAINT DF_ScriptExecution_CalamariExecutionId DEFAULT N'';");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD [IsolationMutexName] nvarchar(max) NOT NULL CONSTRAINT DF_ScriptExecution_IsolationMutexName DEFAULT N'';");
            
            // Each script that some CalamariExecution marks as current receives that
            // CalamariExecution's Id. Any other script keeps ''.
            commandExecutor.ExecuteNonQuery("update se set CalamariExecutionId = ce.Id \nfrom executions.ScriptExecution as se\ninner join executions.CalamariExecution as ce on ce.CurrentScriptExecutionId = se.Id");
            // Scripts still holding '' are deleted, with their children removed first: message
            // properties, then messages, then the scripts. This order leaves no row pointing at a
            // deleted parent. It also clears the way for the unique index and the foreign key,
            // because repeated '' values would break both.
            commandExecutor.ExecuteNonQuery("delete smp from Executions.ServiceMessageProperty smp\ninner join executions.ServiceMessage sm on smp.ServiceMessageId = sm.Id\ninner join executions.ScriptExecution se on se.Id = sm.ScriptExecutionId\nwhere se.CalamariExecutionId  = ''\n");
            commandExecutor.ExecuteNonQuery("delete sm from executions.ServiceMessage sm\ninner join executions.ScriptExecution se on se.Id = sm.ScriptExecutionId\nwhere se.CalamariExecutionId  = ''\n");
            commandExecutor.ExecuteNonQuery("delete from executions.ScriptExecution\nwhere CalamariExecutionId = ''");
            // The old values are ScriptExecution ids. They would not satisfy the foreign key to
            // StepExecutionBase that this column receives after being renamed.
            commandExecutor.ExecuteNonQuery("update executions.CalamariExecution set CurrentScriptExecutionId = null");
            // Every remaining script gets the same IsolationMutexName, replacing the empty
            // default.
            commandExecutor.ExecuteNonQuery("update executions.ScriptExecution set IsolationMutexName = 'RunningScript'");
            
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[CalamariExecution].[CurrentScriptExecutionId]', N'PackageAcquisitionExecutionId', N'COLUMN';");
            // The index is renamed so that its name follows the renamed column.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[CalamariExecution].[IX_CalamariExecution_CurrentScriptExecutionId]', N'IX_CalamariExecution_PackageAcquisitionExecutionId', N'INDEX';");
            // Any default is found and dropped first, then the column becomes nvarchar(450) and
            // nullable. Its foreign key to MachineExecution is added again below.
            commandExecutor.ExecuteNonQuery("DECLARE @var1 sysname;\nSELECT @var1 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'MachineExecutionId');\nIF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var1 + '];');\nALTER TABLE [Executions].[CalamariExecution] ALTER COLUMN [MachineExecutionId] nvarchar(450) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD [ActionId] nvarchar(max) NULL;");
            // A unique index means each CalamariExecution has at most one ScriptExecution.
            commandExecutor.ExecuteNonQuery("CREATE UNIQUE INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution] ([CalamariExecutionId]);");
            commandExecutor.ExecuteNonQuery("\nALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_MachineExecution_MachineExecutionId] FOREIGN KEY ([MachineExecutionId]) REFERENCES [Executions].[MachineExecution] ([Id]);" );
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[CalamariExecution] ADD CONSTRAINT [FK_CalamariExecution_StepExecutionBase_PackageAcquisitionExecutionId] FOREIGN KEY ([PackageAcquisitionExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]);");
            // ON DELETE CASCADE removes a CalamariExecution's scripts when that CalamariExecution
            // is deleted.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[ScriptExecution] ADD CONSTRAINT [FK_ScriptExecution_CalamariExecution_CalamariExecutionId] FOREIGN KEY ([CalamariExecutionId]) REFERENCES [Executions].[CalamariExecution] ([Id]) ON DELETE CASCADE;");
        }
    }
}
