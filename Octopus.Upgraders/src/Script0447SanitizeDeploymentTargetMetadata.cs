/*
 * Replaces NULL or empty DeploymentTargetMetadata values with an empty JSON object and then makes
 * that column NOT NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0447SanitizeDeploymentTargetMetadata : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // NULL and empty strings both become an empty object, so every row holds text that
            // parses as JSON.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - DeploymentTargetMetadataInspection: Sanitizing metadata')
UPDATE [dbo].[DeploymentTargetMetadataInspection] SET [DeploymentTargetMetadata] = '{}' WHERE [DeploymentTargetMetadata] IS NULL OR [DeploymentTargetMetadata] = '';");

            // Because the update leaves no NULLs behind, this alter can succeed.
            commandExecutor.ExecuteNonQuery(@"PRINT(N'Normalization - DeploymentTargetMetadataInspection: Cleaning up')
ALTER TABLE [dbo].[DeploymentTargetMetadataInspection] ALTER COLUMN [DeploymentTargetMetadata] NVARCHAR(MAX) NOT NULL;");
        }
    }
}
