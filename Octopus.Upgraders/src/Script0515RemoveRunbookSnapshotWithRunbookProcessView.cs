/*
 * Drops the RunbookSnapshot_WithRunbookProcess view; IF EXISTS lets the statement succeed even
 * when the view is already absent.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0515RemoveRunbookSnapshotWithRunbookProcessView : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP VIEW IF EXISTS [dbo].[RunbookSnapshot_WithRunbookProcess];");
    }
}
