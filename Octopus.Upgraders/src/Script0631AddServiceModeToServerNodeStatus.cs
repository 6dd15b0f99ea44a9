/*
 * Adds a required ServiceMode column to [dbo].[OctopusServerNodeStatus], leaving export sets
 * unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0631AddServiceModeToServerNodeStatus : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The named default 'Unknown' is what lets a NOT NULL column be added to a populated
        // table: SQL Server writes it into every existing row.
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[OctopusServerNodeStatus]\nADD [ServiceMode] NVARCHAR(50) NOT NULL CONSTRAINT DF_OctopusServerNodeStatus_ServiceMode DEFAULT 'Unknown';"
        );
    }
}
