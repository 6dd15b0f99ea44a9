/*
 * Resets MachineHealthChecks to an empty JSON array on 'Health' server tasks whose
 * MachineHealthChecks value carries a "$type" property.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0374RemoveTypesFromHealthCheckServerTasks : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // JSON_QUERY('[]') stores a real array rather than the string "[]". The "$type" key is
            // quoted in the path because it starts with $.
            commandExecutor.ExecuteNonQuery(@"UPDATE ServerTask
SET [JSON] = JSON_MODIFY([JSON], '$.MachineHealthChecks', (SELECT JSON_QUERY('[]')))
Where [Name] = 'Health' AND JSON_VALUE([JSON],'$.MachineHealthChecks.""$type""') is not null
");
        }
    }
}
