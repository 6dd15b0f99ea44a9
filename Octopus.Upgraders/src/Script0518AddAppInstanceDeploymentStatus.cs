/*
 * Adds a required integer DeploymentStatus column to Observability.ApplicationInstances in three
 * steps. The column is first added as nullable, every existing row is then set to 0, and the
 * column is finally tightened to NOT NULL. The order matters because the last step fails while any
 * row is still null. Export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518AddAppInstanceDeploymentStatus : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Observability].[ApplicationInstances] ADD [DeploymentStatus] int NULL;
                                        """);

        commandExecutor.ExecuteNonQuery("""
                                        UPDATE [Observability].[ApplicationInstances] SET [DeploymentStatus] = 0
                                        """);

        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [Observability].[ApplicationInstances] ALTER COLUMN [DeploymentStatus] int NOT NULL
                                        """);
    }
}
