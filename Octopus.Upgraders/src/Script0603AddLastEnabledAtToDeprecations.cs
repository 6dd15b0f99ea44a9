/*
 * Rewrites the 'deprecations' configuration document so each flag changes from a bare boolean to
 * an object holding a null lastModified and its isEnabled value. It also folds the
 * ScriptCSMigrationLegacyMode flag into ScriptCSLegacyMode. The document is read, transformed in
 * memory and written back with one parameterized update, and export sets are untouched.
 */
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0603AddLastEnabledAtToDeprecations : UpgradeScript
{
    public static string[] DeprecationsConfigurationProperties => new[]
    {
        "DeploymentCountByWeekEndpointLegacyMode",
        "UserOnboardingLegacyMode",
        "ExampleEndpointLegacyMode",
        "CreateBranchLegacyMode",
        "AzureCloudServiceLegacyMode",
        "GetAllRunbooksByProjectV1EndpointLegacyMode",
        "ScriptCSLegacyMode"
    };

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Example: {"A":true} becomes {"A":{"lastModified":null,"isEnabled":true}}. The cast gives
        // lastModified a nullable DateTimeOffset type, which Json.NET writes as null.
        var deprecations  = JsonConvert.DeserializeObject<Dictionary<string, bool>>(commandExecutor.ExecuteScalar<string>("SELECT [JSON] FROM [Configuration] where [Id] = 'deprecations'"))
                .ToDictionary(kv => kv.Key, kv => new { lastModified = (DateTimeOffset?)null, isEnabled = kv.Value });


        // When both keys exist, the old key's already converted value overwrites
        // ScriptCSLegacyMode, and the old key is left out of the saved document.
        if (deprecations.Remove("ScriptCSMigrationLegacyMode", out var scriptCsMigration))
        {
            // we crossed over this feature flag in this period of time 2025.3.8902-hotfix-20250618 to 2025.3.11362-hotfix-20250714
            deprecations["ScriptCSLegacyMode"] = scriptCsMigration;
        }
        
        var json = JsonConvert.SerializeObject(deprecations);

        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Configuration] SET [JSON] = @json WHERE [Id] = 'deprecations'",
        new Dictionary<string, object>
        {
            { "@json", json }
        });
    }
}
