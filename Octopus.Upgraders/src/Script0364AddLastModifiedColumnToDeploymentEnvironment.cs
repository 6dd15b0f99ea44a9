/*
 * Adds a LastModified column to dbo.DeploymentEnvironment, on the SQL side only.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0364AddLastModifiedColumnToDeploymentEnvironment : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        /// <summary>
        /// A NOT NULL column can only be added to a table that has rows if it has a default, so
        /// existing environments get 0001-01-01, and the named constraint stays in place for later
        /// inserts.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log) 
            => commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[DeploymentEnvironment] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_DeploymentEnvironment_LastModified DEFAULT '0001-01-01'");
    }
}
