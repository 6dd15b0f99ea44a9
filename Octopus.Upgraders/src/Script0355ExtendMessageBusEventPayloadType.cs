/*
 * Changes the PayloadType column of MessageBusEvent to VARCHAR(400); the export-set upgrade does
 * nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0355ExtendMessageBusEventPayloadType : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Existing values must fit in 400 characters, or the ALTER fails.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[MessageBusEvent] ALTER COLUMN [PayloadType] VARCHAR(400) ");
    }
}
