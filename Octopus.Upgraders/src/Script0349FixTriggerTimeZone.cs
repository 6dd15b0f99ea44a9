/*
 * Marks the RunAfter, RunUntil and StartTime values in project trigger filters as UTC by appending
 * 'Z' to each one that lacks it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0349FixTriggerTimeZone : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // A value such as "10:00:00" becomes "10:00:00Z". Values already ending in Z are skipped,
        // so a second run changes nothing. A missing path gives NULL, the NOT LIKE test is not
        // true, and the row is left alone.
        commandExecutor.ExecuteNonQuery(@"
                UPDATE ProjectTrigger
                SET JSON = JSON_MODIFY(JSON, '$.Filter.RunAfter', JSON_VALUE(JSON, '$.Filter.RunAfter') + 'Z') 
                WHERE JSON_VALUE(JSON, '$.Filter.RunAfter') not like '%Z'

                UPDATE ProjectTrigger
                SET JSON = JSON_MODIFY(JSON, '$.Filter.RunUntil', JSON_VALUE(JSON, '$.Filter.RunUntil') + 'Z') 
                WHERE JSON_VALUE(JSON, '$.Filter.RunUntil') not like '%Z'

                UPDATE ProjectTrigger
                SET JSON = JSON_MODIFY(JSON, '$.Filter.StartTime', JSON_VALUE(JSON, '$.Filter.StartTime') + 'Z') 
                WHERE JSON_VALUE(JSON, '$.Filter.StartTime') not like '%Z'
            ");
    }
}
