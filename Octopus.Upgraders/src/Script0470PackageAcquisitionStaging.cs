/*
 * Reworks the package columns on StepExecutionBase. PackageFeedId is dropped, WorkerPoolId,
 * PackageVersion and PackageId are renamed to Step, DependenciesRequiredByAction and
 * AcquisitionTaskPlans, and all three renamed columns are then reset to an empty string in every
 * row. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0470PackageAcquisitionStaging : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Any default constraint on the column is looked up and dropped first, because SQL
            // Server will not drop a column that still has one.
            commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PackageFeedId');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [PackageFeedId];");
            // sp_rename changes only the name, so each renamed column stays nvarchar(max) NULL and
            // keeps its old contents until the updates below.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecutionBase].[WorkerPoolId]', N'Step', N'COLUMN';");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecutionBase].[PackageVersion]', N'DependenciesRequiredByAction', N'COLUMN';");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'[Executions].[StepExecutionBase].[PackageId]', N'AcquisitionTaskPlans', N'COLUMN';");
            // There is no WHERE clause, so every row's value is replaced, including old worker
            // pool ids.
            commandExecutor.ExecuteNonQuery("UPDATE Executions.StepExecutionBase SET Step = ''" );
            commandExecutor.ExecuteNonQuery("UPDATE Executions.StepExecutionBase SET DependenciesRequiredByAction = ''" );
            commandExecutor.ExecuteNonQuery("UPDATE Executions.StepExecutionBase SET AcquisitionTaskPlans = ''" );
        }
    }
}
