/*
 * Folds the Step column of Executions.StepExecutionBase into PlannedStep and then removes Step.
 * PlannedStep is backfilled first. Step is then dropped together with any default constraint on
 * it. Finally PlannedStep becomes NOT NULL with a named empty-string default.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0490RemovingUnrequiredStepColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // This must run before Step is dropped. PlannedStep keeps its own value, otherwise
            // takes Step, otherwise becomes ''. For example, PlannedStep NULL with Step 'x' gives
            // 'x', and both NULL gives ''.
            commandExecutor.ExecuteNonQuery(@"update [Executions].[StepExecutionBase] set PlannedStep = isnull(isnull(PlannedStep, Step), '')");
            // SQL Server will not drop a column while a default constraint is bound to it, and the
            // constraint's name is not known ahead of time. So the name is looked up in
            // sys.default_constraints, and the constraint is dropped through dynamic SQL only when
            // one is found.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Step');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] DROP COLUMN [Step];");
            // Any existing default on PlannedStep is removed before the column is altered. The
            // UPDATE ensures no NULL remains before the change to NOT NULL, and the new named
            // default is added last.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'PlannedStep');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var1 + '];');
UPDATE [Executions].[StepExecutionBase] SET [PlannedStep] = N'' WHERE [PlannedStep] IS NULL;
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [PlannedStep] nvarchar(max) NOT NULL;
ALTER TABLE [Executions].[StepExecutionBase] ADD CONSTRAINT DF_StepExecutionBase_PlannedStep DEFAULT N'' FOR [PlannedStep];");
        }
    }
}
