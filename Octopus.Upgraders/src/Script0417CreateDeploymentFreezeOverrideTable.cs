/*
 * Creates the DeploymentFreezeOverride table: one JSON document per override, with its deployment
 * Id and a timestamp row version.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0417CreateDeploymentFreezeOverrideTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DeploymentId has no foreign key or index, so the database does not tie it to a
        // Deployment row.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeploymentFreezeOverride](
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_DeploymentFreezeOverride_Id] PRIMARY KEY CLUSTERED,
    [DeploymentId] [nvarchar](50) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [JSON] [nvarchar](max) NOT NULL
)
            ");
    }
}
