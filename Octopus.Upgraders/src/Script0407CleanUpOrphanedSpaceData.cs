/*
 * Deletes ProjectGroup and Invitation rows whose SpaceId matches no Space Id.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0407CleanUpOrphanedSpaceData : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[ProjectGroup] WHERE SpaceId NOT IN (SELECT Id FROM Space)");
            // Invitations with a null SpaceId are kept, even when Space is empty and NOT IN would
            // otherwise match them.
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[Invitation] WHERE SpaceId NOT IN (SELECT Id FROM Space) AND SpaceId IS NOT NULL");
        }
    }
}
