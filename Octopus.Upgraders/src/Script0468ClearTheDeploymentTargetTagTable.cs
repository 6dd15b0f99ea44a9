/*
 * Empties both deployment target tag tables in the SQL upgrade and leaves their schema in place;
 * the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0468ClearTheDeploymentTargetTagTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Deleting from DeploymentTargetTagMachine first means that a reference to
            // DeploymentTargetTag, if one exists, cannot block the second delete.
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[DeploymentTargetTagMachine];");
            commandExecutor.ExecuteNonQuery("DELETE FROM [dbo].[DeploymentTargetTag];");
        }
    }
}
