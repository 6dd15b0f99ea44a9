/*
 * Drops the DataVersion and LastModified columns from DeprecationUsage, leaving Id and Usages.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0383RemoveDataVersionAndLastModifiedFromDeprecationUsage : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both columns are dropped in one ALTER TABLE, so if either is missing the whole statement
        // fails.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[DeprecationUsage] DROP COLUMN [DataVersion], [LastModified]");
    }
}
