/*
 * Turns on IsStepUiFrameworkEnabled in the features document of the Configuration table, working
 * through the shared JSON-column upgrader base class.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0313EnableStepUIFramework : SimpleJsonColumnUpgraderScript
{
    private const string FeaturesConfigurationId = "features";

    protected override string TableName => "Configuration";
    protected override string? FilterTerm => null;

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Every other document passed in is left as it arrived. The flag is set to true whether or
        // not it existed before.
        if (documentId == FeaturesConfigurationId)
        {
            json["IsStepUiFrameworkEnabled"] = true;
        }
    }
}
