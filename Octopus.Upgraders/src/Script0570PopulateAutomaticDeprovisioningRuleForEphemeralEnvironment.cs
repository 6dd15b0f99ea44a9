/*
 * Gives every Ephemeral deployment environment that has no automatic deprovisioning rule a rule
 * with zero expiry days and hours. It also stamps the JSON Created field of each such row with the
 * current UTC time. Exported data is left untouched.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0570PopulateAutomaticDeprovisioningRuleForEphemeralEnvironment : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // JSON_QUERY makes the rule go in as a nested object instead of an escaped string. The
            // IS NULL filter leaves rows that already have a rule with their old rule and Created
            // value, so a second run changes nothing.
            const string command = @"    UPDATE DeploymentEnvironment
    SET Json = JSON_MODIFY(JSON_MODIFY(Json, '$.AutomaticDeprovisioningRule', JSON_QUERY('{ ""ExpiryDays"":0, ""ExpiryHours"":0 }')),
                            '$.Created', FORMAT(SYSUTCDATETIME(), 'yyyy-MM-ddTHH:mm:ss.fffffffZ'))
    WHERE Type = 'Ephemeral'
        AND JSON_QUERY(Json, '$.AutomaticDeprovisioningRule') IS NULL";

            commandExecutor.ExecuteNonQuery(command);
        }
    }
}
