/*
 * Gives DeploymentSettings documents that lack a connectivity policy a default ConnectivityPolicy.
 * Export-set files are patched in C#, and database rows are patched in one SQL update. Both paths
 * write the same four default values.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0373InitializeMissingConnectivitySettings : UpgradeScript
{
    const string TableName = "DeploymentSettings";
    
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var settingsFiles = exportSet.GetAll(TableName).ToList();
        foreach (var settingsFile in settingsFiles)
        {
            var json = settingsFile.ParseJson();
            // This replaces the policy when the property is missing, null, or an object with no
            // members. In every one of those cases HasValues is not true.
            if (json["ConnectivityPolicy"]?.HasValues != true)
            {
                json["ConnectivityPolicy"] = """
                                             {
                                                "SkipMachineBehavior":"None",
                                                "TargetRoles":[],
                                                "AllowDeploymentsToNoTargets":true,
                                                "ExcludeUnhealthyTargets":false
                                             }
                                             """.ParseJson();
                // Only documents that were changed are saved back, under their own DocumentId.
                exportSet.SaveExportSetFile(settingsFile.DocumentId, json.ToJsonString());
            }
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // JSON_QUERY around the literal makes JSON_MODIFY insert an object rather than a quoted
        // string. The WHERE clause matches a missing, null or scalar policy but not an empty
        // object, because JSON_QUERY returns '{}' for an empty object.
        commandExecutor.ExecuteNonQuery(@"
UPDATE dbo.DeploymentSettings
SET JSON = JSON_MODIFY([JSON],'$.ConnectivityPolicy',JSON_QUERY('{""SkipMachineBehavior"":""None"",""TargetRoles"":[],""AllowDeploymentsToNoTargets"":true,""ExcludeUnhealthyTargets"":false}'))
WHERE JSON_QUERY([JSON], '$.ConnectivityPolicy') IS NULL;");
    }
}
