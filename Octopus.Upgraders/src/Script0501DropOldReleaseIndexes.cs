/*
 * Drops three indexes from the Release table; the export-set step does nothing. Each DROP uses IF
 * EXISTS, so a database that lacks any of these indexes still upgrades without error.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0501DropOldReleaseIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery($"DROP INDEX IF EXISTS [IX_Release_DataVersion] ON [dbo].[Release]");
        commandExecutor.ExecuteNonQuery($"DROP INDEX IF EXISTS [IX_Release_ProjectId_ChannelId_Assembled] ON [dbo].[Release]");
        commandExecutor.ExecuteNonQuery($"DROP INDEX IF EXISTS [IX_Release_SpaceId] ON [dbo].[Release]");
    }
}
