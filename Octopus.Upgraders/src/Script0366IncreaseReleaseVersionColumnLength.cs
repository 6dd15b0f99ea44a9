/*
 * Changes the release version columns in Release, DeploymentHistory and Insights.Release to
 * nvarchar(349) NOT NULL. Each statement runs as its own command, in order, and the export set is
 * left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0366IncreaseReleaseVersionColumnLength : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Release] ALTER COLUMN Version nvarchar(349) NOT NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[DeploymentHistory] ALTER COLUMN ReleaseVersion nvarchar(349) NOT NULL");
        commandExecutor.ExecuteNonQuery("ALTER TABLE Insights.Release ALTER COLUMN Version nvarchar(349) NOT NULL");
        
    }
}
