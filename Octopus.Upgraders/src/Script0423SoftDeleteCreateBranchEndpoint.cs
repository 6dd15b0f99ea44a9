/*
 * Sets CreateBranchLegacyMode to JSON false in the 'deprecations' Configuration row, adding the
 * key if absent; nothing changes when that row does not exist.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0423SoftDeleteCreateBranchEndpoint : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Configuration]
SET [JSON] = JSON_MODIFY([JSON], '$.CreateBranchLegacyMode', CAST(0 as bit))
WHERE Id = 'deprecations'");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
