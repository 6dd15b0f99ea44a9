/*
 * Replaces ServerTaskId on DesiredResources with a required, indexed DeploymentId, discarding all
 * existing rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0482SwapServerTaskIdForDeploymentIdOnObservabilityDesiredResource : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Rows are deleted first because adding a NOT NULL column with no default to a
            // non-empty table fails. No existing row is carried over with a DeploymentId.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM [Observability].[DesiredResources]");
            // Any default bound to ServerTaskId is dropped through its looked-up name so that the
            // column itself can be dropped.
            commandExecutor.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Observability].[DesiredResources]') AND [c].[name] = N'ServerTaskId');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Observability].[DesiredResources] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Observability].[DesiredResources] DROP COLUMN [ServerTaskId];");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[DesiredResources] ADD [DeploymentId] nvarchar(50) NOT NULL");
            // The index is not unique, so many desired resources may share one deployment.
            commandExecutor.ExecuteNonQuery(@"CREATE INDEX [IX_DesiredResources_DeploymentId] ON [Observability].[DesiredResources] ([DeploymentId]);");
        }
    }
}
