/*
 * Adds health and install-detail columns to ArgoCDGateway. HealthStatus ends up required, with
 * 'Unknown' for existing gateways, while the other new columns stay nullable.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0578AddArgoCDGatewayHealthColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // All the columns are added nullable so the statement succeeds on a table that already
            // has rows.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDGateway]
ADD [HealthStatus] NVARCHAR(50) NULL,
    [HealthLastChecked] datetimeoffset NULL,
    [InstallDetails_GatewayVersion] NVARCHAR(50) NULL,
    [InstallDetails_HelmChartVersion] NVARCHAR(50) NULL,
    [InstallDetails_HelmReleaseName] NVARCHAR(50) NULL,
    [InstallDetails_KubernetesNamespace] NVARCHAR(50) NULL,
    [InstallDetails_ArgoCDVersion] NVARCHAR(50) NULL");

            // Right after the ADD, every row has a NULL HealthStatus, so this sets 'Unknown' on
            // all existing gateways. It must run before the NOT NULL alter below, which fails
            // while any row holds NULL.
            commandExecutor.ExecuteNonQuery(
                @"UPDATE [dbo].[ArgoCDGateway]
SET [HealthStatus] = 'Unknown'
WHERE [HealthStatus] IS NULL");

            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDGateway]
ALTER COLUMN [HealthStatus] NVARCHAR(50) NOT NULL");
        }
    }
}
