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
        // The default gives rows already in the table a value, as a NOT NULL column needs one.
        commandExecutor.ExecuteNonQuery(@"
            ALTER TABLE [dbo].[DeploymentFreeze]
            ADD [JSON] [nvarchar](max) NOT NULL CONSTRAINT DF_DeploymentFreeze_JSON DEFAULT N''
");
    }
    
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
}
