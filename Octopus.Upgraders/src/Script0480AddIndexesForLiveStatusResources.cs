/*
 * Tightens column definitions on two observability tables and then puts unique indexes over them.
 * For ApplicationInstances, four separate batches each drop any default constraint bound to one
 * column and redefine it as nvarchar(50): TenantId stays nullable and SpaceId, ProjectId and
 * EnvironmentId become NOT NULL. The four-column unique index is created only after those changes.
 * DesiredResources gets the same treatment for MachineId ahead of its seven-column unique index,
 * and because the batches run in the order written, each index sees the redefined columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0480AddIndexesForLiveStatusResources : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SQL Server will not alter a column while a default constraint is bound to it. So the
            // constraint's name is looked up in sys.default_constraints and dropped through
            // dynamic SQL first. Each NOT NULL redefinition here and in the following batches
            // fails if a row still holds NULL in that column.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'TenantId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [TenantId] nvarchar(50) NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var1 sysname;
SELECT @var1 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'SpaceId');
IF @var1 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var1 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [SpaceId] nvarchar(50) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var2 sysname;
SELECT @var2 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'ProjectId');
IF @var2 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var2 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [ProjectId] nvarchar(50) NOT NULL;");
            commandExecutor.ExecuteNonQuery(@"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[ApplicationInstances]') AND [c].[name] = N'EnvironmentId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[ApplicationInstances] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [EnvironmentId] nvarchar(50) NOT NULL;");
            // With all four columns at nvarchar(50), the key is at most 4 × 50 × 2 = 400 bytes.
            // SQL Server treats NULLs as equal in a unique index, so two rows that share SpaceId,
            // ProjectId and EnvironmentId and both have a NULL TenantId collide, and the index
            // creation fails.
            commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [IX_ApplicationInstances_SpaceId_ProjectId_TenantId_EnvironmentId]
    ON [Observability].[ApplicationInstances] ([SpaceId], [ProjectId], [TenantId], [EnvironmentId]);");
            
            commandExecutor.ExecuteNonQuery(@"DECLARE @var3 sysname;
SELECT @var3 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'MachineId');
IF @var3 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var3 + '];');
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [MachineId] nvarchar(50) NOT NULL;");
            // Creation fails if existing rows already repeat the same seven values.
            commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE INDEX [IX_DesiredResources_ApplicationInstanceId_Name_KubernetesNamespace_Group_Version_Kind_MachineId_MachineId] 
    ON [Observability].[DesiredResources] ([ApplicationInstanceId], [Name], [KubernetesNamespace], [GroupVersionKind_Group], [GroupVersionKind_Version], [GroupVersionKind_Kind], [MachineId]) ");
        }
    }
}
