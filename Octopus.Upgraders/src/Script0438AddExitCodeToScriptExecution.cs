/*
 * Replaces success flags with an exit code. ScriptExecution.IsSuccess and
 * MachineExecution.HasSucceeded are dropped, then a nullable exitCode column is added to
 * ScriptExecution, in three separate commands.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0438AddExitCodeToScriptExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server refuses to drop a column while a default constraint is bound to it, and that
        // constraint's name may be system-generated. So the batch looks the name up in
        // sys.default_constraints by table and column, then drops the constraint through dynamic
        // SQL. If there is no default, @var0 stays null and only the column drop runs.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[ScriptExecution]') AND [c].[name] = N'IsSuccess');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[ScriptExecution] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [dbo].[ScriptExecution] DROP COLUMN [IsSuccess];
            """);
        // Same lookup-then-drop pattern, applied to MachineExecution.HasSucceeded.
        commandExecutor.ExecuteNonQuery("""
                                        DECLARE @var1 sysname;
                                        SELECT @var1 = [d].[name]
                                        FROM [sys].[default_constraints] [d]
                                        INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
                                        WHERE ([d].[parent_object_id] = OBJECT_ID(N'[dbo].[MachineExecution]') AND [c].[name] = N'HasSucceeded');
                                        IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [dbo].[MachineExecution] DROP CONSTRAINT [' + @var1 + '];');
                                        ALTER TABLE [dbo].[MachineExecution] DROP COLUMN [HasSucceeded];
                                        """);
        // Nullable, so existing rows simply get NULL and no default is needed.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ScriptExecution] ADD [exitCode] int NULL;");
    }
}
