/*
 * Replaces the HasCompleted column of Executions.PackageAcquisitionExecution with an integer
 * CurrentPhase column during the SQL upgrade; the export-set step does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0464ExecutionV2PackageAcquisitionPhase : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SQL Server will not drop a column that still has a default constraint, and that
            // constraint's name is only known at run time, so it is looked up in
            // sys.default_constraints and dropped through dynamic SQL first, and only if one
            // exists.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname; 
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[PackageAcquisitionExecution]') AND [c].[name] = N'HasCompleted');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[PackageAcquisitionExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[PackageAcquisitionExecution] DROP COLUMN [HasCompleted];");
            // The default of 0 lets a NOT NULL column be added to a table that already has rows;
            // every existing row starts at phase 0.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[PackageAcquisitionExecution] ADD [CurrentPhase] int NOT NULL CONSTRAINT DF_PackageAcquisitionExecution_CurrentPhase DEFAULT 0;");
        }
    }
}
