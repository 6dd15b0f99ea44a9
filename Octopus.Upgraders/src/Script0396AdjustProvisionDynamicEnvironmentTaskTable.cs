/*
 * Empties ProvisionDynamicEnvironmentTask, then adds a required ParentServerTaskId column to it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0396AdjustProvisionDynamicEnvironmentTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Must run first, because adding a NOT NULL column with no default fails on a table that
        // still has rows.
        commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[ProvisionDynamicEnvironmentTask]");
        // From now on, every inserted row must supply a ParentServerTaskId.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ProvisionDynamicEnvironmentTask] ADD [ParentServerTaskId] [nvarchar](50) NOT NULL");
    }
}
