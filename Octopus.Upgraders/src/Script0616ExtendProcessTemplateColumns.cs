/*
 * Redefines three ProcessTemplate slug and name columns as NVARCHAR(255) NOT NULL, with one ALTER
 * COLUMN per statement.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0616ExtendProcessTemplateColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // An ALTER COLUMN fails if any existing row holds a NULL in that column. It also fails
            // if the column was wider and a stored value is longer than 255 characters.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ProcessTemplateShare] ALTER COLUMN [ProcessTemplateSlug] NVARCHAR(255) NOT NULL");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ProcessTemplateVersion] ALTER COLUMN [ProcessTemplate_Slug] NVARCHAR(255) NOT NULL");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ProcessTemplateVersion] ALTER COLUMN [ProcessTemplate_Name] NVARCHAR(255) NOT NULL");
        }
    }
}
