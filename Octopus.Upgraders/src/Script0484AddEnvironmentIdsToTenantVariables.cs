/*
 * Adds a required EnvironmentIds column to TenantVariable. Its named default '[]' fills every
 * existing row, which lets a NOT NULL column be added to a populated table, and it also covers
 * later inserts that omit the column.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0484AddEnvironmentIdsToTenantVariables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TenantVariable] ADD [EnvironmentIds] [nvarchar](max) NOT NULL CONSTRAINT DF_TenantVariable_EnvironmentIds DEFAULT '[]'");
        }
    }
}
