/*
 * Removes the dbo.GitEntityStash table; the INFORMATION_SCHEMA check turns the drop into a no-op
 * when the table is already gone, so running the step twice does not fail.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0450DropGitEntityStash : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            "if exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA = 'dbo' and TABLE_NAME = 'GitEntityStash') drop table [dbo].[GitEntityStash]");
    }
}
