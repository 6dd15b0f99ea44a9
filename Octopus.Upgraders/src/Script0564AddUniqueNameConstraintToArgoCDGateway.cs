/*
 * Adds a unique constraint so no two ArgoCDGateway rows in the same SpaceId share a Name. The
 * export set is left unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0564AddUniqueNameConstraintToArgoCDGateway : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // No rows are cleaned up first, so this fails if duplicate (SpaceId, Name) pairs already
        // exist.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDGateway]
ADD CONSTRAINT [UQ_ArgoCDGateway_NamePerSpace] UNIQUE ([SpaceId], [Name])");
    }
}
