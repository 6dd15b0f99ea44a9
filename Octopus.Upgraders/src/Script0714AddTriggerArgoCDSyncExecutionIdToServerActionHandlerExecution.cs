/*
 * Adds a nullable TriggerArgoCDSyncExecutionId uniqueidentifier column to
 * ServerActionHandlerExecution, so existing rows get NULL; the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0714AddTriggerArgoCDSyncExecutionIdToServerActionHandlerExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ServerActionHandlerExecution]
ADD [TriggerArgoCDSyncExecutionId] UNIQUEIDENTIFIER NULL");
    }
}
