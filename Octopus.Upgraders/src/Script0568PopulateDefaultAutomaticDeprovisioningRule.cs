using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Gives every Parent environment a deprovisioning rule with zero days and zero hours, unless it
/// already has one.
/// </summary>
public class Script0568PopulateDefaultAutomaticDeprovisioningRule : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// JSON_QUERY makes JSON_MODIFY insert an object rather than a quoted string, and in the IS NULL
    /// check it finds a rule object that already exists, which is left as it is.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"    UPDATE DeploymentEnvironment
    SET Json = JSON_MODIFY(Json, '$.AutomaticDeprovisioningRule', JSON_QUERY('{ ""ExpiryDays"":0, ""ExpiryHours"":0 }'))
    WHERE Type = 'Parent'
      AND JSON_QUERY(Json, '$.AutomaticDeprovisioningRule') IS NULL");
    }
}
