/*
 * Upgrade step that changes only the SQL database, since the export-set hook is empty. UpgradeSql
 * first cancels unfinished tasks on the V2Resilient pipeline and then empties five tables in the
 * NSB schema.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0553AddCommonServiceBusMessageContracts : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Only tasks whose State is one of the four listed values and whose ExecutionPipeline is
        // V2Resilient change to Canceled. Finished tasks and tasks on other pipelines keep their
        // State.
        commandExecutor.ExecuteNonQuery("UPDATE s \n" +
                                        "SET s.State = 'Canceled'\n" +
                                        "FROM dbo.ServerTask s\n" +
                                        "WHERE s.State IN ('Executing', 'Cancelling', 'Queued', 'New') AND s.ExecutionPipeline = 'V2Resilient'\n");
        // Each DELETE has no WHERE clause, so it removes every row of its table, including the
        // entries in the .Delayed tables.
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[ExecutionsEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[CoreEndpoint.Delayed]");
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [NSB].[SubscriptionRouting]");
    }
}
