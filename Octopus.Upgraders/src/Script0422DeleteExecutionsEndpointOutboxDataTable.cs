/*
 * Drops the NSB ExecutionsEndpoint_OutboxData table together with its data; export sets are not
 * changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0422DeleteExecutionsEndpointOutboxDataTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A plain DROP TABLE with no existence check, so it fails if the table is already gone.
        commandExecutor.ExecuteNonQuery("drop table [NSB].ExecutionsEndpoint_OutboxData");
    }
}
