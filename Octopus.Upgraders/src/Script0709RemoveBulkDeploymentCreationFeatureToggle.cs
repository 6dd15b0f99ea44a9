/*
 * Removes the IsBulkDeploymentCreationEnabled property from the features document in the
 * Configuration table's JSON.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0709RemoveBulkDeploymentCreationFeatureToggle : SimpleJsonColumnUpgraderScript
{
    private const string FeaturesConfigurationId = "features";
    protected override string TableName => "Configuration";

    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Every other document is left untouched, and if the property is absent, JObject.Remove
        // does nothing.
        if (documentId == FeaturesConfigurationId)
        {
            json.Remove("IsBulkDeploymentCreationEnabled");
        }
    }
}
