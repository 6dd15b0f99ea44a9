/*
 * Widens three install-detail columns on ArgoCDGateway and keeps them nullable; export sets need
 * no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0618IncreaseArgoCDGatewayInstallDetailsColumnLengths : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // NULL is stated explicitly because ALTER COLUMN redefines nullability together with the
        // type.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_HelmChartVersion] NVARCHAR(100) NULL");
        // 53 and 253 characters match the Helm release name and Kubernetes namespace length
        // limits.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_HelmReleaseName] NVARCHAR(53) NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDGateway] ALTER COLUMN [InstallDetails_KubernetesNamespace] NVARCHAR(253) NULL");
    }
}
