/*
 * Makes Account.TenantIds and Account.TenantTags NOT NULL in the SQL upgrade by first replacing
 * NULLs with '||' and only then altering both columns; the export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0466MakeAccountScopesNonNull : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Account: Populating NULL TenantIds default value'
UPDATE [dbo].[Account] SET [TenantIds] = COALESCE([TenantIds], '||');");
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Account: Populating NULL TenantTags default value'
UPDATE [dbo].[Account] SET [TenantTags] = COALESCE([TenantTags], '||');");
            // Runs last because ALTER COLUMN to NOT NULL fails while any row still holds NULL; the
            // updates above ensure that none does.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Account: Setting Scopes to NOT NULL'
ALTER TABLE [dbo].[Account] ALTER COLUMN [TenantIds] NVARCHAR(MAX) NOT NULL;
ALTER TABLE [dbo].[Account] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;");
        }
    }
}
