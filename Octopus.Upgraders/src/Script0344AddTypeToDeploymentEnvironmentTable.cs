/*
 * Adds a required Type column to DeploymentEnvironment. The default constraint only fills existing
 * rows with 'Static' and is dropped at once, so later inserts must supply Type themselves. Export
 * sets need no change.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0344AddTypeToDeploymentEnvironmentTable : UpgradeScript
    {

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.DeploymentEnvironment
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_DeploymentEnvironment_Type DEFAULT 'Static'

ALTER TABLE dbo.DeploymentEnvironment DROP CONSTRAINT DF_DeploymentEnvironment_Type
");

        }
        public override void UpgradeExportSet(Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
