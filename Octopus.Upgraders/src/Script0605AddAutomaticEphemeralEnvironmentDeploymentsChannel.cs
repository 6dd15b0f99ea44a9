/*
 * Adds a nullable AutomaticEphemeralEnvironmentDeployments flag to Channel, set to 1 for ephemeral
 * environment channels and left NULL for all others.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0605AddAutomaticEphemeralEnvironmentDeploymentsChannel : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        //Used to do stuff when processing an export set
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE Channel ADD AutomaticEphemeralEnvironmentDeployments bit NULL;");

        // This update runs as its own batch because SQL Server compiles a whole batch first and
        // would reject a column added in the same batch.
        commandExecutor.ExecuteNonQuery(@"UPDATE Channel SET AutomaticEphemeralEnvironmentDeployments = 1 WHERE Type = 'EphemeralEnvironment';");
    }
}
