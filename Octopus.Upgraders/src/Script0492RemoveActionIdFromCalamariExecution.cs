/*
 * Drops the ActionId column from Executions.CalamariExecution, first removing any default
 * constraint bound to it.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0492RemoveActionIdFromCalamariExecution : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // SQL Server refuses to drop a column that has a bound default constraint. The
            // constraint is found by table and column in sys.default_constraints, and it is
            // dropped through dynamic SQL only when one exists, because its name is not known in
            // advance.
            commandExecutor.ExecuteNonQuery(@"
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[CalamariExecution]') AND [c].[name] = N'ActionId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[CalamariExecution] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[CalamariExecution] DROP COLUMN [ActionId];");
        }
    }
}
