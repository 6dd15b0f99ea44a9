/*
 * Makes DeploymentId optional in Observability.DesiredResources and adds a required
 * ResourceSourceType column. The three batches run in order: loosen and add, backfill, then
 * tighten to NOT NULL.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0609AddDesiredResourceDiscriminator : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Any default constraint on DeploymentId is found by name in the catalog views and dropped
        // first. Its name is not fixed, and SQL Server refuses ALTER COLUMN while such a
        // constraint depends on the column.
        commandExecutor.ExecuteNonQuery("""
DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'DeploymentId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [DeploymentId] nvarchar(50) NULL;

ALTER TABLE [Observability].[DesiredResources] ADD [ResourceSourceType] nvarchar(21) NULL;
""");

        // Rows that have a DeploymentId are tagged KubernetesMonitor before the column is made
        // required.
        commandExecutor.ExecuteNonQuery("""
    UPDATE [Observability].[DesiredResources]
    SET [ResourceSourceType] = 'KubernetesMonitor'
    WHERE DeploymentId IS NOT NULL;
""");

        // This fails if any row still has a NULL ResourceSourceType after the backfill.
        commandExecutor.ExecuteNonQuery("""
ALTER TABLE [Observability].[DesiredResources] ALTER COLUMN [ResourceSourceType] nvarchar(21) NOT NULL;
""");
    }
}
