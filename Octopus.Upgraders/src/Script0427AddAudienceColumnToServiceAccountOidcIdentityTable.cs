/*
 * Adds a nullable Audience column of unlimited length to ServiceAccountOidcIdentity; existing rows
 * get NULL and export sets are not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0427AddAudienceColumnToServiceAccountOidcIdentityTable : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
            ALTER TABLE [dbo].[ServiceAccountOidcIdentity] 
            ADD [Audience] [nvarchar](max) NULL
");
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
