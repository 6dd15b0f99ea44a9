/*
 * Sets the release retention policy of every EphemeralEnvironment lifecycle to keep 3 days' worth
 * of releases, not keep them forever.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0575PopulateReleaseRetentionRulesForEphemeralEnvironments : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // There is no filter on existing values, so a policy already set on these lifecycles
            // is overwritten. JSON_QUERY stores the policy as a nested object, not as a quoted
            // string.
            const string command = @"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.ReleaseRetentionPolicy', 
        JSON_QUERY('{""Unit"": ""Days"", ""QuantityToKeep"": 3, ""ShouldKeepForever"": false}'))
    WHERE Type = 'EphemeralEnvironment'";

            commandExecutor.ExecuteNonQuery(command);
        }
    }
}
