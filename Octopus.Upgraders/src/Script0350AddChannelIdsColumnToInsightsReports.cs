/*
 * Adds a ChannelIds column to InsightsReport; the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0350AddChannelIdsColumnToInsightsReports : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is nullable, so existing reports need no value.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE dbo.InsightsReport
                ADD ChannelIds nvarchar(max) NULL;
            ");
    }
}
