/*
 * Data-only upgrade step that deletes the rows of ProcessTemplateVersion and leaves its schema
 * unchanged. The export-set hook does nothing.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0555ClearProcessTemplateVersionTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // With no WHERE clause every row is removed, and an already empty table is left as it
            // is.
            commandExecutor.ExecuteNonQuery("Delete from [dbo].[ProcessTemplateVersion]");
        }
    }
}
