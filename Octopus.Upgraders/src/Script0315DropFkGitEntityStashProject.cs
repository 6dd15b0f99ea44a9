/*
 * Drops the FK_GitEntityStash_ProjectId foreign key, so the database stops checking GitEntityStash
 * project ids against the table they referenced. The statement fails if that constraint does not
 * exist.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0315DropFkGitEntityStashProject : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery($@"ALTER TABLE [dbo].[GitEntityStash] DROP FK_GitEntityStash_ProjectId");
    }
}
