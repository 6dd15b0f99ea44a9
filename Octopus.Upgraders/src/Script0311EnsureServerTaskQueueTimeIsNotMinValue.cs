/*
 * Sets QueueTime to the task's StartTime on every ServerTask row whose QueueTime equals the
 * smallest DateTimeOffset value, 0001-01-01 at offset +00:00.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0311EnsureServerTaskQueueTimeIsNotMinValue : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
UPDATE [ServerTask] 
SET [QueueTime] = StartTime
WHERE [QueueTime] = '0001-01-01 00:00:00.0000000 +00:00'
");
    }
}
