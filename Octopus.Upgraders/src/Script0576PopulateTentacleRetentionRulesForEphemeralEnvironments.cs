/*
 * Sets the tentacle retention policy of every EphemeralEnvironment lifecycle to keep 3 days'
 * worth, not keep it forever.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0576PopulateTentacleRetentionRulesForEphemeralEnvironments : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Any existing policy on these lifecycles is overwritten. JSON_QUERY keeps the value a
            // nested object rather than a quoted string.
            const string command = @"    UPDATE Lifecycle
    SET Json = JSON_MODIFY(Json, '$.TentacleRetentionPolicy', 
        JSON_QUERY('{""Unit"": ""Days"", ""QuantityToKeep"": 3, ""ShouldKeepForever"": false}'))
    WHERE Type = 'EphemeralEnvironment'";

            commandExecutor.ExecuteNonQuery(command);
        }
    }
}
