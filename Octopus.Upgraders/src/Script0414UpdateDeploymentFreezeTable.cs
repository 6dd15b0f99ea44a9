using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0414UpdateDeploymentFreezeTable : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Drops the two list columns before adding JSON, which then holds the freeze's data.
        commandExecutor.ExecuteNonQuery(@"
            ALTER TABLE [dbo].[DeploymentFreeze] 
            DROP COLUMN [ProjectIds], [EnvironmentIds]
");
        // Adding a NOT NULL column with no default fails if the table already has rows.
        commandExecutor.ExecuteNonQuery(@"
            ALTER TABLE [dbo].[DeploymentFreeze]
            ADD [JSON] [nvarchar](max) NOT NULL
");
    }
    
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
}
