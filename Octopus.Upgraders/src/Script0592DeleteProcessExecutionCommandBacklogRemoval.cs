/*
 * Removes every pending DeleteProcessExecutionCommand message from both the immediate and the
 * delayed queue tables.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0592DeleteProcessExecutionCommandBacklogRemoval : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The doubled quotes are literal quotes in the verbatim string. The pattern ends at the
        // comma after the type name, so a message type whose name only starts with
        // DeleteProcessExecutionCommand is not deleted.
        commandExecutor.ExecuteNonQuery(@"DELETE [NSB].[ExecutionsEndpoint] WHERE [Headers] LIKE '%""NServiceBus.EnclosedMessageTypes"":""Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.DeleteProcessExecutionCommand,%';");

        commandExecutor.ExecuteNonQuery(@"DELETE [NSB].[ExecutionsEndpoint.Delayed] WHERE [Headers] LIKE '%""NServiceBus.EnclosedMessageTypes"":""Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.DeleteProcessExecutionCommand,%';");
    }
}
