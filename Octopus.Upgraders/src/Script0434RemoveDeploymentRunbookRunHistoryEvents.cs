/*
 * Deletes audit events whose message records that a DeploymentHistory or RunbookRunHistory
 * document was created, together with their related-document rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0434RemoveDeploymentRunbookRunHistoryEvents : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Matching Ids are gathered once into a temp table. EventRelatedDocument rows are deleted
        // before the Event rows, both using that same list. Messages must match exactly, including
        // the double space.
        commandExecutor.ExecuteNonQuery(@"    SELECT Id
    INTO #EventsToDelete
    FROM [Event]
    WHERE Category = 'Created'
	    AND (Message = 'DeploymentHistory  was created' OR Message = 'RunbookRunHistory  was created')
    ORDER BY AutoId desc

    DELETE FROM [EventRelatedDocument]
    WHERE EventId in (SELECT Id from #EventsToDelete)

    DELETE FROM [Event]
    WHERE Id in (SELECT Id from #EventsToDelete)");
    }
}
