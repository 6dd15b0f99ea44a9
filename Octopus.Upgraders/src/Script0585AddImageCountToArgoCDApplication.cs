/*
 * Adds a required ImageCount column to ArgoCDApplication in three steps: add it as nullable, set
 * every existing row to 0, then make it NOT NULL. This order is needed because a NOT NULL column
 * without a default cannot be added to a table that has rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0585AddImageCountToArgoCDApplication : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplication]
ADD [ImageCount] INT NULL");

            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[ArgoCDApplication]
SET [ImageCount] = 0");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplication]
ALTER COLUMN [ImageCount] INT NOT NULL");
        }
    }
}
