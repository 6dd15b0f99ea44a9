/*
 * Redefines the ActionId column of KubernetesTaskResourceStatus as NVARCHAR(250) NOT NULL. Export
 * data is untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0571ModifyKubernetesTaskResourceStatusTableActionIdLength : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ALTER COLUMN restates nullability, so NOT NULL has to be given again here. Any
            // existing NULL value makes the statement fail, and so does any value longer than 250
            // characters.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[KubernetesTaskResourceStatus] ALTER COLUMN [ActionId] NVARCHAR(250) NOT NULL");
        }
    }
}
