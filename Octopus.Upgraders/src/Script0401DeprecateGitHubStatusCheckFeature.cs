/*
 * Uses the shared JSON-column upgrader to remove IsGitHubStatusCheckPublishingEnabled from the
 * Configuration document whose Id is features.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0401DeprecateGitHubStatusCheckFeature : SimpleJsonColumnUpgraderScript
{
    const string FeaturesConfigurationId = "features";
    
    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (documentId == FeaturesConfigurationId)
        {
            // JObject.Remove returns false without error when the property is absent, so documents
            // that lack it are left unchanged.
            json.Remove("IsGitHubStatusCheckPublishingEnabled");
        }
    }
}
