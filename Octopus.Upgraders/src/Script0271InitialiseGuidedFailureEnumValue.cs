/*
 * Fills in a default guided-failure mode of "EnvironmentDefault" wherever one is absent, both in
 * standalone deployment settings documents and in the deployment settings held inside each
 * release. The export-set path parses each JSON file, sets the value when it is missing and
 * rewrites only the files it changed. The SQL path makes the same edit in place with two UPDATE
 * statements.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0271InitialiseGuidedFailureEnumValue : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            foreach (var deploymentSettingsFile in exportSet.GetAll("DeploymentSettings"))
            {
                var deploymentSettings = deploymentSettingsFile.ParseJson();
                // The null-conditional read yields null both when the property is missing and when
                // it holds JSON null, so either case gets the default.
                var defaultGuidedFailure = deploymentSettings["DefaultGuidedFailureMode"]?.Value<string>();

                if (defaultGuidedFailure == null)
                {
                    deploymentSettings["DefaultGuidedFailureMode"] = "EnvironmentDefault";
                    exportSet.SaveExportSetFile(deploymentSettingsFile.DocumentId, deploymentSettings.ToJsonString());
                }
            }

            foreach (var releaseFile in exportSet.GetAll("Release"))
            {
                var release = releaseFile.ParseJson();
                var guidedFailure = release["DeploymentSettings"]?["DefaultGuidedFailureMode"]?.Value<string>();

                if (guidedFailure == null && release["DeploymentSettings"] != null)
                {
                    // A release with no DeploymentSettings object is skipped, so the indexer below
                    // always finds one.
                    release["DeploymentSettings"]["DefaultGuidedFailureMode"] = "EnvironmentDefault";
                    exportSet.SaveExportSetFile(releaseFile.DocumentId, release.ToJsonString());
                }
            }
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // ISJSON keeps rows whose text is not valid JSON away from JSON_MODIFY, and JSON_VALUE
            // returning NULL matches the same missing-or-null cases as the export path.
            commandExecutor.ExecuteNonQuery(@"
UPDATE [DeploymentSettings]
   SET [JSON] = JSON_MODIFY([JSON], '$.DefaultGuidedFailureMode', 'EnvironmentDefault')
WHERE ISJSON([JSON]) > 0
   AND JSON_VALUE([JSON], '$.DefaultGuidedFailureMode') is NULL

UPDATE [Release]
  SET [JSON] = JSON_MODIFY([JSON], '$.DeploymentSettings.DefaultGuidedFailureMode', 'EnvironmentDefault')
WHERE ISJSON([JSON]) > 0
  AND JSON_VALUE([JSON], '$.DeploymentSettings.DefaultGuidedFailureMode') is NULL");
        }
    }
}
