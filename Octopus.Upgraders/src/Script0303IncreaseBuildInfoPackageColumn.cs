/*
 * Sets BuildInformation.PackageId to nvarchar(2000).
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0303IncreaseBuildInfoPackageColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // NOT NULL is restated because ALTER COLUMN without it would make the column nullable.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[BuildInformation] ALTER COLUMN PackageId nvarchar(2000) NOT NULL");
    }
}
