/*
 * Widens the PayloadType column of dbo.MessageBusEvent to VARCHAR(1700) in a single ALTER COLUMN
 * statement.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0614ExtendMessageBusEventPayloadType : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[MessageBusEvent] ALTER COLUMN [PayloadType] VARCHAR(1700) ");
    }
}
