/*
 * Drops the TenantProject view if it exists; the 'V' type limits the check to views, so a database
 * without the view is left untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0282DropTenantProjectView : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
IF OBJECT_ID('[dbo].[TenantProject]', 'V') IS NOT NULL
BEGIN
    DROP VIEW [dbo].[TenantProject]
END
");
        }
    }
}
