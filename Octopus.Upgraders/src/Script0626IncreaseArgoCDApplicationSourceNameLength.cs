/*
 * Widens ArgoCDApplicationSource.Name to NVARCHAR(200) and leaves export sets untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0626IncreaseArgoCDApplicationSourceNameLength : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // NULL is restated because ALTER COLUMN redefines the whole column, and the column
            // should stay nullable.
            commandExecutor.ExecuteNonQuery(
                """
                ALTER TABLE [dbo].[ArgoCDApplicationSource]
                ALTER COLUMN [Name] NVARCHAR(200) NULL
                """);
        }
    }
}
