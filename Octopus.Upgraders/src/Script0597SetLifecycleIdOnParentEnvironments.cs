/*
 * Fills the LifecycleId property in the JSON of parent environments from the lifecycle whose
 * ParentEnvironmentId names that environment.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0597SetLifecycleIdOnParentEnvironments : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // JSON_VALUE returns NULL when the property is absent or null, so only environments
        // without a LifecycleId are touched, and parents with no matching lifecycle are left
        // unchanged.
        commandExecutor.ExecuteNonQuery(@"UPDATE pe
SET pe.Json = JSON_MODIFY(pe.Json, '$.LifecycleId', lc.Id)
FROM dbo.DeploymentEnvironment pe
INNER JOIN dbo.Lifecycle lc 
    ON JSON_VALUE(lc.Json, '$.ParentEnvironmentId') = pe.Id
WHERE pe.Type = 'Parent'
    AND JSON_VALUE(pe.Json, '$.LifecycleId') IS NULL");
    }
}
