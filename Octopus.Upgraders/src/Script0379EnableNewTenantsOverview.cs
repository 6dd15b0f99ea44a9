/*
 * Turns on IsNewTenantsOverviewEnabled in the JSON of the Configuration document whose id is
 * "features".
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0379EnableNewTenantsOverview : SimpleJsonColumnUpgraderScript
{
    const string FeaturesConfigurationId = "features";

    protected override string? FilterTerm => null;

    protected override string TableName => "Configuration";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Every other document is left untouched. An existing value of the flag is overwritten
        // with true.
        if (documentId == FeaturesConfigurationId)
        {
            json["IsNewTenantsOverviewEnabled"] = true;
        }
    }
}
