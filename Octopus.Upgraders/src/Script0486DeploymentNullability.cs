/*
 * Makes Deployment.DeployedToMachineIds non-nullable in SQL by setting NULL values to '||' and
 * then altering the column; export sets are unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[UpgradeScript(4, 8, ReleasedVersion = "2026.1.36869")]
public class Script0486DeploymentNullability : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        return;
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        //language=T-SQL
        commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[Deployment] SET [DeployedToMachineIds] = '||' WHERE [DeployedToMachineIds] IS NULL;
ALTER TABLE [dbo].[Deployment] ALTER COLUMN [DeployedToMachineIds] nvarchar(max) NOT NULL;");
    }
}
