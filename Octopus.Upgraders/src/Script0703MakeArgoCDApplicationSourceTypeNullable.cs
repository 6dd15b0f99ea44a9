/*
 * Allows NULL in ArgoCDApplicationSource.SourceType and rewrites every 'Ref' value to 'Directory'.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0703MakeArgoCDApplicationSourceTypeNullable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Ignored
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [SourceType] NVARCHAR(50) NULL");

            // This runs after the ALTER. Rows whose SourceType is NULL do not match the equality
            // test and are left as they are.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[ArgoCDApplicationSource]
SET [SourceType] = 'Directory'
WHERE [SourceType] = 'Ref'");
        }
    }
}
