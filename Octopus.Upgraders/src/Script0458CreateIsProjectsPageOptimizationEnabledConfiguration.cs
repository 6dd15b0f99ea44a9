/*
 * Sets IsProjectsPageOptimizationEnabled to false in the Configuration document whose id is
 * "features".
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0458CreateIsProjectsPageOptimizationEnabledConfiguration : SimpleJsonColumnUpgraderScript
{
    private const string FeaturesConfigurationId = "features";
    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        if (documentId == FeaturesConfigurationId)
        {
            // Overwrites any value already stored under this key.
            json["IsProjectsPageOptimizationEnabled"] = false;
        }
    }
}
