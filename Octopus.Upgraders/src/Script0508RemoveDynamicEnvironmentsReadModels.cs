/*
 * Removes the DynamicEnvironments schema by dropping its four read-model tables and then the
 * schema itself.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0508RemoveDynamicEnvironmentsReadModels : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"DROP TABLE [DynamicEnvironments].[EnvironmentOverviewReadModel]");
        commandExecutor.ExecuteNonQuery(@"DROP TABLE [DynamicEnvironments].[ProjectDeploymentReadModel]");
        commandExecutor.ExecuteNonQuery(@"DROP TABLE [DynamicEnvironments].[ProjectDeprovisioningReadModel]");
        commandExecutor.ExecuteNonQuery(@"DROP TABLE [DynamicEnvironments].[ProjectProvisioningReadModel]");
        // DROP SCHEMA fails while the schema still contains objects, so it must run after the
        // table drops; any other object left in the schema would also make it fail.
        commandExecutor.ExecuteNonQuery(@"DROP SCHEMA DynamicEnvironments");
    }
}
