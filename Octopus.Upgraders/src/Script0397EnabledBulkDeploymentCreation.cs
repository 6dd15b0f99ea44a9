/*
 * Uses the shared JSON-column upgrader to set IsBulkDeploymentCreationEnabled to true in the
 * Configuration document whose Id is features.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0397EnabledBulkDeploymentCreation : SimpleJsonColumnUpgraderScript
{
    const string FeaturesConfigurationId = "features";
    
    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Documents with any other Id pass through unchanged.
        if (documentId == FeaturesConfigurationId)
        {
            json["IsBulkDeploymentCreationEnabled"] = true;
        }
    }
}
