using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0346AddProjectGroupToInsightsReport : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // The column is nullable so existing report rows stay valid without a backfill value.
        commandExecutor.ExecuteNonQuery(
            @"
ALTER TABLE dbo.InsightsReport
ADD [ProjectGroupIds] [nvarchar](max) NULL
");
    }
}
