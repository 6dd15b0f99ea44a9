/*
 * Reshapes Observability.LiveResources. It empties the table and drops the primary key, then
 * narrows several text columns to varchar(253), makes Id nullable and fixes MachineId as
 * nvarchar(50). It then adds SqlResourceKey, a nonclustered primary key over
 * ApplicationInstanceId, MachineId and SqlResourceKey, and a clustered index on the first two. All
 * existing rows are lost.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0496RearrangeLiveResource : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Truncating first means no existing row can exceed the narrowed lengths or lack a value
        // for the NOT NULL SqlResourceKey added later.
        commandExecutor.ExecuteNonQuery("TRUNCATE TABLE [Observability].[LiveResources]");
        // The key is dropped before the column alterations so none of the columns it covers is
        // locked by it. It is recreated under the same name at the end.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [PK_LiveResources];");

        // Each of these batches has the same shape. It looks up the name of any default constraint
        // on one column, drops it through dynamic SQL, then alters the column, since a column
        // can't change type while a default is bound to it. With no default, the variable stays
        // NULL and only the ALTER runs.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var0 sysname;
            SELECT @var0 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'Name');
            IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var0 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [Name] varchar(253) NOT NULL;

            """
        );

        // KubernetesNamespace stays nullable, unlike the other columns narrowed here.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var1 sysname;
            SELECT @var1 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'KubernetesNamespace');
            IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var1 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [KubernetesNamespace] varchar(253) NULL;

            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var2 sysname;
            SELECT @var2 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Version');
            IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var2 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Version] varchar(253) NOT NULL;

            """
        );

        // varchar(253) holds at most 253 single-byte characters in the database collation's code
        // page.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var3 sysname;
            SELECT @var3 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Kind');
            IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var3 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Kind] varchar(253) NOT NULL;

            """
        );

        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var4 sysname;
            SELECT @var4 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'GroupVersionKind_Group');
            IF @var4 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var4 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [GroupVersionKind_Group] varchar(253) NOT NULL;

            """
        );

        // Id becomes a nullable uniqueidentifier, so it no longer identifies a row. The composite
        // primary key added below takes that role.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var5 sysname;
            SELECT @var5 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'Id');
            IF @var5 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var5 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [Id] uniqueidentifier NULL;

            """
        );

        // MachineId must be NOT NULL because it is part of the new primary key, and every primary
        // key column must be NOT NULL.
        commandExecutor.ExecuteNonQuery(
            """
            DECLARE @var6 sysname;
            SELECT @var6 = [d].[name]
            FROM [sys].[default_constraints] [d]
            INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
            WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[LiveResources]') AND [c].[name] = N'MachineId');
            IF @var6 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [' + @var6 + '];');
            ALTER TABLE [Observability].[LiveResources] ALTER COLUMN [MachineId] nvarchar(50) NOT NULL;

            """
        );

        // A NOT NULL column with no default can only be added here because the table was truncated
        // above.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[LiveResources] ADD [SqlResourceKey] varchar(1015) NOT NULL;");
        // The primary key is nonclustered, leaving the clustering to the index created next. It
        // allows one row per SqlResourceKey within an application instance and machine.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [Observability].[LiveResources] ADD CONSTRAINT [PK_LiveResources] PRIMARY KEY NONCLUSTERED ([ApplicationInstanceId], [MachineId], [SqlResourceKey]);");
        // Clustering on ApplicationInstanceId then MachineId stores rows for the same instance and
        // machine together. The index is not unique, since many resources share that pair.
        commandExecutor.ExecuteNonQuery("CREATE CLUSTERED INDEX [IX_LiveResources_ApplicationInstanceId_MachineId] ON [Observability].[LiveResources] ([ApplicationInstanceId], [MachineId]);");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
