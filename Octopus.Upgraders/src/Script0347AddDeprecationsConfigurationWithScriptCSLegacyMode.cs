/*
 * Adds a row to the Configuration table with Id "deprecations" whose JSON turns on two legacy-mode
 * flags; the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Configuration;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0347AddDeprecationsConfigurationWithScriptCSLegacyMode : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The keys come from nameof on the DeprecationConfiguration properties, so the stored keys
        // follow those property names, and both flags are true.
        var json = new JObject
        {
            {nameof(DeprecationConfiguration.ScriptCSLegacyMode), true},
            {nameof(DeprecationConfiguration.ExampleEndpointLegacyMode), true}
        };

        const string sql = "INSERT INTO [dbo].[Configuration] (Id, JSON) VALUES (@Id, @JSON)";
        // Formatting.None writes compact single-line JSON, e.g.
        // {"ScriptCSLegacyMode":true,"ExampleEndpointLegacyMode":true}.
        commandExecutor.ExecuteNonQuery(
            sql,
            new Dictionary<string, object>
            {
                {"Id", "deprecations"},
                {"JSON", json.ToString(Newtonsoft.Json.Formatting.None)}
            });
    }
}
