/*
 * Turns the StepExecution table into StepExecutionBase and reshapes it around package acquisition.
 * Every constraint that ties StepExecution to MachineExecution and DeploymentExecutions is dropped
 * first, then the table and one of its columns and indexes are renamed, columns are added, and the
 * primary and foreign keys are created again under names that match the new table. The
 * PackageAcquisitionExecution table is dropped, and the PackageLocksExist and WorkersToRelease
 * columns are removed from DeploymentExecutions. Only the SQL schema changes; UpgradeExportSet
 * leaves export sets untouched. The statements run in a set order because several of them depend
 * on earlier drops.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0469ImplementPackageAcquisitionWalkingSkeletonV2 : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // This foreign key relies on StepExecution's primary key, so it has to be dropped
            // before that key is dropped below. It is added again further down, pointing at
            // StepExecutionBase.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT [FK_MachineExecution_StepExecution_StepExecutionId];");
            // Dropped here so that it can be created again at the end under a name that matches
            // StepExecutionBase.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecution] DROP CONSTRAINT [FK_StepExecution_DeploymentExecutions_DeploymentExecutionId];");
            commandExecutor.ExecuteNonQuery("DROP TABLE [Executions].[PackageAcquisitionExecution];");
            // The primary key is dropped and later added again under the name
            // PK_StepExecutionBase, after the table has been renamed.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecution] DROP CONSTRAINT [PK_StepExecution];");
            // SQL Server will not drop a column while a default constraint is bound to it, and
            // that constraint's name may be generated by the system. The batch therefore looks the
            // name up in sys.default_constraints and drops the constraint if one is found; if none
            // is found, it only drops the column.
            commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeploymentExecutions]') AND [c].[name] = N'PackageLocksExist');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeploymentExecutions] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[DeploymentExecutions] DROP COLUMN [PackageLocksExist];");
            commandExecutor.ExecuteNonQuery("DECLARE @var1 sysname;\nSELECT @var1 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeploymentExecutions]') AND [c].[name] = N'WorkersToRelease');\nIF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeploymentExecutions] DROP CONSTRAINT [' + @var1 + '];');\nALTER TABLE [Executions].[DeploymentExecutions] DROP COLUMN [WorkersToRelease];");
            // sp_rename keeps the rows and columns as they are. Only the constraints dropped above
            // have to be recreated under the new name.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecution]', N'StepExecutionBase';");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecutionBase].[HasIFailed]', N'FailureOccurredAtStepLevel', N'COLUMN';");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecutionBase].[IX_StepExecution_DeploymentExecutionId]', N'IX_StepExecutionBase_DeploymentExecutionId', N'INDEX';");
            // The same lookup runs here, so any default is dropped before the column's type and
            // nullability are changed.
            commandExecutor.ExecuteNonQuery("DECLARE @var2 sysname;\nSELECT @var2 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'ServerTaskCorrelationId');\nIF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var2 + '];');\nALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [ServerTaskCorrelationId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [CurrentPhase] int NULL;");
            // A rowversion column is filled in by the server for every row, including rows that
            // already exist, and changes on each update.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [DataVersion] rowversion NULL;");
            // Existing rows need a value for a NOT NULL column, so the named default gives every
            // current row an empty Discriminator.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [Discriminator] nvarchar(34) NOT NULL CONSTRAINT DF_StepExecutionBase_Discriminator DEFAULT N'';");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageAcquisitionHasSucceeded] bit NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageFeedId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [PackageVersion] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [ReleasePackageLocksHasSucceeded] bit NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD [WorkerPoolId] nvarchar(max) NULL;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [PK_StepExecutionBase] PRIMARY KEY ([Id]);");
            // ON DELETE CASCADE removes a step's MachineExecution rows when that step row is
            // deleted. The same rule applies below between DeploymentExecutions and
            // StepExecutionBase.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[MachineExecution] ADD CONSTRAINT [FK_MachineExecution_StepExecutionBase_StepExecutionId] FOREIGN KEY ([StepExecutionId]) REFERENCES [Executions].[StepExecutionBase] ([Id]) ON DELETE CASCADE;");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT [FK_StepExecutionBase_DeploymentExecutions_DeploymentExecutionId] FOREIGN KEY ([DeploymentExecutionId]) REFERENCES [Executions].[DeploymentExecutions] ([Id]) ON DELETE CASCADE;");
        }
    }
}
