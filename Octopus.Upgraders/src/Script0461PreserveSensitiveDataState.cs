/*
 * Reverses the link between deferred action args and sensitive value masker state. The
 * masker-state column is removed from DeferredActionArgs<WriteEventArgs>, and
 * SensitiveValueMaskerState<WriteEventArgs> gains a nullable SensitiveDataMaskStateId that points
 * to SensitiveDataMaskState<WriteEventArgs>.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0461PreserveSensitiveDataState : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // The foreign key and then the index must go before the column, since SQL Server refuses
        // to drop a column that a constraint or index still depends on.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [FK_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id];");
        commandExecutor.ExecuteNonQuery("DROP INDEX [IX_DeferredActionArgs<WriteEventArgs>_SensitiveValueMaskerState<WriteEventArgs>Id] ON [Executions].[DeferredActionArgs<WriteEventArgs>];");
        // A default constraint would also block the column drop, and its name is not known in
        // advance, so it is looked up in sys.default_constraints and dropped through dynamic SQL
        // before the column is removed.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[DeferredActionArgs<WriteEventArgs>]') AND [c].[name] = N'SensitiveValueMaskerState<WriteEventArgs>Id');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[DeferredActionArgs<WriteEventArgs>] DROP COLUMN [SensitiveValueMaskerState<WriteEventArgs>Id];");

        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD [SensitiveDataMaskStateId] nvarchar(450) NULL;");

        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskStateId] ON [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ([SensitiveDataMaskStateId]);");
        // The new column is nullable, so existing masker state rows start with no link and still
        // satisfy this constraint.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Executions].[SensitiveValueMaskerState<WriteEventArgs>] ADD CONSTRAINT [FK_SensitiveValueMaskerState<WriteEventArgs>_SensitiveDataMaskState<WriteEventArgs>_SensitiveDataMaskStateId] FOREIGN KEY ([SensitiveDataMaskStateId]) REFERENCES [Executions].[SensitiveDataMaskState<WriteEventArgs>] ([Id]);");
    }
}
