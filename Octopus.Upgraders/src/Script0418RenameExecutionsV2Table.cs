/*
 * Renames the NSB-schema objects of the OctopusServer endpoint to ExecutionsEndpoint names: the
 * transport queue, its outbox and its delayed queue, along with their indexes and constraints.
 * Each table is renamed before its indexes, because those calls address the table by its new name.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0418RenameExecutionsV2Table : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.OctopusServer', 'ExecutionsEndpoint'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.ExecutionsEndpoint.IX_NSB_OctopusServer_Row_Version', 'IX_NSB_ExecutionsEndpoint_Row_Version'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.ExecutionsEndpoint.IX_NSB_OctopusServer_Expires', 'IX_NSB_ExecutionsEndpoint_Expires'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.OctopusServer_OutboxData', 'ExecutionsEndpoint_OutboxData'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.ExecutionsEndpoint_OutboxData.PK_NSB_OutboxData_Message_Id', 'PK_NSB_ExecutionsEndpoint_OutboxData_Message_Id'");
        // The default constraint is a schema-scoped object, so it is named by schema alone,
        // without a table.
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.DF_NSB_OutboxData_Dispatched', 'DF_NSB_ExecutionsEndpoint_OutboxData_Dispatched'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.ExecutionsEndpoint_OutboxData.IX_NSB_OutboxData_Dispatched_At', 'IX_NSB_ExecutionsEndpoint_OutboxData_Dispatched_At'");
        // The delayed queue's name contains a dot, so brackets make sp_rename read it as one table
        // name instead of splitting it.
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.[OctopusServer.Delayed]', 'ExecutionsEndpoint.Delayed'");
        commandExecutor.ExecuteNonQuery("sp_rename 'NSB.[ExecutionsEndpoint.Delayed].IX_NSB_OctopusServerDelayed_Due', 'IX_NSB_ExecutionsEndpointDelayed_Due'");
    }
}
