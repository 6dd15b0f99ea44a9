/*
 * Adds an IpAddress column to the Event table; the export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0353AddIpAddressToEventsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is nullable, so existing rows need no value and keep null.
        commandExecutor.ExecuteNonQuery("ALTER TABLE EVENT ADD IpAddress VARCHAR(49) NULL");
    }
}
