/*
 * Makes the execution-id and execution-phase columns of [Executions].[ScriptExecution] accept
 * NULL, and leaves export sets unchanged. The unique index on the id column is dropped first,
 * because SQL Server refuses to alter a column that an index depends on. Each column then has any
 * default constraint removed before its ALTER COLUMN runs. Finally the index is recreated as a
 * filtered unique index.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0629MakingScriptExecutionCalamariPropertiesNullable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution];");
        // The default constraint's name is looked up in sys.default_constraints rather than
        // hard-coded, because SQL Server may have generated it. The dynamic EXEC runs only when a
        // constraint was found.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CalamariExecutionPhase');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [CalamariExecutionPhase] nvarchar(max) NULL;");
        commandExecutor.ExecuteNonQuery("DECLARE @var1 sysname;\nSELECT @var1 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ScriptExecution]') AND [c].[name] = N'CalamariExecutionId');\nIF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ScriptExecution] DROP CONSTRAINT [' + @var1 + '];');\nALTER TABLE [Executions].[ScriptExecution] ALTER COLUMN [CalamariExecutionId] nvarchar(450) NULL;");
        // The WHERE filter keeps NULLs out of the index. Without it, a unique index would allow
        // only one row with a NULL id, while non-null ids still have to be unique.
        commandExecutor.ExecuteNonQuery("CREATE UNIQUE INDEX [IX_ScriptExecution_CalamariExecutionId] ON [Executions].[ScriptExecution] ([CalamariExecutionId]) WHERE [CalamariExecutionId] IS NOT NULL;");
    }
}
