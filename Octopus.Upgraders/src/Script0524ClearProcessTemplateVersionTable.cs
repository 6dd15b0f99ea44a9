/*
 * Deletes every row of dbo.ProcessTemplateVersion but keeps the table and its schema.
 * UpgradeExportSet leaves export sets unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0524ClearProcessTemplateVersionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("Delete from [dbo].[ProcessTemplateVersion]");
    }
}
